/*
 * Extension methods on ILGenerator that wrap IL emission in value objects and then consume them.
 * Builders (arguments, locals, fields, properties, constants) return an ILValue that holds a
 * lambda to emit its load and a display text. Sinks (Return, SetField, SetLocal, SetProperty) and
 * nested builders invoke those lambdas as Action, in the order the evaluation stack needs, and
 * then emit the consuming opcode. The mode passed to Action decides whether a value type is pushed
 * by value or by address. Values are checked to belong to the same generator, and most non-generic
 * overloads also check types against the reflected member.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

using MisaZo.Helpers;

namespace MisaZo
{
    /// <exclude />
    public static class _ILGenerator_Extensions
    {
        /// <exclude />
        public static void EnsureValueTypeByRef(this ILGenerator This, Enums.ILGetValueMode getValueMode, Type type)
        {
            // Only requests other than ByValue for value types are handled; reference types are
            // already a reference that field loads and calls accept. The struct on the stack is
            // popped into a new local and its address is pushed, so a struct returned by a call
            // can become the target of ldflda or an instance call. Each invocation declares a
            // fresh local and none is reused.
            if ((getValueMode != Enums.ILGetValueMode.ByValue) && type.IsValueType)
            {
                var local = This.DeclareLocal(type);
                This.WriteSetLocal(local);
                This.WriteGetLocalAddress(local);
            }
        }

        /// <exclude />
        public static IILValue<T> GetArgument<T>(this ILGenerator This, int index)
        {
            // The lambda becomes the value's Action and writes the load only when a consumer runs
            // it, so the IL lands wherever that consumer is in the stream. In an instance method
            // index 0 is the this reference. The display text is "arg" plus the index, for example
            // "arg2".
            return new ILValue<T>(This, (getValueMode) =>
            {
                if ((getValueMode != Enums.ILGetValueMode.ByValue) && typeof(T).IsValueType)
                {
                    // A value-type argument requested by reference pushes its address (ldarga), so
                    // a field or method can be reached without copying the struct.
                    This.WriteGetArgumentAddress(index);
                }
                else
                {
                    This.WriteGetArgument(index);
                }
            }, "arg" + index);
        }

        /// <exclude />
        public static void WriteGetArgument(this ILGenerator This, int index)
        {
            // Indexes 0 to 3 have one-byte opcodes with no operand. Above that, the byte-operand
            // form covers indexes up to 255 and the 16-bit form covers the rest. Example: index 7
            // emits Ldarg_S 7 and index 300 emits Ldarg 300.
            switch (index)
            {
                case 0:
                    This.Emit(OpCodes.Ldarg_0); break;
                case 1:
                    This.Emit(OpCodes.Ldarg_1); break;
                case 2:
                    This.Emit(OpCodes.Ldarg_2); break;
                case 3:
                    This.Emit(OpCodes.Ldarg_3); break;
                default:
                    if (index <= 255)
                    {
                        This.Emit(OpCodes.Ldarg_S, (byte)index);
                    }
                    else
                    {
                        This.Emit(OpCodes.Ldarg, (short)index);
                    }

                    break;
            }
        }

        /// <exclude />
        public static void WriteGetArgumentAddress(this ILGenerator This, int index)
        {
            // Argument addresses have no index-specific opcodes, so the only choice is between the
            // byte operand (up to 255) and the 16-bit operand.
            if (index <= 255)
            {
                This.Emit(OpCodes.Ldarga_S, (byte)index);
            }
            else
            {
                This.Emit(OpCodes.Ldarga, (short)index);
            }
        }

        /// <exclude />
        public static IILValue<TReturn> GetField<TObject, TReturn>(this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TReturn>> field)
        {
            // The object must come from this generator. Otherwise its Action would write into
            // another method body.
            This.VerifyOwner(obj);

            // The lambda must be a plain member access such as o => o.field. Any other shape fails
            // these casts with InvalidCastException, and a property fails the FieldInfo cast.
            var me = (MemberExpression)field.Body;
            var fieldInfo = (FieldInfo)me.Member;

            // Inside the lambda the instance is loaded ByRef. With the loaders in this class, a
            // struct instance then yields its address, which ldfld and ldflda accept without a
            // copy, and a class instance yields its reference.
            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                ((ILValue<TObject>)obj).Action(Enums.ILGetValueMode.ByRef);

                // A value-type field requested by reference is loaded with ldflda, so access can
                // continue into a nested struct such as a.B.C. Otherwise ldfld pushes a copy of
                // the value or the reference.
                if (getValueMode != Enums.ILGetValueMode.ByValue && fieldInfo.FieldType.IsValueType)
                {
                    This.Emit(OpCodes.Ldflda, fieldInfo);
                }
                else
                {
                    This.Emit(OpCodes.Ldfld, fieldInfo);
                }
            }, obj?.ToString() + "." + fieldInfo.Name);
        }

        /// <exclude />
        public static IILValue<TReturn> GetField<TReturn>(this ILGenerator This, Expression<Func<TReturn>> field)
        {
            // Static field overload. The expression is parameterless, such as () =>
            // SomeType.Field, and no instance is pushed before ldsfld or ldsflda.
            var me = (MemberExpression)field.Body;
            var fieldInfo = (FieldInfo)me.Member;

            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                if (getValueMode != Enums.ILGetValueMode.ByValue && fieldInfo.FieldType.IsValueType)
                {
                    This.Emit(OpCodes.Ldsflda, fieldInfo);
                }
                else
                {
                    This.Emit(OpCodes.Ldsfld, fieldInfo);
                }
            }, fieldInfo.DeclaringType.GetNameWithGenerics() + "." + fieldInfo.Name);
        }

        /// <exclude />
        public static IILValue GetField(this ILGenerator This, IILValue obj, FieldInfo fieldInfo)
        {
            This.VerifyOwner(obj);

            // The object's type must equal or be assignable to the field's declaring type.
            // VerifyType also rejects a value type where a class is expected.
            This.VerifyType(obj, fieldInfo.DeclaringType, "Invalid object type");

            // Emits the same IL as the generic instance overload, but the result type comes from
            // FieldInfo.FieldType instead of a type argument.
            return new ILValue(This, fieldInfo.FieldType, (getValueMode) =>
            {
                ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);

                if (getValueMode != Enums.ILGetValueMode.ByValue && fieldInfo.FieldType.IsValueType)
                {
                    This.Emit(OpCodes.Ldflda, fieldInfo);
                }
                else
                {
                    This.Emit(OpCodes.Ldfld, fieldInfo);
                }
            }, obj?.ToString() + "." + fieldInfo.Name);
        }

        /// <exclude />
        public static IILValue GetField(this ILGenerator This, FieldInfo fieldInfo)
        {
            // Static counterpart of the FieldInfo overload. No instance value is consumed, so
            // there is no ownership or type check.
            return new ILValue(This, fieldInfo.FieldType, (getValueMode) =>
            {
                if (getValueMode != Enums.ILGetValueMode.ByValue && fieldInfo.FieldType.IsValueType)
                {
                    This.Emit(OpCodes.Ldsflda, fieldInfo);
                }
                else
                {
                    This.Emit(OpCodes.Ldsfld, fieldInfo);
                }
            }, fieldInfo.DeclaringType.GetNameWithGenerics() + "." + fieldInfo.Name);
        }

        /// <exclude />
        public static IILValue<T> GetLocal<T>(this ILGenerator This, LocalBuilder local)
        {
            // Locals follow the same mode rule as arguments: value types give an address unless
            // ByValue is requested. The display text shows the local's type and its LocalIndex.
            return new ILValue<T>(This, (getValueMode) =>
            {
                if ((getValueMode != Enums.ILGetValueMode.ByValue) && local.LocalType.IsValueType)
                {
                    This.WriteGetLocalAddress(local);
                }
                else
                {
                    This.WriteGetLocal(local);
                }
            }, "(" + local.LocalType.GetNameWithGenerics() + " local_" + local.LocalIndex + ")");
        }

        /// <exclude />
        public static IILValue GetLocal(this ILGenerator This, LocalBuilder local)
        {
            // Non-generic twin of GetLocal<T>. The value's Type is the LocalBuilder's declared
            // type.
            return new ILValue(This, local.LocalType, (getValueMode) =>
            {
                if ((getValueMode != Enums.ILGetValueMode.ByValue) && local.LocalType.IsValueType)
                {
                    This.WriteGetLocalAddress(local);
                }
                else
                {
                    This.WriteGetLocal(local);
                }
            }, "(" + local.LocalType.GetNameWithGenerics() + " local_" + local.LocalIndex + ")");
        }

        /// <exclude />
        public static void WriteGetLocal(this ILGenerator This, LocalBuilder local)
        {
            // Chooses the shortest ldloc encoding from LocalIndex: dedicated opcodes for 0 to 3,
            // Ldloc_S up to 255, and Ldloc beyond. Example: index 2 emits Ldloc_2 and index 40
            // emits Ldloc_S.
            switch (local.LocalIndex)
            {
                case 0:
                    This.Emit(OpCodes.Ldloc_0); break;
                case 1:
                    This.Emit(OpCodes.Ldloc_1); break;
                case 2:
                    This.Emit(OpCodes.Ldloc_2); break;
                case 3:
                    This.Emit(OpCodes.Ldloc_3); break;
                default:
                    if (local.LocalIndex <= 255)
                    {
                        This.Emit(OpCodes.Ldloc_S, local);
                    }
                    else
                    {
                        This.Emit(OpCodes.Ldloc, local);
                    }

                    break;
            }
        }

        /// <exclude />
        public static void WriteGetLocalAddress(this ILGenerator This, LocalBuilder local)
        {
            // Local address loads have no index-specific opcodes, so only the byte form and the
            // 16-bit form are distinguished.
            if (local.LocalIndex <= 255)
            {
                This.Emit(OpCodes.Ldloca_S, local);
            }
            else
            {
                This.Emit(OpCodes.Ldloca, local);
            }
        }

        /// <exclude />
        public static IILValue<TReturn> GetProperty<TObject, TReturn>(this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TReturn>> property)
        {
            This.VerifyOwner(obj);

            // The body must be a MemberExpression that names a property. Its getter is fetched
            // with nonPublic true, so private getters are accepted too.
            var me = (MemberExpression)property.Body;
            var propertyInfo = (PropertyInfo)me.Member;

            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                // WriteCallInstance loads obj ByRef and calls the getter with Call or Callvirt,
                // chosen by obj.Type. It then spills a struct result to a local when getValueMode
                // asks for an address.
                This.WriteCallInstance(getValueMode, (ILValue)obj, propertyInfo.GetGetMethod(true));
            }, obj?.ToString() + "." + propertyInfo.Name);
        }

        /// <exclude />
        public static IILValue<TReturn> GetProperty<TReturn>(this ILGenerator This, Expression<Func<TReturn>> property)
        {
            // Static property overload. The getter is called with plain Call and no instance, and
            // a struct result becomes an address when one is requested.
            var me = (MemberExpression)property.Body;
            var propertyInfo = (PropertyInfo)me.Member;

            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                This.Emit(OpCodes.Call, propertyInfo.GetGetMethod(true));
                This.EnsureValueTypeByRef(getValueMode, propertyInfo.PropertyType);
            }, propertyInfo.DeclaringType.GetNameWithGenerics() + "." + propertyInfo.Name);
        }

        /// <exclude />
        public static IILValue GetProperty(this ILGenerator This, IILValue obj, PropertyInfo propertyInfo)
        {
            This.VerifyOwner(obj);

            // These checks run when the value is created, before its Action is ever invoked. A
            // mismatch therefore fails before any IL is written.
            This.VerifyType(obj, propertyInfo.DeclaringType, "Invalid object type");

            return new ILValue(This, propertyInfo.PropertyType, (getValueMode) =>
            {
                This.WriteCallInstance(getValueMode, (ILValue)obj, propertyInfo.GetGetMethod(true));
            }, obj?.ToString() + "." + propertyInfo.Name);
        }

        /// <exclude />
        public static IILValue GetProperty(this ILGenerator This, PropertyInfo propertyInfo)
        {
            // Static getter overload taking a PropertyInfo. The call and the spill mirror the
            // expression-based overload.
            return new ILValue(This, propertyInfo.PropertyType, (getValueMode) =>
            {
                This.Emit(OpCodes.Call, propertyInfo.GetGetMethod(true));

                This.EnsureValueTypeByRef(getValueMode, propertyInfo.PropertyType);
            }, propertyInfo.DeclaringType.GetNameWithGenerics() + "." + propertyInfo.Name);
        }

        /// <exclude />
        public static IILValue<TReturn> GetPropertyIndexed<TObject, TIndex, TReturn>(
            this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TReturn>> property, IILValue<TIndex> index)
        {
            This.VerifyOwner(obj);
            // Both the instance and the index must belong to this generator, because both of their
            // Actions run inside the lambda.
            This.VerifyOwner(index);

            // An indexer access such as o => o[0] compiles to a call of the get accessor, so the
            // body is a MethodCallExpression whose Method is the getter itself. The index written
            // in the expression is not used; the index value passed in supplies it. Array indexing
            // produces a different node and fails this cast.
            var me = (MethodCallExpression)property.Body;
            var methodInfo = me.Method;

            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                // The stack is built as obj ByRef, then index ByValue as the single argument, then
                // the getter call. The display text removes "get_" from the method name, for
                // example "arg0.Item[arg1]".
                This.WriteCallInstance(getValueMode, (ILValue)obj, methodInfo, (ILValue)index);
            }, obj?.ToString() + "." + me.Method.Name.Replace("get_", "") + "[" + index?.ToString() + "]");
        }

        /// <exclude />
        public static IILValue GetPropertyIndexed(this ILGenerator This, IILValue obj, PropertyInfo propertyInfo, IILValue index)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(index);
            This.VerifyType(obj, propertyInfo.DeclaringType, "Invalid object type");
            // Only the first index parameter is type-checked, and only one index value is passed
            // to the getter. This overload therefore fits indexers that take a single argument.
            This.VerifyType(index, propertyInfo.GetIndexParameters()[0].ParameterType, "Invalid index type");

            return new ILValue(This, propertyInfo.PropertyType, (getValueMode) =>
            {
                This.WriteCallInstance(getValueMode, (ILValue)obj, propertyInfo.GetGetMethod(true), (ILValue)index);
            }, obj?.ToString() + "." + propertyInfo.Name + "[" + index?.ToString() + "]");
        }

        /// <exclude />
        [Obsolete("Useless")]
        public static IILValue<TReturn> GetPropertyNullPropagating<TObject, TReturn>(
            this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TReturn>> property)
            where TReturn : class
        {
            This.VerifyOwner(obj);
            var me = (MemberExpression)property.Body;
            var propertyInfo = (PropertyInfo)me.Member;
            // The getter call below runs only on the non-null branch that NullPropagating emits.
            // The display text marks the access with "?.".
            return This.NullPropagating<TObject, TReturn>(obj, obj?.ToString() + "?." + propertyInfo.Name, (getValueMode) =>
            {
                // Call is chosen for non-enum value types and Callvirt for everything else.
                // Callvirt on a null reference would throw, which is why this call sits behind the
                // null test.
                This.Emit((typeof(TObject).IsValueType && !typeof(Enum).IsAssignableFrom(typeof(TObject)))
                    ? OpCodes.Call : OpCodes.Callvirt, propertyInfo.GetGetMethod(true));
                This.EnsureValueTypeByRef(getValueMode, propertyInfo.PropertyType);
            });
        }

        /// <exclude />
        [Obsolete("Useless")]
        public static IILValue<TReturn?> GetPropertyNullPropagatingStruct<TObject, TReturn>(
            this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TReturn>> property)
            where TReturn : struct
        {
            This.VerifyOwner(obj);
            var me = (MemberExpression)property.Body;
            var propertyInfo = (PropertyInfo)me.Member;
            // Like the class variant, except the result is TReturn?, so a missing object yields an
            // empty Nullable instead of null.
            return This.NullPropagatingStruct<TObject, TReturn>(obj, obj?.ToString() + "?." + propertyInfo.Name, (getValueMode) =>
            {
                This.Emit((typeof(TObject).IsValueType && !typeof(Enum).IsAssignableFrom(typeof(TObject)))
                    ? OpCodes.Call : OpCodes.Callvirt, propertyInfo.GetGetMethod(true));
                This.EnsureValueTypeByRef(getValueMode, propertyInfo.PropertyType);
            });
        }

        /// <exclude />
        public static IILValue GetPropertyNullPropagating(this ILGenerator This, IILValue obj, PropertyInfo propertyInfo)
        {
            This.VerifyOwner(obj);

            // A Nullable<T> object is matched against its underlying type, because the getter
            // belongs to T, not to Nullable<T>. For example, a DateTime? object with DateTime.Year
            // passes.
            if (obj.Type.IsNullable())
            {
                if (!Equals(propertyInfo.DeclaringType, obj.Type.GetTypeOrNullableType()))
                {
                    throw new ArgumentException("Invalid object type");
                }
            }
            else
            {
                This.VerifyType(obj, propertyInfo.DeclaringType, "Invalid object type");
            }

            // NullPropagating emits the null test and the branches. This lambda emits only the
            // getter call, made on the object or, for a Nullable, on the address of its inner
            // value.
            return This.NullPropagating(obj, propertyInfo.PropertyType, obj?.ToString() + "?." + propertyInfo.Name, (getValueMode) =>
            {
                // For a Nullable<T> object, obj.Type is a value type, so Call is used on the inner
                // value's address. Enums and reference types use Callvirt.
                This.Emit((obj.Type.IsValueType && !typeof(Enum).IsAssignableFrom(obj.Type)) 
                    ? OpCodes.Call : OpCodes.Callvirt, propertyInfo.GetGetMethod(true));
            });
        }

        internal static IILValue<TReturn> NullPropagating<TObject, TReturn>(
            this ILGenerator This, IILValue<TObject> obj, string str, Action<Enums.ILGetValueMode> action)
        {
            This.VerifyOwner(obj);

            // The null test runs brtrue on the object itself, which needs a reference, so
            // value-type objects are refused when the value is created.
            if (typeof(TObject).IsValueType) throw new ArgumentException("Object cannot be a value type for null propagating property getter");

            return new ILValue<TReturn>(This, (getValueMode) =>
            {
                // New labels are defined on every invocation, so running the Action again never
                // marks an already-marked label.
                var tmp1 = This.DefineLabel();
                var tmp2 = This.DefineLabel();

                ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);
                // Stack trace: [obj], then dup gives [obj, obj], then brtrue consumes one copy. If
                // non-null it jumps to tmp1 with [obj] left for the getter. If null, pop empties
                // the stack and ldnull pushes the result. Both paths reach tmp2 holding one item.
                This.Emit(OpCodes.Dup);
                This.Emit(OpCodes.Brtrue_S, tmp1);
                This.Emit(OpCodes.Pop);
                This.Emit(OpCodes.Ldnull);
                This.Emit(OpCodes.Br_S, tmp2);

                This.MarkLabel(tmp1);
                // action receives the caller's mode, so it decides whether a struct result is
                // spilled into an address.
                action(getValueMode);
                This.MarkLabel(tmp2);
            }, str);
        }

        internal static IILValue<TReturn?> NullPropagatingStruct<TObject, TReturn>(
            this ILGenerator This, IILValue<TObject> obj, string str, Action<Enums.ILGetValueMode> action)
            where TReturn : struct
        {
            This.VerifyOwner(obj);

            if (typeof(TObject).IsValueType) throw new ArgumentException("Object cannot be a value type for null propagating property getter");

            return new ILValue<TReturn?>(This, (getValueMode) =>
            {
                var tmp1 = This.DefineLabel();
                var tmp2 = This.DefineLabel();

                ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);
                This.Emit(OpCodes.Dup);
                This.Emit(OpCodes.Brtrue_S, tmp1);
                This.Emit(OpCodes.Pop);
                // The null path builds a default TReturn? (HasValue false) in a new local with
                // initobj and then loads it, because IL has no constant for an empty Nullable.
                var loc = This.DeclareLocal(typeof(TReturn?));
                This.Emit(OpCodes.Ldloca, loc);
                This.Emit(OpCodes.Initobj, typeof(TReturn?));
                This.Emit(OpCodes.Ldloc, loc);
                This.Emit(OpCodes.Br_S, tmp2);

                This.MarkLabel(tmp1);
                action(getValueMode);
                // On the non-null path the getter leaves a TReturn. Nullable<T> declares a single
                // constructor that takes the value, so newobj wraps it and both branches end with
                // a TReturn? on the stack.
                This.Emit(OpCodes.Newobj, typeof(TReturn?).GetConstructorsCached()[0]);
                This.MarkLabel(tmp2);
            }, str);
        }

        internal static IILValue NullPropagating(this ILGenerator This, IILValue obj, Type type, string str, Action<Enums.ILGetValueMode> action)
        {
            This.VerifyOwner(obj);
            // Value-type results are lifted to Nullable so the null branch has a value to return.
            // For example, int becomes int?, while int? and reference types such as string stay
            // unchanged.
            var resultingType = (type.IsValueType && !typeof(Nullable<>).IsGenericDefinitionOf(type)) 
                ? typeof(Nullable<>).MakeGenericType(type) : type;
            return new ILValue(This, resultingType, (getValueMode) =>
            {
                var tmp1 = This.DefineLabel();
                var tmp2 = This.DefineLabel();

                ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);
                This.Emit(OpCodes.Dup);
                // For a Nullable object the duplicate is the struct's address, so HasValue is
                // called on it and brtrue tests the resulting bool. For a reference, brtrue tests
                // the reference directly.
                if (obj.Type.IsNullable())
                {
                    This.Emit(OpCodes.Call, obj.Type.GetPropertiesCached().First((p) => p.Name == "HasValue").GetGetMethod());
                }
                This.Emit(OpCodes.Brtrue_S, tmp1);
                // The leftover copy is dropped before the default result is pushed, which keeps
                // the stack height equal on both branches.
                This.Emit(OpCodes.Pop);
                // Value-type results get a zeroed local of resultingType, which is an empty
                // Nullable. Reference types get null.
                if (type.IsValueType)
                {
                    var loc = This.DeclareLocal(resultingType);
                    This.Emit(OpCodes.Ldloca, loc);
                    This.Emit(OpCodes.Initobj, resultingType);
                    This.Emit(OpCodes.Ldloc, loc);
                }
                else
                {
                    This.Emit(OpCodes.Ldnull);
                }
                This.Emit(OpCodes.Br_S, tmp2);

                This.MarkLabel(tmp1);
                if (obj.Type.IsNullable())
                {
                    // The getter belongs to T, so the address of Nullable<T>'s non-public instance
                    // field named "value" replaces the Nullable address. HasValue has already been
                    // confirmed true on this path.
                    var valueField = obj.Type.GetFieldsCached(BindingFlags.Instance | BindingFlags.NonPublic).First((p) => p.Name == "value");
                    This.Emit(OpCodes.Ldflda, valueField);
                }
                action(getValueMode);
                // Only results that were lifted are wrapped with the Nullable constructor. A
                // property that already returns a Nullable is left as it is.
                if (type.IsValueType && !typeof(Nullable<>).IsGenericDefinitionOf(type))
                {
                    This.Emit(OpCodes.Newobj, resultingType.GetConstructorsCached()[0]);
                }
                This.MarkLabel(tmp2);
                // This runs after the branches merge, so when an address is requested the result
                // of either branch goes through the same spill.
                This.EnsureValueTypeByRef(getValueMode, resultingType);
            }, str);
        }

        /// <exclude />
        public static IILValue<bool> PrimitiveBool(this ILGenerator This, bool value)
        {
            // In IL, booleans are the int constants 1 and 0. The display text is lower-case "true"
            // or "false".
            return new ILValue<bool>(This, (getValueMode) =>
            {
                if (value)
                {
                    This.Emit(OpCodes.Ldc_I4_1);
                }
                else
                {
                    This.Emit(OpCodes.Ldc_I4_0);
                }
            }, value.ToString().ToLower());
        }

        /// <exclude />
        public static IILValue<char> PrimitiveChar(this ILGenerator This, char value)
        {
            return new ILValue<char>(This, (getValueMode) =>
            {
                // char has no Emit overload of its own and widens to the int overload, so Ldc_I4
                // gets a 4-byte operand. For example, 'A' loads the same number as (int)'A'.
                This.Emit(OpCodes.Ldc_I4, value);
            }, "'" + value.ToString() + "'");
        }

        /// <exclude />
        public static IILValue<T> PrimitiveEnum<T>(this ILGenerator This, T value)
            where T : Enum
        {
            // An enum constant is emitted as its int value, converted with ToValue<int>, by
            // reusing PrimitiveInt's Action. Only the static type and the display text (the enum's
            // type name, a dot and the member name) differ.
            return new ILValue<T>(This, ((ILValue<int>)This.PrimitiveInt(value.ToValue<int>())).Action,
                typeof(T).GetNameWithGenerics(null) + "." + value.ToString());
        }

        /// <exclude />
        public static IILValue PrimitiveEnum(this ILGenerator This, Enum value)
        {
            // Non-generic form: the runtime type of value becomes the IL value's Type.
            return new ILValue(This, value.GetType(), ((ILValue<int>)This.PrimitiveInt(value.ToValue<int>())).Action,
                value.GetType().GetNameWithGenerics(null) + "." + value.ToString());
        }

        /// <exclude />
        public static IILValue<int> PrimitiveInt(this ILGenerator This, int value)
        {
            return new ILValue<int>(This, (getValueMode) =>
            {
                // Picks the shortest encoding. Values from -1 to 8 have single-byte opcodes, -128
                // to 127 fit the signed-byte operand of Ldc_I4_S, and anything else needs Ldc_I4.
                // Example: 5 gives Ldc_I4_5, 100 gives Ldc_I4_S 100, and 1000 gives Ldc_I4 1000.
                switch (value)
                {
                    case -1:
                        This.Emit(OpCodes.Ldc_I4_M1);
                        break;
                    case 0:
                        This.Emit(OpCodes.Ldc_I4_0);
                        break;
                    case 1:
                        This.Emit(OpCodes.Ldc_I4_1);
                        break;
                    case 2:
                        This.Emit(OpCodes.Ldc_I4_2);
                        break;
                    case 3:
                        This.Emit(OpCodes.Ldc_I4_3);
                        break;
                    case 4:
                        This.Emit(OpCodes.Ldc_I4_4);
                        break;
                    case 5:
                        This.Emit(OpCodes.Ldc_I4_5);
                        break;
                    case 6:
                        This.Emit(OpCodes.Ldc_I4_6);
                        break;
                    case 7:
                        This.Emit(OpCodes.Ldc_I4_7);
                        break;
                    case 8:
                        This.Emit(OpCodes.Ldc_I4_8);
                        break;
                    default:
                        if ((value >= -128) && (value <= 127))
                        {
                            This.Emit(OpCodes.Ldc_I4_S, (sbyte)value);
                        }
                        else
                        {
                            This.Emit(OpCodes.Ldc_I4, value);
                        }

                        break;
                }
            }, value.ToString());
        }

        /// <exclude />
        public static IILValue<string> PrimitiveString(this ILGenerator This, string value)
        {
            // The display text wraps the string in double quotes and escapes any inner quotes, so
            // a"b shows as "a\"b".
            return new ILValue<string>(This, (getValueMode) =>
            {
                This.Emit(OpCodes.Ldstr, value);
            }, "\"" + value.Replace("\"", "\\\"") + "\"");
        }

        /// <exclude />
        public static void Return<T>(this ILGenerator This, IILValue<T> value)
        {
            // The value is loaded ByValue so a struct is returned itself rather than its address.
            // ret requires the stack to hold only that value, so nothing else may be left on it
            // before Return.
            This.VerifyOwner(value);

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            This.Emit(OpCodes.Ret);
        }

        /// <exclude />
        public static void SetField<TObject, TField>(this ILGenerator This, IILValue<TObject> obj, Expression<Func<TObject, TField>> field, IILValue<TField> value)
        {
            This.VerifyOwner(obj);

            This.VerifyOwner(value);

            // The field is resolved through Info.Of<TObject>().Field instead of by casting the
            // expression body.
            var fieldInfo = Info.Of<TObject>().Field(field);

            ((ILValue<TObject>)obj).Action(Enums.ILGetValueMode.ByRef);

            ((ILValue<TField>)value).Action(Enums.ILGetValueMode.ByValue);

            // stfld expects the instance (or a struct's address) below the new value. That is why
            // obj is loaded ByRef before value is loaded ByValue.
            This.Emit(OpCodes.Stfld, fieldInfo);
        }

        /// <exclude />
        public static void SetField<TField>(this ILGenerator This, Expression<Func<TField>> field, IILValue<TField> value)
        {
            This.VerifyOwner(value);

            var me = (MemberExpression)field.Body;
            var fieldInfo = (FieldInfo)me.Member;

            ((ILValue<TField>)value).Action(Enums.ILGetValueMode.ByValue);

            // Static store: only the value is pushed before stsfld.
            This.Emit(OpCodes.Stsfld, fieldInfo);
        }

        /// <exclude />
        public static void SetField(this ILGenerator This, IILValue obj, FieldInfo fieldInfo, IILValue value)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(value);

            This.VerifyType(obj, fieldInfo.DeclaringType, "Invalid object type");
            // The value must be assignable to the field type. A value type given for an
            // object-typed field is rejected, because no box is emitted here.
            This.VerifyType(value, fieldInfo.FieldType, "Invalid value type");

            ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);
            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            This.Emit(OpCodes.Stfld, fieldInfo);
        }

        /// <exclude />
        public static void SetField(this ILGenerator This, FieldInfo fieldInfo, IILValue value)
        {
            This.VerifyOwner(value);

            This.VerifyType(value, fieldInfo.FieldType, "Invalid value type");

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            This.Emit(OpCodes.Stsfld, fieldInfo);
        }

        /// <exclude />
        public static void SetLocal<T>(this ILGenerator This, LocalBuilder local, IILValue<T> value)
        {
            // The value is loaded ByValue because a local holds the value itself, never an
            // address.
            This.VerifyOwner(value);

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);
            This.WriteSetLocal(local);
        }

        /// <exclude />
        public static void SetLocal(this ILGenerator This, LocalBuilder local, IILValue value)
        {
            This.VerifyOwner(value);
            // Unlike SetLocal<T>, this overload checks the value's Type against the local's
            // declared type.
            This.VerifyType(value, local.LocalType, "Invalid value type");

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);
            This.WriteSetLocal(local);
        }

        /// <exclude />
        public static void WriteSetLocal(this ILGenerator This, LocalBuilder local)
        {
            // Store counterpart of WriteGetLocal: stloc.0 to stloc.3 for the first four slots,
            // Stloc_S up to 255, and Stloc beyond.
            switch (local.LocalIndex)
            {
                case 0:
                    This.Emit(OpCodes.Stloc_0); break;
                case 1:
                    This.Emit(OpCodes.Stloc_1); break;
                case 2:
                    This.Emit(OpCodes.Stloc_2); break;
                case 3:
                    This.Emit(OpCodes.Stloc_3); break;
                default:
                    {
                        if (local.LocalIndex <= 255)
                        {
                            This.Emit(OpCodes.Stloc_S, local);
                        }
                        else
                        {
                            This.Emit(OpCodes.Stloc, local);
                        }

                        break;
                    }
            }
        }

        /// <exclude />
        public static void SetProperty<TObject, TProperty>(this ILGenerator This,
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property, IILValue<TProperty> value)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(value);

            var me = (MemberExpression)property.Body;
            var propertyInfo = (PropertyInfo)me.Member;

            ((ILValue<TObject>)obj).Action(Enums.ILGetValueMode.ByRef);

            ((ILValue<TProperty>)value).Action(Enums.ILGetValueMode.ByValue);

            // After obj (ByRef) and value are pushed, the setter is called. Structs use Call, with
            // the address as the instance, and classes use Callvirt, which also null-checks the
            // instance.
            This.Emit(propertyInfo.DeclaringType.IsValueType ? OpCodes.Call : OpCodes.Callvirt, propertyInfo.GetSetMethod(true));
        }

        /// <exclude />
        public static void SetProperty(this ILGenerator This, PropertyInfo propertyInfo, IILValue value)
        {
            This.VerifyOwner(value);

            This.VerifyType(value, propertyInfo.PropertyType, "Invalid value type");

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);
            // Static setter: no instance is pushed and Call is used.
            This.Emit(OpCodes.Call, propertyInfo.GetSetMethod(true));
        }

        /// <exclude />
        public static void SetProperty(this ILGenerator This,
            IILValue obj, PropertyInfo propertyInfo, IILValue value)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(value);

            This.VerifyType(obj, propertyInfo.DeclaringType, "Invalid object type");
            This.VerifyType(value, propertyInfo.PropertyType, "Invalid value type");

            ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            This.Emit(propertyInfo.DeclaringType.IsValueType ? OpCodes.Call : OpCodes.Callvirt, propertyInfo.GetSetMethod(true));
        }

        /// <exclude />
        [Obsolete("Useless")]
        public static void SetPropertyIndexed<TObject, TIndex, TProperty>(this ILGenerator This,
            IILValue<TObject> obj, Expression<Func<TObject, TProperty>> property, 
            IILValue<TIndex> index, IILValue<TProperty> value)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(index);
            This.VerifyOwner(value);

            var methodCallLE = (MethodCallExpression)property.Body;
            // The indexer expression names the getter, so the property is found by comparing each
            // property's getter with that method, and its setter is then used. First throws if no
            // property matches.
            var propertyInfo = methodCallLE.Method.DeclaringType.GetPropertiesCached().First((p) => p.GetGetMethod(true) == methodCallLE.Method);

            ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);

            ((ILValue)index).Action(Enums.ILGetValueMode.ByValue);

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            // The stack order obj, index, value matches the setter's (index, value) signature on
            // the instance. Callvirt is emitted whether or not the declaring type is a struct.
            This.Emit(OpCodes.Callvirt, propertyInfo.GetSetMethod(true));
        }

        /// <exclude />
        [Obsolete("Useless")]
        public static void SetPropertyIndexed(this ILGenerator This,
            IILValue obj, PropertyInfo propertyInfo, IILValue index, IILValue value)
        {
            This.VerifyOwner(obj);
            This.VerifyOwner(index);
            This.VerifyOwner(value);

            This.VerifyType(obj, propertyInfo.DeclaringType, "Invalid object type");
            // Only the first index parameter is type-checked.
            This.VerifyType(index, propertyInfo.GetIndexParameters()[0].ParameterType, "Invalid index type");
            This.VerifyType(value, propertyInfo.PropertyType, "Invalid value type");

            ((ILValue)obj).Action(Enums.ILGetValueMode.ByRef);

            ((ILValue)index).Action(Enums.ILGetValueMode.ByValue);

            ((ILValue)value).Action(Enums.ILGetValueMode.ByValue);

            This.Emit(OpCodes.Callvirt, propertyInfo.GetSetMethod(true));
        }

        /// <exclude />
        public static void VerifyOwner(this ILGenerator This, IILValue ilValue)
        {
            // Values are compared by generator reference. A value built on another ILGenerator
            // would write its IL into that generator's method when its Action runs.
            if (This != ((ILValue)ilValue).Owner)
            {
                throw new Exception("This ILValue belongs to a different ILGenerator.");
            }
        }

        /// <exclude />
        public static void VerifyOwner<T>(this ILGenerator This, IILValue<T> ilValue)
        {
            if (This != ((ILValue)ilValue).Owner)
            {
                throw new Exception("This ILValue belongs to a different ILGenerator.");
            }
        }

        /// <exclude />
        public static void VerifyType(this ILGenerator This, IILValue value, Type type, string message)
        {
            // Types whose runtime class is named TypeBuilderInstantiation (instantiations of
            // generic types still being built) are compared by their generic-expanded names
            // instead of by Equals and IsAssignableFrom.
            if (type.GetType().Name == "TypeBuilderInstantiation")
            {
                if (type.GetNameWithGenerics() != value.Type.GetNameWithGenerics())
                {
                    throw new ArgumentException(message);
                }
            }
            else
            {
                // The check tries an exact match first and then assignability, so a derived type
                // passes for its base. For example, a List<int> value passes where
                // IEnumerable<int> is expected.
                if (!Equals(type, value.Type))
                {
                    if (!type.IsAssignableFrom(value.Type))
                    {
                        throw new ArgumentException(message);
                    }
                }
            }

            // Assignability alone would accept an int for an object target, but the stack would
            // then hold an unboxed int. Such pairs are rejected with a hint that boxing is needed.
            if (type.IsClass && value.Type.IsValueType)
            {
                throw new ArgumentException(message + "\r\nLooks like boxing is needed");
            }
        }

        internal static void WriteArgumentsAndCallInstance(this ILGenerator This, Type objType, MethodInfo methodInfo, params IILValue[] arguments)
        {
            // The instance is already on the stack. Arguments follow it from left to right, each
            // loaded ByValue.
            foreach (var a in arguments)
            {
                a.Action(Enums.ILGetValueMode.ByValue);
            }
            // An enum receiver arrives as an address, and the constrained. prefix lets callvirt
            // dispatch on it without an explicit box, for example to reach ToString.
            if (objType.IsEnum) This.Emit(OpCodes.Constrained, objType);

            // Other structs are called directly with Call on their address, and reference types
            // use Callvirt.
            This.Emit((objType.IsValueType && !objType.IsEnum) ? OpCodes.Call : OpCodes.Callvirt, methodInfo);
        }

        internal static void WriteCallInstance(this ILGenerator This, Enums.ILGetValueMode getValueMode, IILValue obj, MethodInfo methodInfo, params IILValue[] arguments)
        {
            // The order is: instance ByRef, then arguments, then the call, then an optional spill
            // of a struct result so that chained member access gets an address.
            obj.Action(Enums.ILGetValueMode.ByRef);
            This.WriteArgumentsAndCallInstance(obj.Type, methodInfo, arguments);
            This.EnsureValueTypeByRef(getValueMode, methodInfo.ReturnType);
        }
    }
}
