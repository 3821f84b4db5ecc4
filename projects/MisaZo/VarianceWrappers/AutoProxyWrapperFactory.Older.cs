/*
 * Builds at run time a class that implements a one-parameter generic interface closed over TBase
 * by forwarding every call to an instance of the same interface closed over TChild. Create runs
 * the build: it collects the interface methods, defines an assembly, module and type, adds the
 * _child and _convert fields and a constructor, emits one forwarding method per interface method,
 * and then adds a static factory. Each argument goes through Create_Implementor_Method_Conversion,
 * which converts TBase values with the stored delegate, wraps generic delegates in generated
 * closure types, copies the fields of other generic objects, and passes everything else through
 * unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

namespace MisaZo.VarianceWrappers
{
    /// <summary>
    /// All build state lives in a Context created for each Create call; the class keeps no static
    /// state of its own.
    /// </summary>
    internal static class AutoProxyWrapperFactory<TBase, TChild>
    {
        /// <summary>
        /// Mutable build state passed through every emitting method; later steps read builders that
        /// earlier steps defined, so the order of calls in Create matters.
        /// </summary>
        private class Context
        {
            public Type BaseGenericInterface;
            public Type ChildGenericInterface;
            public MethodInfo[] BaseMethods;
            public AssemblyBuilder AssBuilder;
            public ModuleBuilder ModBuilder;
            public TypeBuilder ImplementorTypeBuilder;
            public FieldBuilder ChildInterfaceFieldBuilder;
            public FieldBuilder ConvertDelegateFieldBuilder;
            public ConstructorBuilder ImplementorConstructorBuilder;
            /// <summary>
            /// Pre-incremented before use, so the first closure type is named AnonDelegate1, the
            /// second AnonDelegate2, and so on.
            /// </summary>
            public int DelegateAnonTypeCounter = 0;
            /// <summary>
            /// Pairs a Type with the static field that must hold it; the value can only be assigned
            /// after CreateType, and Create does this by reflection.
            /// </summary>
            public List<Tuple<Type, FieldBuilder>> TypeStaticFieldBuilders = new List<Tuple<Type, FieldBuilder>>();
            /// <summary>
            /// Pairs each compiled DynamicMethod delegate with the static field that the generated
            /// IL loads it from; Create stores each delegate once the implementor type exists.
            /// </summary>
            public List<Tuple<Delegate, FieldBuilder>> DynamicMethods = new List<Tuple<Delegate, FieldBuilder>>();
        }

        /// <summary>
        /// Converts a generic delegate by emitting a closure class with a field h for the original
        /// delegate, a field _convert, and a method M shaped like childType's Invoke, which
        /// forwards to h and converts the result. The caller's IL then creates the closure, fills
        /// both fields and leaves a new childType delegate bound to M on the stack.
        /// </summary>
        private static void Create_Implementor_Method_Conversion_Delegate(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
        {
            // baseInvokeMethod is read from childType and childInvokeMethod from baseType, so each
            // name points to the opposite delegate type.
            var baseInvokeMethod = childType.GetMethod("Invoke");
            var childInvokeMethod = baseType.GetMethod("Invoke");

            var typeBuilder = context.ModBuilder.DefineType("AnonDelegate" + ++context.DelegateAnonTypeCounter, TypeAttributes.Public);

            // This constructor only returns; the caller's IL assigns both fields right after
            // creating the instance.
            var constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, new Type[0]);
            constructorBuilder.GetILGenerator().Emit(OpCodes.Ret);

            var closureLambdaFieldBuilder = typeBuilder.DefineField("h", baseType, FieldAttributes.Public);

            var Convert = typeBuilder.DefineField("_convert", typeof(Func<TBase, TChild>), FieldAttributes.Public);

            // M takes the parameter and return types of childType's Invoke, which lets a childType
            // delegate be bound to it.
            var methodBuilder = typeBuilder.DefineMethod("M", MethodAttributes.Public, baseInvokeMethod.ReturnType, baseInvokeMethod.GetParameters().Select(p => p.ParameterType).ToArray());
            ILGenerator il2 = methodBuilder.GetILGenerator();
            // Loads h as the target of the later call to baseType's Invoke.
            il2.Emit(OpCodes.Ldarg_0);
            il2.Emit(OpCodes.Ldfld, closureLambdaFieldBuilder);
            // Inside M, argument 0 is the closure, so TBase conversions must read the closure's
            // own _convert. The implementor's field is swapped out while M's body is emitted and
            // restored afterwards; otherwise the emitted Ldfld would name a field that the closure
            // does not have.
            var oldC = context.ConvertDelegateFieldBuilder;
            context.ConvertDelegateFieldBuilder = Convert;
            // Each parameter of baseType's Invoke is loaded from M's argument at the same position
            // and converted to the type of childType's Invoke parameter at that position.
            Create_Implementor_Method_Parameters(context, childInvokeMethod, baseInvokeMethod, il2);
            il2.Emit(OpCodes.Call, childInvokeMethod);
            // The result of h is kept in a local so the conversion can reload it through its load
            // callback; for a void delegate nothing is left on the stack before Ret.
            if (childInvokeMethod.ReturnType != typeof(void))
            {
                var result = il2.DeclareLocal(childInvokeMethod.ReturnType);
                il2.Emit(OpCodes.Stloc, result);
                Create_Implementor_Method_Conversion(context, il2, () => il2.Emit(OpCodes.Ldloc, result), childInvokeMethod.ReturnType, baseInvokeMethod.ReturnType);
            }
            context.ConvertDelegateFieldBuilder = oldC;
            il2.Emit(OpCodes.Ret);

            typeBuilder.CreateType();

            // The outer IL creates the closure, stores the value being converted into h, and
            // copies the enclosing method's _convert, read through its argument 0, into the
            // closure.
            var outerInstance = il.DeclareLocal(typeBuilder);
            il.Emit(OpCodes.Newobj, constructorBuilder);
            il.Emit(OpCodes.Stloc, outerInstance);

            il.Emit(OpCodes.Ldloc, outerInstance);
            emitLoadBaseInstance();
            il.Emit(OpCodes.Stfld, closureLambdaFieldBuilder);

            il.Emit(OpCodes.Ldloc, outerInstance);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, context.ConvertDelegateFieldBuilder);
            il.Emit(OpCodes.Stfld, Convert);

            // A delegate constructor takes a target object and a function pointer; Ldftn supplies
            // M's pointer, so the new childType delegate is left on the stack as the conversion
            // result.
            var lambdaContructor = childType.GetConstructors()[0];
            il.Emit(OpCodes.Ldloc, outerInstance);
            il.Emit(OpCodes.Ldftn, methodBuilder);
            il.Emit(OpCodes.Newobj, lambdaContructor);
        }

        /// <summary>
        /// Converts a generic non-delegate object by creating a childType instance and copying
        /// every instance field of baseType into the childType field with the same name, converting
        /// each value recursively. Fields are read and written through DynamicMethod delegates kept
        /// in static fields of the implementor, and the finished instance is left on the stack.
        /// </summary>
        private static void Create_Implementor_Method_Conversion_Object(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
        {
            var outerInstance = il.DeclareLocal(childType);
            var constructorInfo = childType.GetConstructor(new Type[0]);
            // When there is a parameterless constructor, the instance is built normally; otherwise
            // FormatterServices.GetUninitializedObject creates it without running a constructor,
            // reading childType from a static field that Create fills in after CreateType.
            if (constructorInfo != null)
            {
                il.Emit(OpCodes.Newobj, constructorInfo);
                il.Emit(OpCodes.Stloc, outerInstance);
            }
            else
            {
                // FamANDAssem (2) combined with Family (4) gives the access value 6, which is
                // Public, so Create finds this field with BindingFlags.Public; the count suffix
                // gives names such as _type0 for the first one.
                var uninitializedTypeFI = context.ImplementorTypeBuilder.DefineField("_type" + context.TypeStaticFieldBuilders.Count, typeof(Type), FieldAttributes.FamANDAssem | FieldAttributes.Family | FieldAttributes.Static);
                context.TypeStaticFieldBuilders.Add(Tuple.Create(childType, uninitializedTypeFI));
                var getUninitializedObjectMethodInfo = typeof(FormatterServices).GetMethod("GetUninitializedObject", BindingFlags.Static | BindingFlags.Public);
                il.Emit(OpCodes.Ldsfld, uninitializedTypeFI);
                il.Emit(OpCodes.Call, getUninitializedObjectMethodInfo);
                il.Emit(OpCodes.Stloc, outerInstance);
            }

            // Both public and non-public instance fields are copied. For each field of baseType,
            // childType must have an instance field with the same name; otherwise childTypeField
            // is null and reading its Name below throws.
            var fieldInfos = baseType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (var fieldIdx = 0; fieldIdx < fieldInfos.Length; fieldIdx++)
            {
                var fieldInfo = fieldInfos[fieldIdx];
                var childTypeField = childType.GetField(fieldInfo.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Getter: takes the baseType instance and returns the value of the field.
                var getFieldDM = new DynamicMethod("GetField" + fieldInfo.Name, fieldInfo.FieldType, new[] {baseType});
                var ilGetG = getFieldDM.GetILGenerator();
                ilGetG.Emit(OpCodes.Ldarg_0);
                ilGetG.Emit(OpCodes.Ldfld, fieldInfo);
                ilGetG.Emit(OpCodes.Ret);
                var getFieldDynamicDelegateType = typeof(Func<,>).MakeGenericType(baseType, fieldInfo.FieldType);
                var getFieldDynamicDelegate = getFieldDM.CreateDelegate(getFieldDynamicDelegateType);
                // Private (1) combined with FamANDAssem (2) gives the access value 3, which is
                // Assembly and therefore non-public, so Create looks these fields up with
                // BindingFlags.NonPublic; the DynamicMethods count suffix keeps names unique when
                // the same field is copied more than once.
                var getFieldDynamicDelegateFieldBuilder = context.ImplementorTypeBuilder.DefineField("_getFieldDM" + baseType.FullName.RemoveNonAlphaNumericSymbols() + fieldInfo.Name.RemoveNonAlphaNumericSymbols() + context.DynamicMethods.Count, getFieldDynamicDelegateType, FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);
                context.DynamicMethods.Add(Tuple.Create(getFieldDynamicDelegate, getFieldDynamicDelegateFieldBuilder));

                // Setter: takes the childType instance and a value and stores the value into the
                // matching field.
                var setFieldDM = new DynamicMethod("SetField" + childTypeField.Name, null, new[] {childType, childTypeField.FieldType});
                var ilSetG = setFieldDM.GetILGenerator();
                ilSetG.Emit(OpCodes.Ldarg_0);
                ilSetG.Emit(OpCodes.Ldarg_1);
                ilSetG.Emit(OpCodes.Stfld, childTypeField);
                ilSetG.Emit(OpCodes.Ret);
                var setFieldDynamicDelegateType = typeof(Action<,>).MakeGenericType(childType, childTypeField.FieldType);
                var setFieldDynamicDelegate = setFieldDM.CreateDelegate(setFieldDynamicDelegateType);
                var setFieldDynamicDelegateFieldBuilder = context.ImplementorTypeBuilder.DefineField("_setFieldDM" + childType.FullName.RemoveNonAlphaNumericSymbols() + childTypeField.Name.RemoveNonAlphaNumericSymbols() + context.DynamicMethods.Count, setFieldDynamicDelegateType, FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);
                context.DynamicMethods.Add(Tuple.Create(setFieldDynamicDelegate, setFieldDynamicDelegateFieldBuilder));

                // Stack order for the setter's Invoke: the setter delegate, the new instance, then
                // the converted field value that the getter call produces inside the callback.
                il.Emit(OpCodes.Ldsfld, setFieldDynamicDelegateFieldBuilder);
                il.Emit(OpCodes.Ldloc, outerInstance);
                Create_Implementor_Method_Conversion(context, il, () =>
                                                                   {
                                                                       il.Emit(OpCodes.Ldsfld, getFieldDynamicDelegateFieldBuilder);
                                                                       emitLoadBaseInstance();
                                                                       il.Emit(OpCodes.Call, getFieldDynamicDelegateType.GetMethod("Invoke"));
                                                                   }, fieldInfo.FieldType, childTypeField.FieldType);
                il.Emit(OpCodes.Call, setFieldDynamicDelegateType.GetMethod("Invoke"));
            }

            // Leaves the filled instance on the stack as the conversion result.
            il.Emit(OpCodes.Ldloc, outerInstance);
        }

        /// <summary>
        /// genericInterfaceDefinition must be an open generic interface with exactly one type
        /// parameter, because MakeGenericType receives one argument. The fields and constructor are
        /// defined before the methods whose IL refers to them, the factory comes after the
        /// constructor, and static field values are set only after CreateType.
        /// </summary>
        internal static Func<object, Func<TBase, TChild>, object> Create(Type genericInterfaceDefinition)
        {
            var context = new Context
            {
                BaseGenericInterface = genericInterfaceDefinition.MakeGenericType(typeof(TBase)),
                ChildGenericInterface = genericInterfaceDefinition.MakeGenericType(typeof(TChild))
            };
            context.BaseMethods = Create_GetMethods(context.BaseGenericInterface);
            context.AssBuilder = Create_AssemblyBuilder(genericInterfaceDefinition);
            context.ModBuilder = Create_ModuleBuilder(context);
            context.ImplementorTypeBuilder = Create_ImplementorTypeBuilder(context);
            Create_Implementor_ChildInterfaceFieldBuilder(context);
            Create_Implementor_ConvertDelegateFieldBuilder(context);
            Create_Implementor_Constructor(context);
            foreach (var methodInfo in context.BaseMethods)
            {
                // The TChild method is found by name and by rewritten parameter types: in each
                // parameter's assembly-qualified name, TBase's name is replaced by TChild's, and
                // the result is resolved with Type.GetType, so a List<TBase> parameter is matched
                // to List<TChild>.
                Create_Implementor_Method(context, methodInfo, context.ChildGenericInterface.GetMethod(methodInfo.Name, methodInfo.GetParameters().Select(p => Type.GetType(p.ParameterType.AssemblyQualifiedName.Replace(typeof(TBase).AssemblyQualifiedName, typeof(TChild).AssemblyQualifiedName))).ToArray()));
            }
            Create_Implementor_FactoryMethod(context);
            var implementorType = context.ImplementorTypeBuilder.CreateType();
            // The static fields exist only on the created type, so their values are assigned here,
            // before the factory delegate is returned.
            foreach (var typeStaticFieldBuilder in context.TypeStaticFieldBuilders)
            {
                var fi = implementorType.GetField(typeStaticFieldBuilder.Item2.Name, BindingFlags.Static | BindingFlags.Public);
                fi.SetValue(null, typeStaticFieldBuilder.Item1);
            }
            foreach (var dynamicMethod in context.DynamicMethods)
            {
                var fi = implementorType.GetField(dynamicMethod.Item2.Name, BindingFlags.Static | BindingFlags.NonPublic);
                fi.SetValue(null, dynamicMethod.Item1);
            }
            // The generated Create is declared to return the interface type; it is bound here to a
            // delegate that returns object.
            var factoryMethod = (Func<object, Func<TBase, TChild>, object>) Delegate.CreateDelegate(typeof(Func<object, Func<TBase, TChild>, object>), implementorType.GetMethod("Create", BindingFlags.Public | BindingFlags.Static));
            return factoryMethod;
        }

        /// <summary>
        /// Collects the methods of genericInterface and of its inherited interfaces, keeping only
        /// the first method found for each name and parameter type sequence; property accessors are
        /// included because GetMethods returns them.
        /// </summary>
        private static MethodInfo[] Create_GetMethods(Type genericInterface)
        {
            List<MethodInfo> res = new List<MethodInfo>();
            Create_GetMethods_Recursive(res, genericInterface);
            return res.ToArray();
        }

        private static void Create_GetMethods_Recursive(List<MethodInfo> res, Type type)
        {
            var allMenthodInfo = type.GetMethods();
            for (int methodIdx = 0; methodIdx < allMenthodInfo.Length; methodIdx++)
            {
                MethodInfo methodInfo = allMenthodInfo[methodIdx];
                if (!res.Any(m => m.Name == methodInfo.Name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(methodInfo.GetParameters().Select(p => p.ParameterType))))
                {
                    res.Add(methodInfo);
                }
            }

            // On an interface, GetInterfaces lists every inherited interface, so the recursion
            // visits some of them more than once; the duplicate check above keeps repeats out of
            // the result.
            var interfaceTypes = type.GetInterfaces();
            for (int interfaceTypeIdx = 0; interfaceTypeIdx < interfaceTypes.Length; interfaceTypeIdx++)
            {
                var interfaceType = interfaceTypes[interfaceTypeIdx];
                Create_GetMethods_Recursive(res, interfaceType);
            }
        }

        /// <summary>
        /// Defines a new dynamic assembly in the current application domain on every call, named
        /// after the interface definition with non-alphanumeric characters removed; RunAndSave
        /// allows it to run and also be saved.
        /// </summary>
        private static AssemblyBuilder Create_AssemblyBuilder(Type type)
        {
            var domain = System.Threading.Thread.GetDomain();
            var assBuilder = domain.DefineDynamicAssembly(new AssemblyName("MisaZo.Wrapper_" + type.GetNameWithGenerics(".", "+").RemoveNonAlphaNumericSymbols()), AssemblyBuilderAccess.RunAndSave);
            return assBuilder;
        }

        private static ModuleBuilder Create_ModuleBuilder(Context context)
        {
            // The module takes the assembly's name, and false turns off symbol information.
            var modBuilder = context.AssBuilder.DefineDynamicModule(context.AssBuilder.GetName().Name, false);
            return modBuilder;
        }

        private static TypeBuilder Create_ImplementorTypeBuilder(Context context)
        {
            // A public class derived from object that declares the TBase-closed interface as
            // implemented; its name ends in Accessor.
            var implementorTypeBuilder = context.ModBuilder.DefineType(context.BaseGenericInterface.GetNameWithGenerics(".", "+").RemoveNonAlphaNumericSymbols() + "Accessor", TypeAttributes.Public, typeof (object));
            implementorTypeBuilder.AddInterfaceImplementation(context.BaseGenericInterface);
            return implementorTypeBuilder;
        }

        private static void Create_Implementor_ChildInterfaceFieldBuilder(Context context)
        {
            context.ChildInterfaceFieldBuilder = context.ImplementorTypeBuilder.DefineField("_child", context.ChildGenericInterface, FieldAttributes.Private);
        }

        private static void Create_Implementor_ConvertDelegateFieldBuilder(Context context)
        {
            context.ConvertDelegateFieldBuilder = context.ImplementorTypeBuilder.DefineField("_convert", typeof (Func<TBase, TChild>), FieldAttributes.Private);
        }

        /// <summary>
        /// The constructor takes the TChild-closed interface instance and the convert delegate and
        /// stores them in _child and _convert; the generated factory passes exactly these two
        /// arguments.
        /// </summary>
        private static void Create_Implementor_Constructor(Context context)
        {
            context.ImplementorConstructorBuilder = context.ImplementorTypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Any, new[] {context.ChildGenericInterface, typeof (Func<TBase, TChild>)});
            var il = context.ImplementorConstructorBuilder.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, context.ChildInterfaceFieldBuilder);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Stfld, context.ConvertDelegateFieldBuilder);
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits a method with the interface method's signature that loads _child, pushes each
        /// converted argument, calls the TChild method and returns its result unchanged;
        /// FamANDAssem|Family again equals Public, and DefineMethodOverride binds the method to the
        /// interface method.
        /// </summary>
        private static void Create_Implementor_Method(Context context, MethodInfo methodInfo, MethodInfo childMethodInfo)
        {
            var mb = context.ImplementorTypeBuilder.DefineMethod(methodInfo.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual, CallingConventions.HasThis, methodInfo.ReturnType, methodInfo.GetParameters().Select(p => p.ParameterType).ToArray());
            var il = mb.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, context.ChildInterfaceFieldBuilder);
            Create_Implementor_Method_Parameters(context, methodInfo, childMethodInfo, il);
            il.Emit(OpCodes.Callvirt, childMethodInfo);
            il.Emit(OpCodes.Ret);
            context.ImplementorTypeBuilder.DefineMethodOverride(mb, methodInfo);
        }

        private static void Create_Implementor_Method_Parameters(Context context, MethodInfo baseMethodInfo, MethodInfo childMethodInfo, ILGenerator il)
        {
            // Argument i+1 is loaded because argument 0 is this. The callback captures i, which
            // works because each conversion calls its callback before i is incremented.
            int i = 0;
            foreach (var parameterInfo in baseMethodInfo.GetParameters())
            {
                Create_Implementor_Method_Conversion(context, il, () => il.Emit(OpCodes.Ldarg, (short)(i + 1)), parameterInfo.ParameterType, childMethodInfo.GetParameters()[i].ParameterType);
                i++;
            }
        }

        /// <summary>
        /// Picks a conversion from baseType: exactly TBase goes through _convert, a generic
        /// delegate type is wrapped in a closure, any other generic type is copied field by field,
        /// and all other types are loaded unchanged. For example, List&lt;TBase&gt; is generic but
        /// not a delegate, so it takes the field-copy path; each branch leaves one value on the
        /// stack.
        /// </summary>
        private static void Create_Implementor_Method_Conversion(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
        {
            if (baseType == typeof (TBase))
            {
                Create_Implementor_Method_Conversion_Direct(context, il, emitLoadBaseInstance);
            }
            else if (baseType.IsGenericType)
            {
                if (baseType.IsSubclassOf(typeof (Delegate)))
                {
                    Create_Implementor_Method_Conversion_Delegate(context, il, emitLoadBaseInstance, baseType, childType);
                }
                else
                {
                    Create_Implementor_Method_Conversion_Object(context, il, emitLoadBaseInstance, baseType, childType);
                }
            }
            else
            {
                emitLoadBaseInstance();
            }
        }

        /// <summary>
        /// Emits _convert.Invoke(value). Argument 0 is either the implementor or, inside a
        /// closure's M, the closure, matching whichever field ConvertDelegateFieldBuilder currently
        /// points to.
        /// </summary>
        private static void Create_Implementor_Method_Conversion_Direct(Context context, ILGenerator il, Action emitLoadBaseInstance)
        {
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, context.ConvertDelegateFieldBuilder);
            emitLoadBaseInstance();
            il.Emit(OpCodes.Call, typeof (Func<TBase, TChild>).GetMethod("Invoke"));
        }

        /// <summary>
        /// The static Create(object, Func&lt;TBase, TChild&gt;) casts its first argument to the
        /// TChild-closed interface, which throws InvalidCastException if the object does not
        /// implement it, then constructs the implementor; access value 6 again means Public.
        /// </summary>
        private static void Create_Implementor_FactoryMethod(Context context)
        {
            var mb = context.ImplementorTypeBuilder.DefineMethod("Create", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, CallingConventions.Standard, context.BaseGenericInterface, new[] {typeof (object), typeof (Func<TBase, TChild>)});
            var il = mb.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, context.ChildGenericInterface);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, context.ImplementorConstructorBuilder);
            il.Emit(OpCodes.Ret);
        }
    }
}
