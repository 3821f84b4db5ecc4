/*
 * A template for emitting, at runtime, a class that implements TInterface, with subclasses
 * supplying the base type, constructor parameters and code, method bodies, and instantiator
 * arguments. CreateFactory gathers the methods of the interface and its inherited interfaces and
 * builds the implementor: the type, then the constructor, then one method per gathered method. It
 * completes the type, then emits an instantiator method that constructs the implementor, and
 * returns that method as a delegate. Context carries the shared build state, and each method gets
 * a fresh MethodContext holding its generic parameter mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Types;

namespace MisaZo.Proxies
{
	public abstract class ProxyInterfaceImplementorBase<TInterface>
	{
		protected abstract MethodContext CreateMethodContext();

		protected abstract void Create_Implementor_Method_Code(MethodContext methodContext);

		#region Create

		/// <summary>
		/// The implementor type is completed before the instantiator is emitted, because the
		/// instantiator constructs it.
		/// </summary>
		protected virtual Delegate CreateFactory(Context context)
		{
			context.Interface = typeof(TInterface);

			context.BaseMethods = Create_GetMethods(context.Interface);

			Create_Implementor(context);

			context.ImplementorType.Create();

			Create_Instantiator(context);

			return context.InstantiatorMethod.CreateDelegate();
		}

		protected virtual MethodInfo[] Create_GetMethods(Type interfac)
		{
			List<MethodInfo> methods = new List<MethodInfo>();

			Create_GetMethods_Recursive(methods, interfac);

			return methods.ToArray();
		}

		/// <summary>
		/// Type.GetInterfaces already returns every inherited interface, so recursion revisits some
		/// of them. A method is skipped when one with the same name, return type and parameter
		/// types is already gathered, and the first one found is kept; for example, IB : IA with
		/// both declaring void Add(int) yields one Add.
		/// </summary>
		protected virtual void Create_GetMethods_Recursive(List<MethodInfo> res, Type interfac)
		{
			MethodInfo[] declaredMethods = interfac.GetMethods();

			foreach (var methodInfo in declaredMethods)
			{
				if (res.Any(m => m.Name == methodInfo.Name &&
								 Equals(m.ReturnType, methodInfo.ReturnType) &&
								 m.GetParameters().Select(p => p.ParameterType)
									 .SequenceEqual(methodInfo.GetParameters().Select(p => p.ParameterType))))
					continue;

				res.Add(methodInfo);
			}

			Type[] inheritedInterfaces = interfac.GetInterfaces();

			foreach (var i in inheritedInterfaces)
			{
				Create_GetMethods_Recursive(res, i);
			}
		}

		/// <summary>
		/// Generic parameters are defined with the source names, then constraints are copied. The
		/// first non-interface constraint becomes the base type constraint, all interface
		/// constraints are set together, and attributes such as class, struct or new() are carried
		/// over.
		/// </summary>
		protected GenericTypeParameterBuilder[] DefineGenericParameters(Func<string[], GenericTypeParameterBuilder[]> defineNames,
			Type[] sourceGenericTypeParameters)
        {
			GenericTypeParameterBuilder[] generics = defineNames(sourceGenericTypeParameters.Select(t => t.Name).ToArray());

			for (int i = 0; i < sourceGenericTypeParameters.Length; i++)
			{
				Type source = sourceGenericTypeParameters[i];
				GenericTypeParameterBuilder destination = generics[i];

				Type[] constraints = source.GetGenericParameterConstraints();
				Type baseType = constraints.FirstOrDefault(t => !t.IsInterface);

				if (baseType != null)
					destination.SetBaseTypeConstraint(baseType);

				destination.SetInterfaceConstraints(constraints.Where(t => t.IsInterface).ToArray());
				destination.SetGenericParameterAttributes(source.GenericParameterAttributes);
			}

			return generics;
		}
		#endregion Create

		#region Implementor

		private void Create_Implementor(Context context)
		{
			Create_Implementor_TypeBuilder(context);
			Create_Implementor_Constructor(context);

			foreach (MethodInfo methodInfo in context.BaseMethods)
			{
				Create_Implementor_Method(context, methodInfo);
			}
		}

		#region TypeBuilder


		/// <summary>
		/// The type is named from the interface's name with generics, stripped of non-alphanumeric
		/// symbols, plus "Implementor", and the interface is declared on it.
		/// </summary>
		protected virtual void Create_Implementor_TypeBuilder(Context context)
		{
			context.ImplementorType = new ILType(ILAssembly.GetGlobal(),
				context.Interface.GetNameWithGenerics().RemoveNonAlphaNumericSymbols() + "Implementor",
				TypeAttributes.Public,
				Create_ImplementorTypeBuilder_GetBase(context));

			context.ImplementorType.Builder.AddInterfaceImplementation(context.Interface);
		}

		protected virtual Type Create_ImplementorTypeBuilder_GetBase(Context context)
		{
			return typeof(object);
		}

		#endregion TypeBuilder

		#region Constructor

		/// <summary>
		/// The hooks run in order: parameter types, then body code, then the closing return.
		/// </summary>
		protected virtual void Create_Implementor_Constructor(Context context)
		{
			context.ImplementorConstructor = new ILConstructorTypeless(context.ImplementorType, MethodAttributes.Public,
				Create_Implementor_Constructor_ParameterTypes(context));

			Create_Implementor_Constructor_Code(context);

			context.ImplementorConstructor.Return();
		}

		protected virtual Type[] Create_Implementor_Constructor_ParameterTypes(Context context)
		{
			return new Type[0];
		}

		protected virtual void Create_Implementor_Constructor_Code(Context context)
		{

		}

		#endregion Constructor

		#region Method

		protected virtual void Create_Implementor_Method(Context context, MethodInfo methodInfo)
		{
			MethodContext methodContext = CreateMethodContext();

			methodContext.Context = context;
			methodContext.InterfaceMethodInfo = methodInfo;

			methodContext.Parameters = methodInfo.GetParameters();

			// Parameter and return types are set only after the builder exists, because for
			// generic methods they must refer to generic parameters defined on this builder.
			methodContext.MethodBuilder =
				context.ImplementorType
					   .Builder
					   .DefineMethod
					   (
						   methodInfo.Name,
						   MethodAttributes.Public | MethodAttributes.Virtual,
						   CallingConventions.HasThis
					   );

			Type returnType = methodInfo.ReturnType;
			Type[] paramterTypes = methodInfo.GetParameters()
											 .Select(p => p.ParameterType)
											 .ToArray();

			if (methodContext.InterfaceMethodInfo.IsGenericMethodDefinition)
			{
				methodContext.interfaceMethodGenericArguments = methodContext.InterfaceMethodInfo.GetGenericArguments();

				methodContext.methodGenericTypeParameterBuilders =
					DefineGenericParameters(methodContext.MethodBuilder.DefineGenericParameters,
					methodContext.interfaceMethodGenericArguments);

				returnType =
					Create_Implementor_Method_ResolveTypeGenerics(methodContext,
						methodContext.methodGenericTypeParameterBuilders, returnType);

				for (int i = 0; i < paramterTypes.Length; i++)
				{
					paramterTypes[i] = Create_Implementor_Method_ResolveTypeGenerics(methodContext,
						methodContext.methodGenericTypeParameterBuilders, paramterTypes[i]);
				}
			}

			methodContext.MethodBuilder.SetParameters(paramterTypes);
			methodContext.MethodBuilder.SetReturnType(returnType);

			methodContext.IL = methodContext.MethodBuilder.GetILGenerator();

			// Subclass code must leave the return value, if any, on the stack, since the Ret below
			// ends every body.
			Create_Implementor_Method_Code(methodContext);

			methodContext.IL.Emit(OpCodes.Ret);

			// Binds the emitted method to this exact interface method, including methods gathered
			// from inherited interfaces.
			context.ImplementorType.Builder.DefineMethodOverride((MethodInfo)methodContext.MethodBuilder, methodInfo);
		}

		//needed for generic methods
		protected Type Create_Implementor_Method_ResolveTypeGenerics(MethodContext methodContext,
			GenericTypeParameterBuilder[] genericTypeParameterBuilders,
			Type type)
		{
			// Only generic methods set interfaceMethodGenericArguments, so for others every type
			// comes back unchanged. A method generic parameter maps to the builder at the same
			// position, and constructed generic types are rebuilt with each argument resolved; for
			// Foo<T>(List<T> x), List<T> becomes List of the new T.
			if (methodContext.interfaceMethodGenericArguments != null)
			{
				if (methodContext.interfaceMethodGenericArguments
					.Contains(type))
				{
					return genericTypeParameterBuilders[
						methodContext.interfaceMethodGenericArguments.IndexOf(type)];
				}

				if (type.IsGenericType)
				{
					Type[] genericArguments = type.GetGenericArguments();

					return type.GetGenericTypeDefinition()
							   .MakeGenericType(genericArguments.Select(t =>
								   Create_Implementor_Method_ResolveTypeGenerics(methodContext,
									   genericTypeParameterBuilders, t)).ToArray());
				}
			}

			return type;
		}

		#endregion Method

		#endregion Implementor

		#region Instantiator

		private void Create_Instantiator(Context context)
		{
			// The instantiator is named after the interface, returns the interface and takes the
			// hook's parameter types; its body constructs the implementor with the hook's
			// constructor arguments and returns it.
			context.InstantiatorMethod = new ILMethodTypelessSync(context.Interface.Name + "ImplementorInstantiator",
				context.Interface, Create_Instantiator_Parameters(context));

			context.InstantiatorMethod.Return
				(
					context.InstantiatorMethod.New(context.ImplementorType, Create_Instantiator_CtorParameters(context))
				);
		}

		protected virtual Type[] Create_Instantiator_Parameters(Context context)
		{
			return null;
		}

		protected virtual IILValue[] Create_Instantiator_CtorParameters(Context context)
			=> Array.Empty<IILValue>();

		#endregion Instantiator

		#region Context

		protected class Context
		{
			public Type Interface;
			public MethodInfo[] BaseMethods;

			//Implementor
			public ILType ImplementorType;
			public ILConstructorTypeless ImplementorConstructor;

			//Instantiator
			public ILMethodTypelessSync InstantiatorMethod;
		}

		protected class MethodContext
		{
			public Context Context;
			public MethodInfo InterfaceMethodInfo;
			public MethodBuilder MethodBuilder;
			public ILGenerator IL;

			public ParameterInfo[] Parameters;

			//Generics
			public GenericTypeParameterBuilder[] methodGenericTypeParameterBuilders;
			/// <summary>
			/// Stays null for non-generic methods; it is filled, together with
			/// methodGenericTypeParameterBuilders, only for generic ones.
			/// </summary>
			internal Type[] interfaceMethodGenericArguments;
		}

		#endregion Context
	}
}
