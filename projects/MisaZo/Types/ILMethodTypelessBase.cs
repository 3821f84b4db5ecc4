/*
 * Builds IL for a method body through deferred value objects: most members check their operands up
 * front and return an ILValue whose lambda writes the instructions only when that value's Action
 * is invoked with a get-value mode. Consumers push operands by invoking their Actions in stack
 * order, so one expression tree of values turns into one straight IL sequence. The void call
 * helpers and SetArrayElement differ: they write IL at once, so the order of those calls is the
 * order of the statements in the generated method. Subclasses supply the return type and the
 * try/catch framing around the body.
 */
using System;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using MisaZo;
using MisaZo.Enums;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public abstract class ILMethodTypelessBase : ILMethodCommonBase
    {
        /// <summary>
        /// Hides the base field of the same name, so every emitter in this class writes to the
        /// generator held here rather than to the base one.
        /// </summary>
        protected new ILGenerator _il;
        protected abstract Type ReturnType { get; }

        protected abstract void CreateTryCatchReturn();
        protected abstract void EndTryCatch();

        #region Non-struct values
        /// <summary>
        /// Each typed helper result is turned into its typeless form so callers get a plain
        /// IILValue.
        /// </summary>
        public IILValue PrimitiveInt(Int32 value) => _il.PrimitiveInt(value).Typeless;
        public IILValue PrimitiveString(String value) => _il.PrimitiveString(value).Typeless;
        public IILValue PrimitiveBool(Boolean value) => _il.PrimitiveBool(value).Typeless;
        public IILValue PrimitiveChar(Char value) => _il.PrimitiveChar(value).Typeless;
        public IILValue PrimitiveEnum<T>(T value) where T : Enum => _il.PrimitiveEnum(value).Typeless;
        /// <summary>
        /// Serves the non-generic case, where the enum type is only known at run time; this
        /// overload returns the helper's result without the Typeless conversion.
        /// </summary>
        public IILValue PrimitiveEnum(Enum value) => _il.PrimitiveEnum(value);

        /// <summary>
        /// Pushes a Type object: ldtoken loads the runtime handle and GetTypeFromHandle turns it
        /// into a Type.
        /// </summary>
        public IILValue PrimitiveType(Type value)
        {
            return new ILValue(_il, typeof(Type), getValueMode => {
                _il.Emit(OpCodes.Ldtoken, value);
                // The lambda inside OfMethod only picks the GetTypeFromHandle overload; its
                // default argument is never used as data.
                _il.Emit(OpCodes.Call, Info.OfMethod(() => Type.GetTypeFromHandle(default(RuntimeTypeHandle))));
            }, $"typeof({value.GetNameWithGenerics()})");
        }

        /// <summary>
        /// Only reference types qualify, because ldnull pushes a null reference and a value type
        /// cannot hold one.
        /// </summary>
        public IILValue PrimitiveNull(Type type)
        {
            if (type.IsValueType)
                throw new ArgumentOutOfRangeException(nameof(type), type, "Type has to be a class");

            return new ILValue(_il, type, _ => {
                _il.Emit(OpCodes.Ldnull);
            }, "null");
        }

        /// <summary>
        /// Value types have no null, so the result is typed as Nullable of the given type, and its
        /// empty value is produced instead.
        /// </summary>
        public IILValue PrimitiveNullStruct(Type type)
        {
            if (!type.IsValueType)
                throw new ArgumentOutOfRangeException(nameof(type), type, "Type has to be a value type");

            var nullableType = typeof(Nullable<>).MakeGenericType(type);
            return new ILValue(_il, nullableType, _ => {
                // A fresh local is declared each time this Action runs; initobj zeroes it through
                // its address, leaving HasValue false, and the zeroed struct is then loaded onto
                // the stack.
                var local = _il.DeclareLocal(nullableType);
                _il.Emit(OpCodes.Ldloca, local);
                _il.Emit(OpCodes.Initobj, nullableType);
                _il.Emit(OpCodes.Ldloc, local);
            }, "null");
        }

        /// <summary>
        /// Dispatches on the runtime type of a boxed constant. Int32, String, Boolean, Char, Enum
        /// and Type are supported; anything else, such as a long or a double, throws
        /// NotImplementedException.
        /// </summary>
        public IILValue Primitive(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            switch (value)
            {
                case Int32 i: return PrimitiveInt(i);
                case String s: return PrimitiveString(s);
                case Boolean b: return PrimitiveBool(b);
                case Char c: return PrimitiveChar(c);
                // A boxed enum does not match the Int32 case above even when its underlying type
                // is int, so enums reach this case.
                case Enum e: return PrimitiveEnum(e);
                case Type t: return PrimitiveType(t);
                default: throw new NotImplementedException("Primitive method does not implement this value type");
            }
        }
        #endregion

        public IILValue GetField(IILValue obj, FieldInfo fieldInfo) => _il.GetField(obj, fieldInfo);
        public IILValue GetField(IILValue obj, ILField field) => _il.GetField(obj, field.BuilderOrInfo);
        public IILValue GetField(FieldInfo fieldInfo) => _il.GetField(fieldInfo);
        public IILValue GetField(ILField field) => _il.GetField(field.BuilderOrInfo);
        /// <summary>
        /// The setters are virtual so subclasses can replace how a field store is written.
        /// </summary>
        public virtual void SetField(IILValue obj, FieldInfo fieldInfo, IILValue value) => _il.SetField(obj, fieldInfo, value);
        public virtual void SetField(IILValue obj, ILField field, IILValue value) => _il.SetField(obj, field.BuilderOrInfo, value);
        public virtual void SetField(FieldInfo fieldInfo, IILValue value) => _il.SetField(fieldInfo, value);

        /// <summary>
        /// Writes the store immediately. Stack order is array, then index, then value, which the
        /// stelem family requires.
        /// </summary>
        public void SetArrayElement(IILValue array, IILValue index, IILValue value)
        {
            _il.VerifyOwner(array);
            _il.VerifyOwner(index);
            _il.VerifyOwner(value);
            // The value must match the array's element type, e.g. an Int32 value for an int[]
            // array.
            _il.VerifyType(value, ((ILValue)array).Type.GetElementType(), "Invalid array type, has to be an array of the type of value argument.");
            _il.VerifyType(index, typeof(Int32), "Invalid index type, has to be int.");

            ((ILValue)array).Action(ILGetValueMode.ByValue);
            ((ILValue)index).Action(ILGetValueMode.ByValue);
            ((ILValue)value).Action(ILGetValueMode.ByValue);

            // Reference values use stelem.ref, which stores an object reference into the array.
            if (value.Type.IsClass)
            {
                _il.Emit(OpCodes.Stelem_Ref);
            }
            else
            {
                // Matching is by simple type name. SByte, Int16, Int32, Int64, Single and Double
                // get their sized opcodes; any other value type, such as Byte, Boolean or a user
                // struct, falls to the generic stelem with a type token.
                switch (value.Type.Name)
                {
                    case nameof(SByte): _il.Emit(OpCodes.Stelem_I1); break;
                    case nameof(Int16): _il.Emit(OpCodes.Stelem_I2); break;
                    case nameof(Int32): _il.Emit(OpCodes.Stelem_I4); break;
                    case nameof(Int64): _il.Emit(OpCodes.Stelem_I8); break;
                    case nameof(Single): _il.Emit(OpCodes.Stelem_R4); break;
                    case nameof(Double): _il.Emit(OpCodes.Stelem_R8); break;
                    default:
                        _il.Emit(OpCodes.Stelem, value.Type);
                        break;
                }
            }
        }

        #region Properties
        public IILValue GetProperty(PropertyInfo propertyInfo) => _il.GetProperty(propertyInfo);
        public IILValue GetProperty(IILValue obj, PropertyInfo propertyInfo) => _il.GetProperty(obj, propertyInfo);
        public IILValue GetPropertyNullPropagating(IILValue obj, PropertyInfo propertyInfo) => _il.GetPropertyNullPropagating(obj, propertyInfo);
        public IILValue GetPropertyIndexed(IILValue obj, PropertyInfo propertyInfo, IILValue index) => _il.GetPropertyIndexed(obj, propertyInfo, index);
        public void SetProperty(PropertyInfo propertyInfo, IILValue value) => _il.SetProperty(propertyInfo, value);
        public void SetProperty(IILValue obj, PropertyInfo propertyInfo, IILValue value) => _il.SetProperty(obj, propertyInfo, value);
        public void SetPropertyIndexed(IILValue obj, PropertyInfo propertyInfo, IILValue index, IILValue value) => _il.SetPropertyIndexed(obj, propertyInfo, index, value);
        #endregion

        #region Methods
        /// <summary>
        /// Emits right away instead of returning a deferred value: the arguments are pushed left to
        /// right and the call follows, so it acts as a statement at the current position.
        /// </summary>
        public void CallStaticVoid(MethodInfo methodInfo, params IILValue[] arguments)
        {
            ValidateMethodParameters(methodInfo, arguments);
            foreach (var arg in arguments)
            {
                ((ILValue)arg).Action(ILGetValueMode.ByValue);
            }
            _il.Emit(OpCodes.Call, methodInfo);
        }

        /// <summary>
        /// The call is deferred until the returned value is consumed, so a return value that is
        /// never used produces no call at all.
        /// </summary>
        public IILValue CallStaticReturn(MethodInfo methodInfo, params IILValue[] arguments)
        {
            ValidateMethodParameters(methodInfo, arguments);
            return new ILValue(_il, methodInfo.ReturnType, getValueMode =>
            {
                // A method result is only a stack value, with no storage whose address could be
                // taken, so reference mode is refused.
                if(getValueMode == ILGetValueMode.ByRef)
                    throw new Exception("Cannot ByRef method return value.");

                foreach (var arg in arguments)
                {
                    ((ILValue)arg).Action(ILGetValueMode.ByValue);
                }
                _il.Emit(OpCodes.Call, methodInfo);
                // The helper adapts the pushed result to the requested mode, using the return type
                // to decide.
                _il.EnsureValueTypeByRef(getValueMode, methodInfo.ReturnType);
            }, $"{methodInfo.DeclaringType?.GetNameWithGenerics(".") ?? "DYNAMIC"}.{methodInfo.Name}({arguments.ToDelimitedString(",", (sb, x) => sb.Append(x))})");
        }

        public void CallInstanceVoid(IILValue obj, MethodInfo methodInfo, params IILValue[] arguments)
        {
            // The method's declaring type must be assignable from the object's static type; e.g. a
            // method declared on Object accepts any obj, while a method of a derived class on a
            // base-typed obj throws.
            if (!methodInfo.DeclaringType.IsAssignableFrom(obj.Type))
                throw new ArgumentException($"Method is declared on {methodInfo.DeclaringType.Name} but obj is of type {obj.Type.Name}.");
            ValidateMethodParameters(methodInfo, arguments);
            _il.WriteCallInstance(ILGetValueMode.ByValue, ((ILValue)obj), methodInfo, arguments.Cast<ILValue>().ToArray());
        }

        public void CallInstanceVoidNullPropagating(IILValue obj, MethodInfo methodInfo, params IILValue[] arguments)
        {
            if (!methodInfo.DeclaringType.IsAssignableFrom(obj.Type))
                throw new ArgumentException($"Method is declared on {methodInfo.DeclaringType.Name} but obj is of type {obj.Type.Name}.");
            ValidateMethodParameters(methodInfo, arguments);
            // Builds a null-propagating value around the call and invokes its Action at once, so
            // the guarded call is written immediately as a statement.
            _il.NullPropagating(obj, methodInfo.ReturnType, $"{obj}?.{methodInfo.Name}({arguments.ToDelimitedString(",", (sb, x) => sb.Append(x))})", _ => _il.WriteCallInstance(ILGetValueMode.ByValue, ((ILValue)obj), methodInfo, arguments.Cast<ILValue>().ToArray())).CastTo<ILValue>().Action(ILGetValueMode.ByValue);
        }

        public IILValue CallInstanceReturn(IILValue obj, MethodInfo methodInfo, params IILValue[] arguments)
        {
            if (!methodInfo.DeclaringType.IsAssignableFrom(obj.Type))
                throw new ArgumentException($"Method is declared on {methodInfo.DeclaringType.Name} but obj is of type {obj.Type.Name}.");
            ValidateMethodParameters(methodInfo, arguments);

            // The caller's get-value mode is forwarded to the call writer, unlike the static
            // variant, which refuses reference mode outright.
            return new ILValue(_il, methodInfo.ReturnType, getValueMode => {
                _il.WriteCallInstance(getValueMode, ((ILValue)obj), methodInfo, arguments.Cast<ILValue>().ToArray());
            }, $"{obj}.{methodInfo.Name}({arguments.ToDelimitedString(",", (sb, x) => sb.Append(x))})");
        }

        public IILValue CallInstanceReturnNullPropagating(IILValue obj, MethodInfo methodInfo, params IILValue[] arguments)
        {
            if (!methodInfo.DeclaringType.IsAssignableFrom(obj.Type))
                throw new ArgumentException($"Method is declared on {methodInfo.DeclaringType.Name} but obj is of type {obj.Type.Name}.");
            ValidateMethodParameters(methodInfo, arguments);
            // The object is handed to NullPropagating rather than loaded in the lambda; the lambda
            // only writes the arguments and the call itself.
            return _il.NullPropagating(obj, methodInfo.ReturnType, $"{obj}?.{methodInfo.Name}({arguments.ToDelimitedString(",", (sb, x) => sb.Append(x))})", getValueMode => {
                _il.WriteArgumentsAndCallInstance(obj.Type.GetTypeOrNullableType(), methodInfo, arguments.Cast<ILValue>().ToArray());
            });
        }
        #endregion

        /// <summary>
        /// Resolves the constructor at build time. A candidate needs the same parameter count and
        /// each parameter type assignable from the argument type; exactly one must remain, so none
        /// and several both throw. E.g. ctor(object) and ctor(string) with a string argument give
        /// two matches and throw.
        /// </summary>
        public IILValue New(Type type, params IILValue[] parameters)
        {
            var builders = type.GetConstructors().Where(c => c.GetParameters().Length == parameters.Length && c.GetParameters().Select((p, i) => new { ParameterType = p.ParameterType, Type = parameters[i].Type }).All(x => x.ParameterType.IsAssignableFrom(x.Type))).ToList();
            if (builders.Count != 1)
                throw new ArgumentException("Constructor not found");
            var ctor = builders[0];

            return new ILValue(_il, type, getValueMode =>
            {
                foreach (var param in parameters)
                {
                    ((ILValue)param).Action(ILGetValueMode.ByValue);
                }
                _il.Emit(OpCodes.Newobj, ctor);
            }, $"new {type.GetNameWithGenerics()}({parameters.ToDelimitedString(", ", (sb, p) => sb.Append(p))})");
        }

        /// <summary>
        /// Once the type has been created, the real runtime type is used. Before that, constructors
        /// are searched among those recorded on the ILType, since a type still under construction
        /// cannot be reflected over in the usual way.
        /// </summary>
        public IILValue New(ILType type, params IILValue[] parameters)
        {
            if (type.Created)
                return New(type.Type, parameters);

            var builders = type._constructors.Where(c => c._parameterTypes.Length == parameters.Length && c._parameterTypes.Select((t, i) => new { ParameterType = t, Type = parameters[i].Type }).All(x => x.ParameterType.IsAssignableFrom(x.Type))).ToList();
            if (builders.Count != 1)
                throw new ArgumentException("Constructor not found");
            var ctor = builders[0];

            return new ILValue(_il, type.Builder, getValueMode =>
            {
                foreach (var param in parameters)
                {
                    ((ILValue)param).Action(ILGetValueMode.ByValue);
                }
                // The constructor builder is cast to ConstructorInfo because newobj takes a
                // constructor token.
                _il.Emit(OpCodes.Newobj, (ConstructorInfo)ctor.Builder);
            }, $"new {type.Builder.GetNameWithGenerics()}({parameters.ToDelimitedString(", ", (sb, p) => sb.Append(p))})");
        }

        /// <summary>
        /// Produces a delegate bound to a static method. Delegate constructors take a target object
        /// and a native function pointer, which is why the two-parameter constructor is chosen.
        /// </summary>
        public IILValue NewDelegate(Type type, MethodInfo methodInfo)
        {
            if (!typeof(Delegate).IsAssignableFrom(type))
                throw new ArgumentException("Type has to be a delegate.");
            if (methodInfo is DynamicMethod)
                throw new ArgumentException("methodInfo cannot be a DynamicMethod.");
            if (!methodInfo.IsStatic)
                throw new ArgumentException("methodInfo cannot be an instance method.");

            var ctor = type.GetConstructorsCached().First(c => c.GetParameters().Length == 2);
            return new ILValue(_il, type, getValueMode =>
            {
                // The static target is null, and ldftn supplies the method pointer for the second
                // constructor argument.
                _il.Emit(OpCodes.Ldnull);
                _il.Emit(OpCodes.Ldftn, methodInfo);
                _il.Emit(OpCodes.Newobj, ctor);
            }, $"new {type.GetNameWithGenerics()}(null, {methodInfo.DeclaringType.GetNameWithGenerics()}.{methodInfo.Name})");
        }

        /// <summary>
        /// The result type is the array type, e.g. type Int32 gives Int32[], while newarr takes the
        /// element type and pops the Int32 length.
        /// </summary>
        public IILValue NewArray(Type type, IILValue length)
        {
            _il.VerifyType(length, typeof(Int32), "Array length has to be Int32.");
            return new ILValue(_il, type.MakeArrayType(), getValueMode => {
                ((ILValue)length).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Newarr, type);
            }, $"new {type.GetNameWithGenerics()}[{length}]");
        }

        #region Operators
        /// <summary>
        /// Only Int32 plus Int32 is supported, giving an Int32 result; every other combination
        /// throws NotImplementedException.
        /// </summary>
        public IILValue Add(IILValue left, IILValue right)
        {
            Type resultType;
            if (left.Type == typeof(Int32))
            {
                if (right.Type == typeof(Int32))
                    resultType = typeof(Int32);
                else
                    throw new NotImplementedException();
            }
            else
                throw new NotImplementedException();

            return BinaryOperator(left, right, OpCodes.Add, "+", resultType);
        }

        public IILValue LessThan(IILValue left, IILValue right)
        {
            // Both operands must be int, or both long; mixed pairs such as int and long throw. clt
            // and cgt compare signed and push 1 or 0, which is used as the Boolean.
            if ((left.Type != typeof(int) || right.Type != typeof(int)) &&
                (left.Type != typeof(long) || right.Type != typeof(long)))
                throw new ArgumentException($"Unsupported operand types: {left.Type.Name} and {right.Type.Name}");
            return BinaryOperator(left, right, OpCodes.Clt, "<", typeof(Boolean));
        }

        public IILValue GreaterThan(IILValue left, IILValue right)
        {
            if ((left.Type != typeof(int) || right.Type != typeof(int)) && 
                (left.Type != typeof(long) || right.Type != typeof(long)))
                throw new ArgumentException($"Unsupported operand types: {left.Type.Name} and {right.Type.Name}");
            return BinaryOperator(left, right, OpCodes.Cgt, ">", typeof(Boolean));
        }

        #region Logical
        /// <summary>
        /// Short-circuit AND: the right operand's IL is skipped at run time when the left is false.
        /// E.g. left true and right false falls through the first branch, takes the second to
        /// endlabel and pushes 0.
        /// </summary>
        public IILValue AndBool(IILValue left, IILValue right)
        {
            _il.VerifyOwner(left);
            _il.VerifyOwner(right);
            return new ILValue<bool>(_il, getValueMode => {
                var endlabel = _il.DefineLabel();
                var truelabel = _il.DefineLabel();
                ((ILValue) left).Action(ILGetValueMode.ByValue);
                // This branch uses the long form because the right operand's IL between it and the
                // label can be of any size; the later branches only skip a few instructions, so
                // the one-byte short forms are enough.
                _il.Emit(OpCodes.Brfalse, endlabel); // if left is false, result is false
                ((ILValue) right).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Brfalse_S, endlabel); // if right is false, result is false
                _il.Emit(OpCodes.Ldc_I4_1); // both are true, store true
                _il.Emit(OpCodes.Br_S, truelabel);
                _il.MarkLabel(endlabel);
                _il.Emit(OpCodes.Ldc_I4_0); // store false
                _il.MarkLabel(truelabel);
                // New value ready in stack.
            }, $"{left} && {right}");
        }

        /// <summary>
        /// Short-circuit OR, mirroring AndBool: a true left operand jumps straight to pushing 1
        /// without evaluating the right one.
        /// </summary>
        public IILValue OrBool(IILValue left, IILValue right)
        {
            _il.VerifyOwner(left);
            _il.VerifyOwner(right);
            return new ILValue<bool>(_il, getValueMode => {
                var endlabel = _il.DefineLabel();
                var truelabel = _il.DefineLabel();
                ((ILValue) left).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Brtrue, endlabel); // if left is true, result is true
                ((ILValue) right).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Brtrue_S, endlabel); // if right is true, result is true
                _il.Emit(OpCodes.Ldc_I4_0); // both are false, store false
                _il.Emit(OpCodes.Br_S, truelabel);
                _il.MarkLabel(endlabel);
                _il.Emit(OpCodes.Ldc_I4_1); // store true
                _il.MarkLabel(truelabel);
                // New value ready in stack.
            }, $"{left} || {right}");
        }

        /// <summary>
        /// Unlike AndBool and OrBool, both operands are always evaluated; a bitwise xor of two
        /// 0-or-1 values equals the logical xor.
        /// </summary>
        public IILValue XorBool(IILValue left, IILValue right)
        {
            _il.VerifyType(left, typeof(Boolean), "Logical operand has to be boolean");
            _il.VerifyType(right, typeof(Boolean), "Logical operand has to be boolean");
            return BinaryOperator(left, right, OpCodes.Xor, "^", typeof(Boolean));
        }
        #endregion
        #endregion

        #region Cast functions
        /// <summary>
        /// A type builder is cast without the null-propagating option.
        /// </summary>
        public IILValue Cast(IILValue value, ILType type)
            => Cast(value, type.Builder, false);

        /// <summary>
        /// Reference-to-reference casts only; value types have to go through Box or Unbox.
        /// </summary>
        public IILValue Cast(IILValue value, Type type, Boolean ifNotNull = false)
        {
            _il.VerifyOwner(value);
            if (!type.IsClass && !type.IsInterface)
                throw new ArgumentException("Target type must be class for casting");

            Type valueType = value.Type;
            if (!valueType.IsClass && !valueType.IsInterface)
                throw new ArgumentException("Value type must be class for casting");

            // An upcast, or a cast to the same type, returns the original value object unchanged,
            // and no castclass is written.
            if (type.IsAssignableFrom(valueType))
                // Cast not needed
                return value;

            if (ifNotNull)
            {
                // With ifNotNull the castclass is applied only to a non-null value, inside the
                // null-propagating wrapper.
                return _il.NullPropagating(value, type, $"(({type.GetNameWithGenerics()}){value})", getValueMode =>
                {
                    _il.Emit(OpCodes.Castclass, type);
                    _il.EnsureValueTypeByRef(getValueMode, type);
                });
            }

            return new ILValue(_il, type, getValueMode =>
            {
                ((ILValue) value).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Castclass, type);
            }, $"({type.GetNameWithGenerics()}){value}");
        }

        public IILValue Box(IILValue value)
            => Box(value, typeof(Object));

        /// <summary>
        /// The box opcode uses the value's own type, while the result is typed as the given class
        /// type, e.g. Object or an interface the struct implements; no check here ties the two
        /// together.
        /// </summary>
        public IILValue Box(IILValue value, Type classType)
        {
            _il.VerifyOwner(value);
            if (!value.Type.IsValueType)
                throw new ArgumentException("Only value types can be boxed");
            if (classType.IsValueType)
                throw new ArgumentException("Cannot box to value types");

            return new ILValue(_il, classType, getValueMode => {
                ((ILValue) value).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Box, value.Type);
            }, $"Box({value})");
        }

        /// <summary>
        /// Reference values pass through unchanged; value types are boxed to Object.
        /// </summary>
        public IILValue BoxIfValueTyped(IILValue value)
        {
            if (value.Type.IsValueType)
                return Box(value);
            return value;
        }

        /// <summary>
        /// In any mode other than by-value, unbox leaves a pointer into the boxed object without
        /// copying the struct; by-value uses unbox.any to push the struct itself.
        /// </summary>
        public IILValue Unbox(IILValue value, Type type)
        {
            if (!type.IsValueType)
                throw new ArgumentException("Type has to be a ValueType");

            return new ILValue(_il, type, getValueMode => {
                ((ILValue)value).Action(ILGetValueMode.ByValue);
                // Unbox instruction is enough if the further processing expects a pointer to type
                // Unbox.Any instruction is required if the further processing needs an unboxed value
                if (getValueMode != ILGetValueMode.ByValue && type.IsValueType)
                    _il.Emit(OpCodes.Unbox, type);
                else
                    _il.Emit(OpCodes.Unbox_Any, type);
            }, $"UnboxAny({value}, {type.GetNameWithGenerics()})");
        }

        /// <summary>
        /// Order matters: an already assignable value is returned as is, then value types are
        /// unboxed, and only reference targets reach Cast.
        /// </summary>
        public IILValue CastOrUnbox(IILValue value, Type type)
        {
            if (type.IsAssignableFrom(value.Type))
                // No cast/unbox required
                return value;
            if (type.IsValueType)
                return Unbox(value, type);
            return Cast(value, type);
        }

        /// <summary>
        /// The value must already have the enum's underlying type, e.g. Int32 for an int-based
        /// enum.
        /// </summary>
        public IILValue AsEnum(IILValue value, Type type)
        {
            if (!type.IsEnum)
                throw new ArgumentException("Type has to be enum");

            Type underlyingType = type.GetEnumUnderlyingType();
            _il.VerifyType(value, underlyingType, "Value has to be of the enum underlying type");

            // No conversion IL is written: the new value reuses the operand's Action, since an
            // enum and its underlying integer share the same stack representation.
            return new ILValue(_il, type, ((ILValue)value).Action, $"({type.Name}){value}");
        }
        #endregion Cast functions

        /// <summary>
        /// isinst pushes the object or null. Comparing that against null with cgt.un yields 1 for
        /// any non-null reference, so the result is 1 exactly when the cast succeeds.
        /// </summary>
        public IILValue Is(IILValue value, Type type) // value is type
        {
            return new ILValue(_il, typeof(bool), getValueMode => {
                ((ILValue)value).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Isinst, type);
                _il.Emit(OpCodes.Ldnull); // A reference type is compared with null
                _il.Emit(OpCodes.Cgt_Un); // pop1 > pop2 unsigned or unordered
            }, $"{value} is {type.GetNameWithGenerics()}");
        }

        /// <summary>
        /// ceq compares the raw stack values, so references are compared by identity, without
        /// calling Equals or an overloaded == operator.
        /// </summary>
        public IILValue Equal(IILValue left, IILValue right)
        {
            _il.VerifyOwner(left);
            _il.VerifyOwner(right);
            _il.VerifyType(right, left.Type, "Equality operands have to be of the same type.");

            return new ILValue(_il, typeof(bool), getValueMode => {
                ((ILValue) left).Action(ILGetValueMode.ByValue);
                ((ILValue) right).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Ceq);
            }, $"{left} == {right}");
        }

        /// <summary>
        /// PrimitiveNull throws for value types, so this check only accepts reference-typed values.
        /// </summary>
        public IILValue IsNull(IILValue value)
        {
            _il.VerifyOwner(value);
            return Equal(value, PrimitiveNull(value.Type));
        }

        /// <summary>
        /// Uses the same unsigned greater-than-null test as Is, without the isinst step.
        /// </summary>
        public IILValue IsNotNull(IILValue value)
        {
            _il.VerifyOwner(value);
            return new ILValue(_il, typeof(bool), getValueMode => {
                ((ILValue) value).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Ldnull); // A reference type is compared with null
                _il.Emit(OpCodes.Cgt_Un); // pop1 > pop2 unsigned or unordered
            }, $"{value} != null");
        }

        #region Misc methods
        /// <summary>
        /// Both branches are written into the IL, but only one runs at run time. The caller's
        /// get-value mode is passed to each branch so either can produce what the consumer expects,
        /// while the condition is always pushed by value.
        /// </summary>
        public IILValue Ternary(IILValue condition, IILValue thenValue, IILValue elseValue)
        {
            if (thenValue.Type != elseValue.Type)
                throw new ArgumentException("Then and else value types are different");
            return new ILValue(_il, thenValue.Type, getValueMode => {
                var elselabel = _il.DefineLabel();
                var endlabel = _il.DefineLabel();
                ((ILValue) condition).Action(ILGetValueMode.ByValue);
                _il.Emit(OpCodes.Brfalse, elselabel);
                ((ILValue) thenValue).Action(getValueMode);
                _il.Emit(OpCodes.Br, endlabel);
                // Else
                _il.MarkLabel(elselabel);
                ((ILValue) elseValue).Action(getValueMode);
                _il.MarkLabel(endlabel);
            }, $"{condition} ? {thenValue} : {elseValue}");
        }
        #endregion

        /// <summary>
        /// Sends the message through Debugger.Log with level 0 and an empty category; the call is
        /// written immediately.
        /// </summary>
        public void Log(string message) => Log(PrimitiveString(message));

        public void Log(IILValue message)
        {
            CallStaticVoid(Info.OfMethod(() => System.Diagnostics.Debugger.Log(0, "", "")), PrimitiveInt(0), PrimitiveString(""), message);
        }

        /// <summary>
        /// Returns the parameter types used for validation, or null to signal that checking must be
        /// skipped.
        /// </summary>
        private Type[] GetMethodParameterTypes(MethodInfo methodInfo)
        {
            Type[] parameterTypes;
            if (methodInfo is MethodBuilder)
            {
                // MethodBuilder has GetParameters method that throws InvalidOperationException and has to be accessed via inner variables
                var m_parameterTypes = typeof(MethodBuilder).GetField("m_parameterTypes", BindingFlags.NonPublic | BindingFlags.Instance);
                // The private field's value is read straight from the builder instance by
                // reflection.
                parameterTypes = (Type[]) m_parameterTypes.GetValue(methodInfo);
            }
            else if (methodInfo.GetType().Name == "MethodBuilderInstantiation")
            {
                // DynamicMethods should not have strict type checking
                parameterTypes = null;
            }
            else
            {
                parameterTypes = methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
            }
            return parameterTypes;
        }

        /// <summary>
        /// The argument count must match the parameter count exactly, so optional parameters still
        /// need explicit arguments. Each argument is then checked against its parameter type in
        /// order, and the index and both type names appear in the error message.
        /// </summary>
        protected void ValidateMethodParameters(MethodInfo methodInfo, IILValue[] arguments)
        {
            Type[] parameterTypes = GetMethodParameterTypes(methodInfo);

            if (parameterTypes == null)
            {
                // Skip const type validation
                return;
            }

            if (parameterTypes.Length != arguments.Length)
                throw new ArgumentException($"Method expects {parameterTypes.Length} parameters, but only {arguments.Length} supplied.");
            for (int i = 0; i < arguments.Length; i ++)
                _il.VerifyType(arguments[i], parameterTypes[i], $"Parameter {i} is of type '{parameterTypes[i].Name}' but '{((ILValue)arguments[i]).Type.Name}' supplied.");
        }

        /// <summary>
        /// Pushes left, then right, and writes one opcode that pops both and pushes the result.
        /// Type checks are left to the callers; this method only verifies that both operands belong
        /// to this generator.
        /// </summary>
        private IILValue BinaryOperator(IILValue left, IILValue right, OpCode opCode, string operandText, Type resultType)
        {
            _il.VerifyOwner(left);
            _il.VerifyOwner(right);

            return new ILValue(_il, resultType, getValueMode => {
                ((ILValue)left).Action(ILGetValueMode.ByValue);
                ((ILValue)right).Action(ILGetValueMode.ByValue);
                _il.Emit(opCode); // Left and right are on stack now
            }, $"{left} {operandText} {right}");
        }

    }
}
