/*
 * Builds one method body in IL, either as a standalone DynamicMethod or as a method defined on an
 * ILType's TypeBuilder, through typed helpers that wrap expressions as IILValue objects. Helpers
 * that produce a value (constants, field, property and array reads, calls with results,
 * arithmetic, conversions, casts) return an ILValue holding a callback. Nothing is emitted until a
 * consumer invokes its Action, and each invocation emits the instructions again. SetArrayElement,
 * CallStaticVoid and Discard emit at once, so the order they are called in is the order of the
 * generated code. Returns go through CheckTryCatchReturn, which emits either ret or a store and
 * leave to a shared exit label. Finish places that label and the final ret, and CreateDelegate
 * calls Finish before turning a dynamic method into a cached delegate.
 */
using MisaZo.Enums;
using MisaZo.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Types;

/// <summary>
/// Derived classes describe the signature by overriding ReturnType and ParameterTypes. The base
/// constructors read both, so the overrides must not depend on anything a derived constructor
/// assigns.
/// </summary>
public abstract class ILMethodTypedBase : ILMethodCommonBase
{
    /// <summary>
    /// Set only by the name constructor and null for methods built on a type. ArgumentIndexOffset
    /// and CreateDelegate use it to tell the two kinds apart.
    /// </summary>
    protected readonly DynamicMethod _dynamicMethod;
    /// <summary>
    /// Set only by the ILType constructor; its attributes decide whether argument 0 is the
    /// instance.
    /// </summary>
    protected readonly MethodBuilder? _methodBuilder;
    /// <summary>
    /// The generator every helper writes to; each ILValue created here captures it in its callback.
    /// </summary>
    protected internal readonly ILGenerator _il;
    protected readonly ILMethodTypelessSyncInterface _typeless;
    /// <summary>
    /// Becomes true when CheckTryCatchReturn emits a return; Finish refuses to complete a body
    /// while it is false.
    /// </summary>
    protected internal bool _returned = false;
    /// <summary>
    /// Created lazily by CreateTryCatchReturn, and only when the method has a return type. It holds
    /// the value being returned while control leaves protected blocks.
    /// </summary>
    private LocalBuilder? _returnValueLocal;
    /// <summary>
    /// Once a try/catch has been opened, every return leaves to this label; Finish marks it and
    /// emits the single ret there.
    /// </summary>
    private Label? _returnLabel;
    /// <summary>
    /// Builds a dynamic method with an empty name.
    /// </summary>
    public ILMethodTypedBase() :
        this("")
    {

    }
    /// <summary>
    /// Keeps one delegate per requested delegate type, so repeated CreateDelegate calls with the
    /// same type return the same instance.
    /// </summary>
    private readonly Dictionary<Type, Delegate> _delegates = new Dictionary<Type, Delegate>();
    /// <summary>
    /// Depth of currently open try/catch blocks; GetTryCatchLocalAndLabel reports the shared return
    /// slot only while it is above zero.
    /// </summary>
    private int _tryCatchCounter = 0;
    /// <summary>
    /// Creates a standalone DynamicMethod. The final true asks the runtime to skip JIT visibility
    /// checks, so the body may reach non-public members.
    /// </summary>
    public ILMethodTypedBase(string name)
    {
        _dynamicMethod = new DynamicMethod(name, ReturnType, ParameterTypes, true);
        _il = _dynamicMethod.GetILGenerator();
        _typeless = new ILMethodTypelessSyncInterface(this);

    }
    /// <summary>
    /// Defines the method on the TypeBuilder of the given ILType, using the derived class's
    /// ReturnType and ParameterTypes. _dynamicMethod stays null here, so CreateDelegate throws for
    /// such methods.
    /// </summary>
    public ILMethodTypedBase(ILType ilType, string name, MethodAttributes methodAttributes)
    {

        DeclaringType = ilType;
        _methodBuilder = ilType._typeBuilder.DefineMethod(name, methodAttributes, ReturnType, ParameterTypes);
        _il = _methodBuilder.GetILGenerator();
        _typeless = new ILMethodTypelessSyncInterface(this);
    }
    /// <summary>
    /// Null for dynamic methods, since only the ILType constructor assigns it.
    /// </summary>
    public ILType DeclaringType { get; }
    public override ILGenerator IL => _il;
    public ILMethodTypelessSyncInterface Typeless => _typeless;
    /// <summary>
    /// Null means void. CreateTryCatchReturn then declares no local, and returns leave without
    /// storing a value.
    /// </summary>
    protected internal virtual Type? ReturnType => null;


    protected override bool Returned
    {
        get => _returned;
        set => _returned = value;
    }
    /// <summary>
    /// Defaults to no parameters.
    /// </summary>
    protected virtual Type[] ParameterTypes => [];
    /// <summary>
    /// Offset added to a declared parameter position to get its IL argument index. It is 0 for
    /// dynamic methods and static methods, and 1 for instance methods, where argument 0 holds this.
    /// For example, the first declared parameter of an instance method is loaded as argument 1.
    /// </summary>
    protected int ArgumentIndexOffset => (_dynamicMethod != null || (_methodBuilder?.Attributes.HasFlag(MethodAttributes.Static) ?? false)) ? 0 : 1;
    public IILValue<int> PrimitiveInt(int value) => _il.PrimitiveInt(value);
    public IILValue<string> PrimitiveString(string value) => _il.PrimitiveString(value);
    public IILValue<bool> PrimitiveBool(bool value) => _il.PrimitiveBool(value);
    /// <summary>
    /// ldtoken pushes the RuntimeTypeHandle, and Type.GetTypeFromHandle turns it into a Type
    /// object. The lambda passed to Info.OfMethod only serves to name that method so its MethodInfo
    /// can be emitted.
    /// </summary>
    public IILValue<Type> PrimitiveType(Type value)
    {
        return new ILValue<Type>(_il, _ =>
        {
            _il.Emit(OpCodes.Ldtoken, value);
            _il.Emit(OpCodes.Call, Info.OfMethod(() => Type.GetTypeFromHandle(new RuntimeTypeHandle())));
        }, $"typeof({value.GetNameWithGenerics()})");
    }
    /// <summary>
    /// Pushes a null reference typed as T; the requested value mode is ignored.
    /// </summary>
    public IILValue<T> PrimitiveNull<T>() where T : class
    {
        return new ILValue<T>(_il, _ =>
        {
            _il.Emit(OpCodes.Ldnull);
        }, "null");
    }
    /// <summary>
    /// Produces a Nullable&lt;T&gt; with no value by zero-initialising a fresh local through its
    /// address and then loading it. Each emission declares another local, so a value consumed twice
    /// occupies two locals.
    /// </summary>
    public IILValue<T?> PrimitiveNullStruct<T>() where T : struct
    {
        return new ILValue<T?>(_il, _ =>
        {
            LocalBuilder local = _il.DeclareLocal(typeof(T?));
            _il.Emit(OpCodes.Ldloca, local);
            _il.Emit(OpCodes.Initobj, typeof(T?));
            _il.Emit(OpCodes.Ldloc, local);
        }, "null");
    }
    public IILValue<T> PrimitiveEnum<T>(T value) where T : Enum => _il.PrimitiveEnum<T>(value);
    public IILValue<TField> GetField<TObject, TField>(IILValue<TObject> obj, Expression<Func<TObject, TField>> field) =>
        _il.GetField(obj, field);
    public IILValue<TField> GetField<TField>(Expression<Func<TField>> field) => _il.GetField(field);
    /// <summary>
    /// The ILField overloads pass the field's BuilderOrInfo to the generator and re-type the
    /// typeless result as TField.
    /// </summary>
    public IILValue<TField> GetField<TField>(ILField<TField> field)
        => _il.GetField(field.BuilderOrInfo).ToTyped<TField>();
    public IILValue<TField> GetField<TObject, TField>(
        IILValue<TObject> obj, ILField<TField> field)
        => _il.GetField(obj.Typeless, field.BuilderOrInfo).ToTyped<TField>();
    /// <summary>
    /// Rejects readonly fields, judged by IsInitOnly on the field the expression selects, before
    /// any IL is written. A failed call therefore leaves the body untouched.
    /// </summary>
    public void SetField<TObject, TField>(
        IILValue<TObject> obj, Expression<Func<TObject, TField>> field, IILValue<TField> value)
    {
        FieldInfo member = Info.Of<TObject>().Field(field);
        if (member.IsInitOnly)
        {
            throw new ArgumentException($"Field {member.DeclaringType.GetNameWithGenerics(".")}.{member.Name} is readonly and cannot be set.");
        }
        _il.SetField(obj, field, value);
    }
    /// <summary>
    /// Reads one element. It pushes the array reference, then the index, then the load opcode
    /// chosen from T and the requested mode.
    /// </summary>
    public IILValue<T> GetArrayElement<T>(
        IILValue<T[]> array, IILValue<int> index)
    {
        return new ILValue<T>(_il, getValueMode =>
        {
            array.Action(ILGetValueMode.ByValue);
            index.Action(ILGetValueMode.ByValue);
            // All reference element types share ldelem.ref.
            if (typeof(T).IsClass)
            {
                _il.Emit(OpCodes.Ldelem_Ref);
            }
            else
            {
                // For a value-type element read by reference, ldelema pushes a managed pointer to
                // the slot instead of a copy, so writes through it change the array.
                if (getValueMode == ILGetValueMode.ByRef)
                {
                    _il.Emit(OpCodes.Ldelema, typeof(T));
                }
                else
                {
                    // Picks the typed ldelem form by the type's simple name. For example, an int[]
                    // element has Name "Int32" and gets ldelem.i4. Any element type not listed,
                    // such as bool, char or a user struct, uses ldelem with a type token.
                    switch (typeof(T).Name)
                    {
                        case nameof(SByte):
                            _il.Emit(OpCodes.Ldelem_I1);
                            break;

                        case nameof(Int16):
                            _il.Emit(OpCodes.Ldelem_I2);
                            break;

                        case nameof(Int32):
                            _il.Emit(OpCodes.Ldelem_I4);
                            break;

                        case nameof(Int64):
                            _il.Emit(OpCodes.Ldelem_I8);
                            break;

                        case nameof(Byte):
                            _il.Emit(OpCodes.Ldelem_U1);
                            break;

                        case nameof(UInt16):
                            _il.Emit(OpCodes.Ldelem_U2);
                            break;

                        case nameof(UInt32):
                            _il.Emit(OpCodes.Ldelem_U4);
                            break;

                        case nameof(Single):
                            _il.Emit(OpCodes.Ldelem_R4);
                            break;

                        case nameof(Double):
                            _il.Emit(OpCodes.Ldelem_R8);
                            break;

                        default:
                            _il.Emit(OpCodes.Ldelem, typeof(T));
                            break;
                    }
                }
            }
        }, $"{array}[{index}]");
    }
    /// <summary>
    /// Emits immediately, pushing array, index and value in the order stelem expects.
    /// </summary>
    public void SetArrayElement<T>(IILValue<T[]> array, IILValue<int> index, IILValue<T> value)
    {
        array.Action(ILGetValueMode.ByValue);
        index.Action(ILGetValueMode.ByValue);
        value.Action(ILGetValueMode.ByValue);
        if (typeof(T).IsClass)
        {
            _il.Emit(OpCodes.Stelem_Ref);
        }
        else
        {
            // Only the listed names get a typed stelem form. byte, ushort, uint and every other
            // value type use stelem with the element type as token.
            switch (typeof(T).Name)
            {
                case nameof(SByte):
                    _il.Emit(OpCodes.Stelem_I1);
                    break;

                case nameof(Int16):
                    _il.Emit(OpCodes.Stelem_I2);
                    break;

                case nameof(Int32):
                    _il.Emit(OpCodes.Stelem_I4);
                    break;

                case nameof(Int64):
                    _il.Emit(OpCodes.Stelem_I8);
                    break;

                case nameof(Single):
                    _il.Emit(OpCodes.Stelem_R4);
                    break;

                case nameof(Double):
                    _il.Emit(OpCodes.Stelem_R8);
                    break;

                default:
                    _il.Emit(OpCodes.Stelem, typeof(T));
                    break;
            }
        }
    }
    public IILValue<TProperty> GetProperty<TObject, TProperty>(IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property) =>
        _il.GetProperty(obj, property);
    public IILValue<TProperty> GetPropertyNullPropagating<TObject, TProperty>(
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property)
        where TProperty : class =>
            _il.GetPropertyNullPropagating(obj, property);
    public IILValue<TProperty?> GetPropertyNullPropagatingStruct<TObject, TProperty>(
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property)
        where TProperty : struct =>
            _il.GetPropertyNullPropagatingStruct(obj, property);
    public IILValue<TProperty> GetProperty<TProperty>(Expression<Func<TProperty>> property) =>
        _il.GetProperty(property);
    public IILValue<TProperty> GetPropertyIndexed<TObject, TIndex, TProperty>(
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property, IILValue<TIndex> index) =>
        _il.GetPropertyIndexed<TObject, TIndex, TProperty>(obj, property, index);
    public void SetProperty<TObject, TProperty>(
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property, IILValue<TProperty> value) =>
        _il.SetProperty(obj, property, value);
    /// <summary>
    /// Emits a call at once, using only the delegate's MethodInfo with the call opcode. No delegate
    /// target is pushed, so the delegate has to refer to a static method.
    /// </summary>
    public void CallStaticVoid(Action method)
    {
        MethodInfo info = method.Method;
        _il.Emit(OpCodes.Call, info);
    }
    public void CallStaticVoid<TArg0>(Action<TArg0> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = method.Method;
        arg0.Action(ILGetValueMode.ByValue);
        _il.Emit(OpCodes.Call, info);
    }
    public void CallStaticVoid<TArg0, TArg1>(Action<TArg0, TArg1> method, IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = method.Method;
        arg0.Action(ILGetValueMode.ByValue);
        arg1.Action(ILGetValueMode.ByValue);
        _il.Emit(OpCodes.Call, info);
    }
    public void CallStaticVoid<TArg0, TArg1, TArg2>(
        Action<TArg0, TArg1, TArg2> method, IILValue<TArg0> arg0, IILValue<TArg1> arg1, IILValue<TArg2> arg2)
    {
        MethodInfo info = method.Method;
        arg0.Action(ILGetValueMode.ByValue);
        arg1.Action(ILGetValueMode.ByValue);
        arg2.Action(ILGetValueMode.ByValue);
        _il.Emit(OpCodes.Call, info);
    }
    /// <summary>
    /// The call is written only when the value is consumed. EnsureValueTypeByRef receives the
    /// requested mode and the method's return type, so it can adjust the result for a ByRef
    /// request. The description shows DYNAMIC when the method has no declaring type.
    /// </summary>
    public IILValue<TReturn> CallStaticReturn<TReturn>(
        Func<TReturn> method)
    {
        MethodInfo info = method.Method;
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.Emit(OpCodes.Call, info);
            _il.EnsureValueTypeByRef(getValueMode, info.ReturnType);
        }, $"{info.DeclaringType?.GetNameWithGenerics(".") ?? "DYNAMIC"}.{info.Name}()");
    }
    /// <summary>
    /// Arguments are emitted in parameter order each time the result is consumed.
    /// </summary>
    public IILValue<TReturn> CallStaticReturn<TArg0, TReturn>(
        Func<TArg0, TReturn> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = method.Method;
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            arg0.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Call, info);
            _il.EnsureValueTypeByRef(getValueMode, info.ReturnType);
        }, $"{info.DeclaringType?.GetNameWithGenerics(".") ?? "DYNAMIC"}.{info.Name}({arg0})");
    }
    public IILValue<TReturn> CallStaticReturn<TArg0, TArg1, TReturn>(
        Func<TArg0, TArg1, TReturn> method, IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = method.Method;
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            arg0.Action(ILGetValueMode.ByValue);
            arg1.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Call, info);
            _il.EnsureValueTypeByRef(getValueMode, info.ReturnType);
        }, $"{info.DeclaringType?.GetNameWithGenerics(".") ?? "DYNAMIC"}.{info.Name}({arg0}, {arg1})");
    }
    public IILValue<TReturn> CallStaticReturn<TArg0, TArg1, TArg2, TReturn>(
        Func<TArg0, TArg1, TArg2, TReturn> method, IILValue<TArg0> arg0, IILValue<TArg1> arg1, IILValue<TArg2> arg2)
    {
        MethodInfo info = method.Method;
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            arg0.Action(ILGetValueMode.ByValue);
            arg1.Action(ILGetValueMode.ByValue);
            arg2.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Call, info);
            _il.EnsureValueTypeByRef(getValueMode, info.ReturnType);
        }, $"{info.DeclaringType?.GetNameWithGenerics(".") ?? "DYNAMIC"}.{info.Name}({arg0}, {arg1}, {arg2})");
    }
    /// <summary>
    /// Checks the arity against the MethodInfo before emitting. WriteCallInstance then writes the
    /// receiver and the call at once.
    /// </summary>
    public void CallInstanceVoid<TObject>(
        IILValue<TObject> obj, Action method)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 0)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info);
    }
    /// <summary>
    /// Expression overloads accept only a lambda whose body is a method call; any other body fails
    /// the cast with InvalidCastException.
    /// </summary>
    public void CallInstanceVoid<TObject>(
        IILValue<TObject> obj, Expression<Action<TObject>> method)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 0)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info);
    }
    public void CallInstanceVoid<TObject, TArg0>(
        IILValue<TObject> obj, Action<TArg0> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 1)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0);
    }
    /// <summary>
    /// Only the MethodInfo is taken from the expression, and any argument expressions written
    /// inside the lambda are ignored. The IILValue arguments supply the values, and each is checked
    /// against its declared parameter type first.
    /// </summary>
    public void CallInstanceVoid<TObject, TArg0>(
        IILValue<TObject> obj, Expression<Action<TObject>> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 1)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0);
    }
    public void CallInstanceVoid<TObject, TArg0, TArg1>(
        IILValue<TObject> obj, Action<TArg0, TArg1> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 2)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0, arg1);
    }
    public void CallInstanceVoid<TObject, TArg0, TArg1>(
        IILValue<TObject> obj, Expression<Action<TObject>> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 2)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0, arg1);
    }
    public void CallInstanceVoid<TObject, TArg0, TArg1, TArg2>(
        IILValue<TObject> obj, Action<TArg0, TArg1, TArg2> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1, IILValue<TArg2> arg2)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 3)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        _il.VerifyType(arg2.Typeless, info.GetParameters()[2].ParameterType, "Parameter 2 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0, arg1, arg2);
    }
    public void CallInstanceVoid<TObject, TArg0, TArg1, TArg2>(
        IILValue<TObject> obj, Expression<Action<TObject>> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1, IILValue<TArg2> arg2)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 3)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        _il.VerifyType(arg2.Typeless, info.GetParameters()[2].ParameterType, "Parameter 2 type mismatch");
        _il.WriteCallInstance(ILGetValueMode.ByValue, obj, info, arg0, arg1, arg2);
    }
    /// <summary>
    /// Arity and type checks run when the value is built. The receiver, arguments and call are
    /// written only when the value is consumed, with the consumer's mode passed through.
    /// </summary>
    public IILValue<TReturn> CallInstanceReturn<TObject, TReturn>(
        IILValue<TObject> obj, Func<TReturn> method)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 0)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info);
        }, $"{obj}.{info.Name}()");
    }
    public IILValue<TReturn> CallInstanceReturn<TObject, TReturn>(
        IILValue<TObject> obj, Expression<Func<TObject, TReturn>> method)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 0)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info);
        }, $"{obj}.{info.Name}()");
    }
    public IILValue<TReturn> CallInstanceReturn<TObject, TArg0, TReturn>(
        IILValue<TObject> obj, Func<TArg0, TReturn> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 1)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info, arg0);
        }, $"{obj}.{info.Name}({arg0})");
    }
    public IILValue<TReturn> CallInstanceReturn<TObject, TArg0, TReturn>(
        IILValue<TObject> obj, Expression<Func<TObject, TReturn>> method, IILValue<TArg0> arg0)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 1)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info, arg0);
        }, $"{obj}.{info.Name}({arg0})");
    }
    public IILValue<TReturn> CallInstanceReturn<TObject, TArg0, TArg1, TReturn>(
        IILValue<TObject> obj, Func<TArg0, TArg1, TReturn> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = method.Method;
        if (info.GetParameters().Length != 2)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info, arg0, arg1);
        }, $"{obj}.{info.Name}({arg0}, {arg1})");
    }
    public IILValue<TReturn> CallInstanceReturn<TObject, TArg0, TArg1, TReturn>(
        IILValue<TObject> obj, Expression<Func<TObject, TReturn>> method,
        IILValue<TArg0> arg0, IILValue<TArg1> arg1)
    {
        MethodInfo info = ((MethodCallExpression)method.Body).Method;
        if (info.GetParameters().Length != 2)
        {
            throw new ArgumentException("This method contains incorrect # of arguments");
        }
        _il.VerifyType(arg0.Typeless, info.GetParameters()[0].ParameterType, "Parameter 0 type mismatch");
        _il.VerifyType(arg1.Typeless, info.GetParameters()[1].ParameterType, "Parameter 1 type mismatch");
        return new ILValue<TReturn>(_il, getValueMode =>
        {
            _il.WriteCallInstance(getValueMode, obj, info, arg0, arg1);
        }, $"{obj}.{info.Name}({arg0}, {arg1})");
    }
    /// <summary>
    /// Looks up a public parameterless constructor and emits newobj for it when the value is
    /// consumed.
    /// </summary>
    public IILValue<T> New<T>()
    {
        return new ILValue<T>(_il, _ =>
        {
            _il.Emit(OpCodes.Newobj, typeof(T).GetConstructor(Type.EmptyTypes));
        }, $"new {typeof(T).GetNameWithGenerics()}()");
    }
    /// <summary>
    /// Parameters are emitted in array order, which must match the constructor the expression
    /// selects; no count or type check is made here.
    /// </summary>
    public IILValue<T> New<T>(Expression<Func<T>> constructor, params IILValue[] parameters)
    {
        ConstructorInfo info = Info.Of<T>().Constructor(constructor);
        return new ILValue<T>(_il, _ =>
        {
            foreach (IILValue parameter in parameters)
            {
                parameter.Action(ILGetValueMode.ByValue);
            }
            _il.Emit(OpCodes.Newobj, info);
        }, $"new {typeof(T).GetNameWithGenerics()}({parameters.ToDelimitedString(", ", (sb, p) => sb.Append(p))})");
    }
    /// <summary>
    /// Pushes the length, then newarr creates a zero-filled T[] of that size.
    /// </summary>
    public IILValue<T[]> NewArray<T>(IILValue<int> length)
    {
        return new ILValue<T[]>(_il, _ =>
        {
            length.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Newarr, typeof(T));
        }, $"new {typeof(T).GetNameWithGenerics()}[{length}]");
    }
    /// <summary>
    /// Signed int add with no overflow check, so int.MaxValue + 1 wraps to int.MinValue.
    /// </summary>
    public IILValue<int> Add(IILValue<int> left, IILValue<int> right) =>
        BinaryOperator<int, int, int>(left, right, OpCodes.Add, "+");
    /// <summary>
    /// clt and cgt compare the two ints as signed values.
    /// </summary>
    public IILValue<bool> LessThan(IILValue<int> left, IILValue<int> right) =>
        BinaryOperator<int, int, bool>(left, right, OpCodes.Clt, "<");
    public IILValue<bool> GreaterThan(IILValue<int> left, IILValue<int> right) =>
        BinaryOperator<int, int, bool>(left, right, OpCodes.Cgt, ">");
    /// <summary>
    /// Short-circuit and: when left is false, right is skipped and 0 is pushed. The first branch
    /// jumps over right's code, which can be any length, so it uses the long form. The second
    /// branch skips only ldc.i4.1 and br.s, so the short form fits.
    /// </summary>
    public IILValue<bool> And(IILValue<bool> left, IILValue<bool> right)
    {
        _il.VerifyOwner(left);
        _il.VerifyOwner(right);
        return new ILValue<bool>(_il, getValueMode =>
        {
            Label falseLabel = _il.DefineLabel();
            Label afterLabel = _il.DefineLabel();
            left.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Brfalse, falseLabel);
            right.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Brfalse_S, falseLabel);
            _il.Emit(OpCodes.Ldc_I4_1);
            _il.Emit(OpCodes.Br_S, afterLabel);
            _il.MarkLabel(falseLabel);
            _il.Emit(OpCodes.Ldc_I4_0);
            _il.MarkLabel(afterLabel);
        }, $"{left} && {right}");
    }
    /// <summary>
    /// Mirror of And: a true left skips right and pushes 1, and both false push 0.
    /// </summary>
    public IILValue<bool> Or(IILValue<bool> left, IILValue<bool> right)
    {
        _il.VerifyOwner(left);
        _il.VerifyOwner(right);
        return new ILValue<bool>(_il, getValueMode =>
        {
            Label trueLabel = _il.DefineLabel();
            Label afterLabel = _il.DefineLabel();
            left.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Brtrue, trueLabel);
            right.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Brtrue_S, trueLabel);
            _il.Emit(OpCodes.Ldc_I4_0);
            _il.Emit(OpCodes.Br_S, afterLabel);
            _il.MarkLabel(trueLabel);
            _il.Emit(OpCodes.Ldc_I4_1);
            _il.MarkLabel(afterLabel);
        }, $"{left} || {right}");
    }
    /// <summary>
    /// Bitwise xor on the pushed values; it matches logical xor when both inputs are 0 or 1.
    /// </summary>
    public IILValue<bool> Xor(IILValue<bool> left, IILValue<bool> right) =>
        BinaryOperator<bool, bool, bool>(left, right, OpCodes.Xor, "^");
    /// <summary>
    /// conv.i8 sign-extends, so -1 stays -1.
    /// </summary>
    public IILValue<long> ConvertToLong(IILValue<int> value)
    {
        return new ILValue<long>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_I8);
        }, $"(long){value}");
    }
    /// <summary>
    /// A byte is already zero-extended on the stack, so 200 becomes 200L.
    /// </summary>
    public IILValue<long> ConvertToLong(IILValue<byte> value)
    {
        return new ILValue<long>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_I8);
        }, $"(long){value}");
    }
    /// <summary>
    /// conv.u8 keeps the 64-bit pattern: -1 becomes 18446744073709551615.
    /// </summary>
    public IILValue<ulong> ConvertToUnsignedLong(IILValue<long> value)
    {
        return new ILValue<ulong>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_U8);
        }, $"(ulong){value}");
    }
    /// <summary>
    /// Keeps the low 32 bits without an overflow check: 4294967301 (0x100000005) becomes 5.
    /// </summary>
    public IILValue<int> ConvertToInt(IILValue<long> value)
    {
        return new ILValue<int>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_I4);
        }, $"(int){value}");
    }
    /// <summary>
    /// Keeps the low 8 bits: 300 becomes 44.
    /// </summary>
    public IILValue<byte> ConvertToByte(IILValue<long> value)
    {
        return new ILValue<byte>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_U1);
        }, $"(byte){value}");
    }
    /// <summary>
    /// Rounds the double to the nearest float.
    /// </summary>
    public IILValue<float> ConvertToFloat(IILValue<double> value)
    {
        return new ILValue<float>(_il, m =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Conv_R4);
        }, $"(float){value}");
    }
    /// <summary>
    /// ceq on whatever both sides push; for reference types this compares identity, not Equals.
    /// </summary>
    public IILValue<bool> Equal<T>(IILValue<T> left, IILValue<T> right)
    {
        return new ILValue<bool>(_il, getValueMode =>
        {
            left.Action(ILGetValueMode.ByValue);
            right.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Ceq);
        }, $"{left} == {right}");
    }
    /// <summary>
    /// Builds a fresh null constant of type T and compares against it with Equal.
    /// </summary>
    public IILValue<bool> IsNull<T>(IILValue<T> value)
        where T : class
    {
        _il.VerifyOwner(value);
        return Equal(value, PrimitiveNull<T>());
    }
    /// <summary>
    /// cgt.un against null pushes 1 for any non-null reference and 0 for null, without needing a
    /// ceq and a negation.
    /// </summary>
    public IILValue<bool> IsNotNull(IILValue<object> value)
    {
        _il.VerifyOwner(value);
        return new ILValue<bool>(_il, getValueMode =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Ldnull);
            _il.Emit(OpCodes.Cgt_Un);
        }, $"{value} != null");
    }
    /// <summary>
    /// castclass throws InvalidCastException at run time when the object is not a T; null passes
    /// through unchanged.
    /// </summary>
    public IILValue<T> Cast<T>(IILValue<object> value)
        where T : class
    {
        _il.VerifyOwner(value);
        return new ILValue<T>(_il, getValueMode =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Castclass, typeof(T));
        }, $"(({typeof(T).GetNameWithGenerics()}){value})");
    }
    public IILValue<object> Box<TStruct>(IILValue<TStruct> value) => Box<TStruct, object>(value);
    /// <summary>
    /// Boxes using TStruct, while the result is typed as TClass, for example an interface the
    /// struct implements.
    /// </summary>
    public IILValue<TClass> Box<TStruct, TClass>(IILValue<TStruct> value)
    {
        _il.VerifyOwner(value);
        return new ILValue<TClass>(_il, getValueMode =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Box, typeof(TStruct));
        }, $"Box({value})");
    }
    /// <summary>
    /// In ByRef mode, unbox pushes a pointer into the boxed object, so writes through it change the
    /// box. In any other mode, unbox.any copies the value out.
    /// </summary>
    public IILValue<TStruct> Unbox<TStruct>(IILValue<object> value)
        where TStruct : struct
    {
        return new ILValue<TStruct>(_il, getValueMode =>
        {
            value.Action(ILGetValueMode.ByValue);
            if (getValueMode == ILGetValueMode.ByRef && typeof(TStruct).IsValueType)
            {
                _il.Emit(OpCodes.Unbox, typeof(TStruct));
            }
            else
            {
                _il.Emit(OpCodes.Unbox_Any, typeof(TStruct));
            }
        }, $"Unbox({value}, {typeof(TStruct).GetNameWithGenerics()})");
    }
    /// <summary>
    /// isinst leaves either the object or null, and cgt.un against null turns that into 1 or 0.
    /// </summary>
    public IILValue<bool> Is<T>(IILValue<object> value)
    {
        return new ILValue<bool>(_il, getValueMode =>
        {
            value.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Isinst, typeof(T));
            _il.Emit(OpCodes.Ldnull);
            _il.Emit(OpCodes.Cgt_Un);
        }, $"{value} is {typeof(T).Name}");
    }
    /// <summary>
    /// Emits the value at once and pops it. Side effects such as a call are kept, and the stack
    /// stays balanced.
    /// </summary>
    public void Discard(IILValue<bool> value)
    {
        value.Action(ILGetValueMode.ByValue);
        _il.Emit(OpCodes.Pop);
    }
    /// <summary>
    /// Only dynamic methods can become delegates. Finish runs first; on later calls it adds
    /// nothing, because the shared return label was cleared, and the cached delegate for that type
    /// is returned.
    /// </summary>
    public T CreateDelegate<T>() where T : Delegate
    {
        if (_dynamicMethod == null)
        {
            throw new Exception("Cannot create delegate for member methods, only for dynamic methods");
        }
        else
        {
            Finish();
            return (T)_delegates.GetByKeyOrAdd(typeof(T), () => _dynamicMethod.CreateDelegate(typeof(T)));
        }
    }
    /// <summary>
    /// Both branches are emitted with the caller's mode and meet at afterLabel with one value on
    /// the stack. Long branch forms are used because each branch body can be any size.
    /// </summary>
    public IILValue<T> Ternary<T>(IILValue<bool> condition, IILValue<T> thenValue, IILValue<T> elseValue)
    {
        return new ILValue<T>(_il, getValueMode =>
        {
            Label elseLabel = _il.DefineLabel();
            Label afterLabel = _il.DefineLabel();
            condition.Action(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Brfalse, elseLabel);
            thenValue.Action(getValueMode);
            _il.Emit(OpCodes.Br, afterLabel);
            _il.MarkLabel(elseLabel);
            elseValue.Action(getValueMode);
            _il.MarkLabel(afterLabel);
        }, $"{condition} ? {thenValue} : {elseValue}");
    }
    /// <summary>
    /// The message text is fixed at emit time; the generated code calls Debugger.Log with level 0.
    /// </summary>
    public void Log(string message)
    {
        this.CallStaticVoid(Debugger.Log, this.PrimitiveInt(0), this.PrimitiveString(""), this.PrimitiveString(message));
    }
    /// <summary>
    /// Shared shape for opcodes that pop two values and push one. Ownership is checked when the
    /// value is built, and left is pushed before right.
    /// </summary>
    private IILValue<TResult> BinaryOperator<TLeft, TRight, TResult>(
        IILValue<TLeft> left, IILValue<TRight> right, OpCode opCode, string operandText)
    {
        _il.VerifyOwner(left);
        _il.VerifyOwner(right);
        return new ILValue<TResult>(_il, getValueMode =>
        {
            left.Action(ILGetValueMode.ByValue);
            right.Action(ILGetValueMode.ByValue);
            _il.Emit(opCode);
        }, $"{left} {operandText} {right}");
    }
    /// <summary>
    /// Called when a try/catch begins. The first call defines the return label and, for non-void
    /// methods, the local; later calls reuse them, so nested blocks share one exit.
    /// </summary>
    protected internal void CreateTryCatchReturn()
    {
        if (!_returnLabel.HasValue)
        {
            _returnLabel = _il.DefineLabel();
            if (ReturnType != null)
            {
                _returnValueLocal = _il.DeclareLocal(ReturnType);
            }
        }
        _tryCatchCounter++;
    }
    /// <summary>
    /// Only the depth drops; the label and local remain, so returns written after the block still
    /// leave to the shared label.
    /// </summary>
    protected internal void EndTryCatch()
    {
        _tryCatchCounter--;
    }
    /// <summary>
    /// Reports the shared slot only while inside at least one try/catch. Otherwise both outputs are
    /// null and the result is false.
    /// </summary>
    protected internal override bool GetTryCatchLocalAndLabel(out LocalBuilder? returnValueLocal, [NotNullWhen(true)] out Label? returnLabel)
    {
        if (_returnLabel != null && _tryCatchCounter > 0)
        {
            returnValueLocal = _returnValueLocal;
            returnLabel = _returnLabel;
            return true;
        }
        else
        {
            returnValueLocal = null;
            returnLabel = null;
            return false;
        }
    }
    /// <summary>
    /// Throws unless some return was emitted. If any try/catch asked for a shared exit, it then
    /// marks that label, reloads the stored value and emits the single ret. Clearing the label and
    /// local makes a second call emit nothing.
    /// </summary>
    protected internal override void Finish()
    {
        if (!Returned)
        {
            throw new Exception("No returns emitted.");
        }
        if (_returnLabel.HasValue)
        {
            IL.MarkLabel(_returnLabel.Value);
            if (_returnValueLocal != null)
            {
                IL.WriteGetLocal(_returnValueLocal);
            }
            IL.Emit(OpCodes.Ret);
        }
        _returnLabel = null;
        _returnValueLocal = null;
    }
    /// <summary>
    /// Returns the value already on the stack. With a shared exit, the value is stored and leave is
    /// used, since ret is not allowed inside a protected block; without one, a plain ret is enough.
    /// </summary>
    protected internal override void CheckTryCatchReturn()
    {
        if (_returnLabel != null)
        {
            if (_returnValueLocal != null)
            {
                _il.WriteSetLocal(_returnValueLocal);
            }
            _il.Emit(OpCodes.Leave, _returnLabel.Value);
        }
        else
        {
            _il.Emit(OpCodes.Ret);
        }
        Returned = true;
    }
    /// <summary>
    /// Checks ownership, pushes the value, then hands off to CheckTryCatchReturn.
    /// </summary>
    protected void ReturnCommon<TReturn>(IILValue<TReturn> value)
    {
        _il.VerifyOwner(value);
        value.Action(ILGetValueMode.ByValue);
        CheckTryCatchReturn();
    }
}
