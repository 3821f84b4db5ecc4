/*
 * Generates a class at runtime with Reflection.Emit that implements TInterfaceBase and forwards
 * each of its methods to a matching method of a wrapped TInterfaceChild, converting arguments on
 * the way. Create first collects the base interface methods. It then emits the class's fields,
 * constructor, forwarding methods and a static Create factory, and finishes the type. Next it
 * fills the class's static fields with the Type objects and dynamic-method delegates that the
 * emitted code loads, and returns the factory as a delegate. Arguments of type TBase go through
 * the stored convert delegate, generic delegates are wrapped in emitted adapter classes, and other
 * generic objects are rebuilt field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using MisaZo.Types;

namespace MisaZo.VarianceWrappers
{
    internal static class AutoProxyWrapperFactory<TBase, TInterfaceBase, TChild, TInterfaceChild>
	{
		private class Context
		{
			/// <summary>
			/// Methods of TInterfaceBase and its inherited interfaces, one for each distinct name
			/// and parameter-type list.
			/// </summary>
			public MethodInfo[] BaseMethods;
			public ILType ImplementorType;
			public ILField ChildInterfaceField;
			public ILField ConvertDelegateField;
			public ILConstructorTypeless ImplementorConstructor;
			/// <summary>
			/// Incremented before use, so adapter type names get the suffixes 1, 2, 3 and so on
			/// within one Create run.
			/// </summary>
			public int DelegateAnonTypeCounter = 0;
			/// <summary>
			/// Type objects the emitted code loads from static fields; the values are assigned only
			/// after the type is created.
			/// </summary>
			public List<Tuple<Type, ILField>> TypeStaticFieldBuilders = new List<Tuple<Type, ILField>>();
			/// <summary>
			/// Getter and setter delegates paired with the static fields that must hold them;
			/// emitted IL cannot embed a delegate object, so it reads them with Ldsfld.
			/// </summary>
			public List<Tuple<Delegate, ILField>> DynamicMethods = new List<Tuple<Delegate, ILField>>();
		}

		internal static Func<TInterfaceChild, Func<TBase, TChild>, TInterfaceBase> Create()
		{
			// The steps must run in this order: the fields exist before the constructor stores
			// into them, and the methods and factory rely on both.
			var context = new Context();
			context.BaseMethods = Create_GetMethods();
			context.ImplementorType = Create_ImplementorTypeBuilder(context);
			Create_Implementor_ChildInterfaceFieldBuilder(context);
			Create_Implementor_ConvertDelegateFieldBuilder(context);
			Create_Implementor_Constructor(context);

			foreach (var oneMethod in context.BaseMethods)
			{
				// Builds the expected child parameter types by replacing TBase's
				// assembly-qualified name with TChild's inside each parameter's name, e.g.
				// Action<TBase> becomes Action<TChild>, while other types stay unchanged.
				var childMethodParameterTypes = oneMethod.GetParameters().Select(p => Type.GetType(p.ParameterType.AssemblyQualifiedName.Replace(typeof(TBase).AssemblyQualifiedName, typeof(TChild).AssemblyQualifiedName))).ToArray();
				var childMethodInfo = typeof(TInterfaceChild).GetMethodsUpHierarchy().FirstOrDefault(m => m.Name == oneMethod.Name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(childMethodParameterTypes));
				// A base method with no child counterpart of that name and parameter list gets no
				// generated body.
				if (childMethodInfo != null)
				{
					Create_Implementor_Method(context, oneMethod, childMethodInfo);
				}
			}

			Create_Implementor_FactoryMethod(context);

			// The static fields can only be set through reflection on the finished runtime type,
			// so both loops below must follow this call and come before any use of the returned
			// delegate.
			context.ImplementorType.Create();

			//pass in all callbacks we use
			foreach (var oneCallback in context.DynamicMethods)
			{
                var staticStoredDelegateFieldInfo = context.ImplementorType.Type.GetField(oneCallback.Item2.Builder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                staticStoredDelegateFieldInfo.SetValue(null, oneCallback.Item1);
			}

			//pass in all type objects we want
			foreach (var oneType in context.TypeStaticFieldBuilders)
			{
                var staticStoredDelegateFieldInfo = context.ImplementorType.Type.GetField(oneType.Item2.Builder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                staticStoredDelegateFieldInfo.SetValue(null, oneType.Item1);
            }

			// Binds the emitted static Create method, so each call builds one new implementor
			// around the given child instance and converter.
			var createDelegate = (Func<TInterfaceChild, Func<TBase, TChild>, TInterfaceBase>)Delegate.CreateDelegate(typeof(Func<TInterfaceChild, Func<TBase, TChild>, TInterfaceBase>), context.ImplementorType.Type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static));
			return createDelegate;
        }

        private static MethodInfo[] Create_GetMethods()
		{
			var collector = new List<MethodInfo>();
			Create_GetMethods_Recursive(collector, typeof(TInterfaceBase));
			return collector.ToArray();
        }

        private static void Create_GetMethods_Recursive(List<MethodInfo> res, Type type)
		{
			//get this types methods
			var currentMethods = type.GetMethods();
			foreach (var onecurrentMethod in currentMethods)
			{
				// Keeps the first method found for each name and parameter-type list. A method
				// declared on the type itself therefore hides an identical one from a base
				// interface, and interfaces reached along several paths add nothing twice.
				if (!res.Any(m => m.Name == onecurrentMethod.Name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(onecurrentMethod.GetParameters().Select(p => p.ParameterType))))
				{
					res.Add(onecurrentMethod);
				}
			}

			//check each interface it implements and recurse
			var interfaces = type.GetInterfaces();
			// GetInterfaces on an interface already lists every inherited interface, so deeper
			// levels get revisited; the check above absorbs the repeats.
			foreach (var oneInterface in interfaces)
			{
				Create_GetMethods_Recursive(res, oneInterface);
			}
		}

		private static ILType Create_ImplementorTypeBuilder(Context context)
        {
			// Names the type after TInterfaceBase including its generic arguments, with symbols
			// stripped and ProxyWrapper appended, inside the shared global assembly.
			var implementorType = new ILType(ILAssembly.GetGlobal(), typeof(TInterfaceBase).GetNameWithGenerics(".", "+", "<", ",", ">").RemoveNonAlphaNumericSymbols() + "ProxyWrapper", TypeAttributes.Public, typeof(object));
			implementorType.Builder.AddInterfaceImplementation(typeof(TInterfaceBase));
			return implementorType;
        }


		private static void Create_Implementor_ChildInterfaceFieldBuilder(Context context)
		{
			context.ChildInterfaceField = new ILField(context.ImplementorType, "_child", typeof(TInterfaceChild), FieldAttributes.Private);
		}

		private static void Create_Implementor_ConvertDelegateFieldBuilder(Context context)
		{
			context.ConvertDelegateField = new ILField(context.ImplementorType, "_convert", typeof(Func<TBase, TChild>), FieldAttributes.Private);
		}

		private static void Create_Implementor_Constructor(Context context)
		{
            // The constructor takes the child instance and the converter, which the forwarding
            // methods read back as _child and _convert.
            context.ImplementorConstructor = new ILConstructorTypeless(context.ImplementorType, MethodAttributes.Public, new Type[] { typeof(TInterfaceChild), typeof(Func<TBase, TChild>) });
            context.ImplementorConstructor.SetField(context.ImplementorConstructor.GetThis(), context.ChildInterfaceField, context.ImplementorConstructor.GetArgument(0));
			context.ImplementorConstructor.SetField(context.ImplementorConstructor.GetThis(), context.ConvertDelegateField, context.ImplementorConstructor.GetArgument(1));
			context.ImplementorConstructor.Return();
		}

		private static void Create_Implementor_Method(Context context, MethodInfo methodInfo, MethodInfo childMethodInfo)
		{
			// Uses the base method's name, return type and parameter types. The body loads
			// this._child and each converted argument, then calls the child method with callvirt,
			// and DefineOverride ties it to the interface method.
			var method = new ILMethodTypelessSync(context.ImplementorType, methodInfo.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual, methodInfo.ReturnType, methodInfo.GetParameters().Select(p => p.ParameterType).ToArray());
			var il = method.IL;
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, context.ChildInterfaceField.BuilderOrInfo);
			Create_Implementor_Method_Parameters(context, methodInfo, childMethodInfo, il);
			il.Emit(OpCodes.Callvirt, childMethodInfo);
            method.CheckTryCatchReturn();

			method.DefineOverride(methodInfo);	
		}

		private static void Create_Implementor_Method_Parameters(Context context, MethodInfo baseMethodInfo, MethodInfo childMethodInfo, ILGenerator il)
		{
			//fill args
			var childParams = childMethodInfo.GetParameters();
			// Parameters are paired with the child's by position; the earlier lookup required both
			// parameter lists to have the same count.
			var i = 0;
			foreach (var oneBaseParam in baseMethodInfo.GetParameters())
			{
				var argIndex = i;
				// Argument 0 is this, so the base parameter at index i is loaded with Ldarg i + 1.
				Create_Implementor_Method_Conversion(context, il, () => il.Emit(OpCodes.Ldarg, (short)(argIndex + 1)), oneBaseParam.ParameterType, childParams[i].ParameterType);
				i++;
			}
		}

		private static void Create_Implementor_Method_Conversion(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
		{
			// Picks a conversion from the base type: TBase itself goes through the converter,
			// generic delegates through an adapter class, and other generic types through a
			// field-by-field copy. All remaining types, such as int or string, are loaded
			// unchanged.
			if (baseType == typeof(TBase))
			{
				Create_Implementor_Method_Conversion_Direct(context, il, emitLoadBaseInstance);
			}
			else
			{
				if (baseType.IsGenericType)
				{
					if (baseType.IsSubclassOf(typeof(Delegate)))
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
					emitLoadBaseInstance.Invoke();
				}
			}
		}

		private static void Create_Implementor_Method_Conversion_Direct(Context context, ILGenerator il, Action emitLoadBaseInstance)
		{
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, context.ConvertDelegateField.BuilderOrInfo);
			emitLoadBaseInstance.Invoke();
			// Leaves _convert(value) on the stack, typed TChild. Ldarg_0 is whichever instance
			// owns ConvertDelegateField at that moment, which the delegate adapter swaps to its
			// own field.
			il.Emit(OpCodes.Call, typeof(Func<TBase, TChild>).GetMethod("Invoke"));
		}

        private static void Create_Implementor_FactoryMethod(Context context)
        {
            var method = new ILMethodTypelessSync(context.ImplementorType, "Create", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, typeof(TInterfaceBase), new Type[] { typeof(TInterfaceChild), typeof(Func<TBase, TChild>) });
            // Target of the delegate returned by Create: builds new implementor(child, convert)
            // and returns it as TInterfaceBase.
            method.Return(method.New(context.ImplementorType, method.GetArgument(0), method.GetArgument(1)));
        }

        private static void Create_Implementor_Method_Conversion_Delegate(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
		{
            //this is an anonymous adapter class
			//
			//we are trying to call something like treeView1.KeyDown += HandleKeyDown; with one signture (like in CF) on one that wants another (like full)
			//so we create a new anonymous class that "fwds" the delegate args

			//get the delegate invocation methods
			var baseMethod = baseType.GetMethod("Invoke");
			var childMethod = childType.GetMethod("Invoke");

            //the next code basically writes this:
			//ourClass invokerInstance = new ourClass();
			//invokerInstance.delegateToForwardTo = obj.yourDelegate;
			//obj.aDelegateOhNoWrongArgTypes = invokerInstance.adapterMethodWithCorrectArgTypes;
            var anonClassBuilder = new ILType(ILAssembly.GetGlobal(), context.ImplementorType.Builder.Name + "_AnonDelegate_" + (++context.DelegateAnonTypeCounter), TypeAttributes.Public, typeof(object));
			var anonClassBuilderDefaultConstructor = new ILConstructorTypeless(anonClassBuilder, MethodAttributes.Public, new Type[0]);
			anonClassBuilderDefaultConstructor.Return();
			var anonClassBuilderInvokeTargetField = new ILField(anonClassBuilder, "h", baseType, FieldAttributes.Public);
			var anonClassConvertDelegateField = new ILField(anonClassBuilder, "_convert", typeof(Func<TBase, TChild>), FieldAttributes.Public);
			// M has the child delegate's signature so that it can back a delegate of childType.
			var anonClassBuilderMethod = new ILMethodTypelessSync(anonClassBuilder, "M", MethodAttributes.Public, childMethod.ReturnType, childMethod.GetParameters().Select(p => p.ParameterType).ToArray());
			var anonClassInvokerIL = anonClassBuilderMethod.IL;

			anonClassInvokerIL.Emit(OpCodes.Ldarg_0);
			anonClassInvokerIL.Emit(OpCodes.Ldfld, anonClassBuilderInvokeTargetField.Builder);
			// Inside M, Ldarg_0 is the adapter, so TBase arguments must be converted with the
			// adapter's own _convert. The implementor's field is restored afterwards because the
			// code at the end of this method still reads it from the implementor.
			var swapField = context.ConvertDelegateField;
			context.ConvertDelegateField = anonClassConvertDelegateField;
			Create_Implementor_Method_Parameters(context, baseMethod, childMethod, anonClassInvokerIL);
			context.ConvertDelegateField = swapField;

			// Calls Invoke on the stored delegate h of baseType with the converted arguments.
			anonClassInvokerIL.Emit(OpCodes.Call, baseMethod);
			anonClassBuilderMethod.CheckTryCatchReturn();
			// Finished now because its runtime constructor is needed for the Newobj below.
			anonClassBuilder.Create();

			//create our local instances of our anon class and the delegate and field it has to store the delegate instance
			var ourInhelperClasslInstance = il.DeclareLocal(anonClassBuilder.Type);
			//invokerInstance = new ourclass();
			il.Emit(OpCodes.Newobj, anonClassBuilder.Type.GetConstructors().First());
			//store in local variable
			il.Emit(OpCodes.Stloc, ourInhelperClasslInstance);
			//invokerInstance.delegateToForwardTo = obj.yourDelegate;
			il.Emit(OpCodes.Ldloc, ourInhelperClasslInstance);
			//obj.yourDelegate
			emitLoadBaseInstance.Invoke();
			il.Emit(OpCodes.Stfld, anonClassBuilderInvokeTargetField.BuilderOrInfo);


			// Copies the implementor's converter into the adapter, so M converts with the same
			// function as the wrapper.
			il.Emit(OpCodes.Ldloc, ourInhelperClasslInstance);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, context.ConvertDelegateField.BuilderOrInfo);
			il.Emit(OpCodes.Stfld, anonClassConvertDelegateField.BuilderOrInfo);

            // Delegate types expose one (object, IntPtr) constructor. Given the adapter and a
            // pointer to M, it yields the childType delegate, which is left on the stack as the
            // converted argument.
            var baseDelegateInitializer = childType.GetConstructors().First();
			il.Emit(OpCodes.Ldloc, ourInhelperClasslInstance);
			il.Emit(OpCodes.Ldftn, anonClassBuilderMethod.Builder);
			il.Emit(OpCodes.Newobj, baseDelegateInitializer);
		}

		/// <summary>
		/// Rebuilds a generic non-delegate value as childType: it creates an instance, copies each
		/// field with conversion, then leaves the instance on the stack. For example, a
		/// Box&lt;TBase&gt; with a TBase field Value emits setValue(child,
		/// this._convert(getValue(arg))).
		/// </summary>
		private static void Create_Implementor_Method_Conversion_Object(Context context, ILGenerator il, Action emitLoadBaseInstance, Type baseType, Type childType)
		{
			var childInstance = il.DeclareLocal(childType);
			var childDefaultConstructor = childType.GetConstructor(new Type[0]);
			if (childDefaultConstructor != null)
			{
				il.Emit(OpCodes.Newobj, childDefaultConstructor);
				il.Emit(OpCodes.Stloc, childInstance);
			}
			else
			{
				//no default constructor, so create the instance without running one
				var childTypeField = new ILField(context.ImplementorType, "_type" + context.TypeStaticFieldBuilders.Count, typeof(Type), FieldAttributes.Public | FieldAttributes.Static);
				context.TypeStaticFieldBuilders.Add(Tuple.Create(childType, childTypeField));
				var getUninitializedObjectMethod = typeof(FormatterServices).GetMethod("GetUninitializedObject", BindingFlags.Static | BindingFlags.Public);
				il.Emit(OpCodes.Ldsfld, childTypeField.BuilderOrInfo);
				il.Emit(OpCodes.Call, getUninitializedObjectMethod);
				il.Emit(OpCodes.Stloc, childInstance);
			}

			//copy each field, converting its value to the child field type
			foreach (var baseField in baseType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// Each base field needs a child field of the same name.
				var childField = childType.GetField(baseField.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

				//getter for the base field
				var getFieldMethod = new DynamicMethod("GetField" + baseField.Name, baseField.FieldType, new Type[] { baseType }, true);
				var getFieldIL = getFieldMethod.GetILGenerator();
				getFieldIL.Emit(OpCodes.Ldarg_0);
				getFieldIL.Emit(OpCodes.Ldfld, baseField);
				getFieldIL.Emit(OpCodes.Ret);
				var getFieldDynamicDelegateType = typeof(Func<,>).MakeGenericType(new Type[] { baseType, baseField.FieldType });
				var getFieldDelegate = getFieldMethod.CreateDelegate(getFieldDynamicDelegateType);
				// Adding the DynamicMethods count to the name keeps field names unique when types
				// or field names repeat.
				var getFieldDynamicDelegateField = new ILField(context.ImplementorType, "_getFieldDM" + baseType.FullName.RemoveNonAlphaNumericSymbols() + baseField.Name.RemoveNonAlphaNumericSymbols() + context.DynamicMethods.Count, getFieldDynamicDelegateType, FieldAttributes.Assembly | FieldAttributes.Static);
				context.DynamicMethods.Add(Tuple.Create(getFieldDelegate, getFieldDynamicDelegateField));

				//setter for the child field
				var setFieldMethod = new DynamicMethod("SetField" + childField.Name, null, new Type[] { childType, childField.FieldType }, true);
				var setFieldIL = setFieldMethod.GetILGenerator();
				setFieldIL.Emit(OpCodes.Ldarg_0);
				setFieldIL.Emit(OpCodes.Ldarg_1);
				setFieldIL.Emit(OpCodes.Stfld, childField);
				setFieldIL.Emit(OpCodes.Ret);
				var setFieldDynamicDelegateType = typeof(Action<,>).MakeGenericType(new Type[] { childType, childField.FieldType });
				var setFieldDelegate = setFieldMethod.CreateDelegate(setFieldDynamicDelegateType);
				var setFieldDynamicDelegateField = new ILField(context.ImplementorType, "_setFieldDM" + childType.FullName.RemoveNonAlphaNumericSymbols() + childField.Name.RemoveNonAlphaNumericSymbols() + context.DynamicMethods.Count, setFieldDynamicDelegateType, FieldAttributes.Assembly | FieldAttributes.Static);
				context.DynamicMethods.Add(Tuple.Create(setFieldDelegate, setFieldDynamicDelegateField));

				// Stack order matters here: setter delegate, then target instance, then the
				// converted value, matching the setter's Invoke(child, value).
				il.Emit(OpCodes.Ldsfld, setFieldDynamicDelegateField.BuilderOrInfo);
				il.Emit(OpCodes.Ldloc, childInstance);
				// Recursing sends nested TBase fields through the converter and copies nested
				// generic fields the same way.
				Create_Implementor_Method_Conversion(context, il, () =>
				{
					il.Emit(OpCodes.Ldsfld, getFieldDynamicDelegateField.BuilderOrInfo);
					emitLoadBaseInstance.Invoke();
					il.Emit(OpCodes.Call, getFieldDynamicDelegateType.GetMethod("Invoke"));
				}, baseField.FieldType, childField.FieldType);
				il.Emit(OpCodes.Call, setFieldDynamicDelegateType.GetMethod("Invoke"));
			}

			// The finished child instance is the converted value.
			il.Emit(OpCodes.Ldloc, childInstance);
		}
	}
}
