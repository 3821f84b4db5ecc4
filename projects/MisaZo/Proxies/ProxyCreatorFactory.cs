/*
 * Emits a proxy type at runtime that derives from ProxyBase<TInterface>, implements TInterface and
 * keeps the wrapped instance in a generated _backer field set by its constructor. For each
 * interface method it also emits a closure type that holds the backer and the call's arguments;
 * the closure's Call method forwards to the backer. The generated interface method builds that
 * closure, wraps Call in an Action or Func<R>, and hands the backer and the delegate to the
 * inherited Method. The Context and MethodContext subclasses carry the backer field and closure
 * builders between the base class hooks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo.Proxies
{
	public class ProxyCreatorFactory<TInterface> : ProxyInterfaceImplementorBase<TInterface>
	{
		/// <summary>
		/// Hides the base CreateFactory to give callers a typed delegate; the cast holds because
		/// the instantiator takes one TInterface and returns TInterface.
		/// </summary>
		public new Func<TInterface, TInterface> CreateFactory()
		{
			Context context = new Context();
			Delegate @delegate = base.CreateFactory(context);
			Func<TInterface, TInterface> func = (Func<TInterface, TInterface>)@delegate;
			return func;
		}

		/// <summary>
		/// The _backer field is added after the base has created the type builder it belongs to.
		/// </summary>
		protected override void Create_Implementor_TypeBuilder(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			base.Create_Implementor_TypeBuilder(context);

			((Context)context).BackerField = new ILField(context.ImplementorType, "_backer", context.Interface,
				FieldAttributes.Assembly);
		}

		/// <summary>
		/// The base list is empty, so the constructor takes exactly one argument, the backer.
		/// </summary>
		protected override Type[] Create_Implementor_Constructor_ParameterTypes(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			return base.Create_Implementor_Constructor_ParameterTypes(context).Concat(context.Interface);
		}

		/// <summary>
		/// Argument 0 is the interface parameter only while the base contributes no constructor
		/// parameters ahead of it.
		/// </summary>
		protected override void Create_Implementor_Constructor_Code(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			base.Create_Implementor_Constructor_Code(context);

			context.ImplementorConstructor
				.SetField(context.ImplementorConstructor.GetThis(), ((Context)context).BackerField,
					context.ImplementorConstructor.GetArgument(0));
		}

		protected override Type Create_ImplementorTypeBuilder_GetBase(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			return typeof(ProxyBase<>).MakeGenericType(typeof(TInterface));
		}

		protected override ProxyInterfaceImplementorBase<TInterface>.MethodContext CreateMethodContext()
		{
			return new MethodContext();
		}

		protected override void Create_Implementor_Method_Code(ProxyInterfaceImplementorBase<TInterface>.MethodContext mc)
		{
			MethodContext methodContext = (MethodContext)mc;

			// The closure must be built and created first, because the IL emitted below refers to
			// its type, constructor and Call method.
			Create_Implementor_Method_Code_ClosureType(methodContext);

			methodContext.ClosureType.Create();

			// Void methods use Action and others use Func<R>. R is the return type with the
			// interface method's generic parameters swapped for the emitted method's own; for
			// example, List<T> becomes List of the new T.
			Type actionOrFuncType = methodContext.InterfaceMethodInfo.ReturnType == typeof(void)
				? typeof(Action)
				: typeof(Func<>).MakeGenericType(
					Create_Implementor_Method_ResolveTypeGenerics(methodContext,
						methodContext.methodGenericTypeParameterBuilders,
						methodContext.InterfaceMethodInfo.ReturnType));

            // The Action path uses the non-generic Method, and the Func<R> path closes the generic
            // Method over R, so R becomes the emitted method's return value.
            MethodInfo proxyBaseMethod = methodContext.InterfaceMethodInfo.ReturnType == typeof(void)
				? _proxyBaseMethodActionMethodInfo
				: _proxyBaseMethodFuncMethodInfo.MakeGenericMethod(actionOrFuncType.GetGenericArguments());

			Type closureType = methodContext.ClosureType.Type;
			ConstructorInfo closureConstructor = methodContext.ClosureCtor.Builder;
			MethodInfo closureMethod = methodContext.ClosureMethodBuilder.Builder;

			// For a generic method the closure is a generic type definition, instantiated here
			// over the emitted method's generic parameters. TypeBuilder.GetConstructor and
			// TypeBuilder.GetMethod are the standard way to reach members of such a constructed
			// type.
			if (methodContext.InterfaceMethodInfo.IsGenericMethodDefinition)
            {
				closureType = closureType.MakeGenericType(methodContext.methodGenericTypeParameterBuilders);

				closureConstructor = TypeBuilder.GetConstructor(closureType,
					methodContext.ClosureType.Type.GetConstructors()[0]);
				closureMethod = TypeBuilder.GetMethod(closureType,
					methodContext.ClosureType.Type.GetMethod("Call"));
			}

			// First the IL pushes this._backer and then every argument, loading parameter i as
			// argument i + 1 because argument 0 is this. This matches the closure constructor's
			// order of backer then parameters, and the new closure goes into a local.
			LocalBuilder lbTypedClosureVariable = methodContext.IL.DeclareLocal(closureType);
			methodContext.IL.Emit(OpCodes.Ldarg_0);
			methodContext.IL.Emit(OpCodes.Ldfld, ((Context)methodContext.Context).BackerField.Builder);

			for (int i = 0; i < methodContext.Parameters.Length; i++)
			{
				methodContext.IL.Emit(OpCodes.Ldarg, (short)(i + 1));
			}

			methodContext.IL.Emit(OpCodes.Newobj, closureConstructor);

			methodContext.IL.Emit(OpCodes.Stloc, lbTypedClosureVariable);

			LocalBuilder lbActionOrFromClosure = methodContext.IL.DeclareLocal(typeof(Delegate));

			// Next it builds the delegate with Delegate.CreateDelegate(delegate type, closure,
			// Call). Call is recovered at run time from its method token together with its
			// declaring type token, which is the overload that resolves methods on generic types.
			methodContext.IL.Emit(OpCodes.Ldtoken, actionOrFuncType);
			methodContext.IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			methodContext.IL.Emit(OpCodes.Ldloc, lbTypedClosureVariable);
			methodContext.IL.Emit(OpCodes.Ldtoken, closureMethod);
			methodContext.IL.Emit(OpCodes.Ldtoken, closureType);
			methodContext.IL.Emit(OpCodes.Call, Info.OfMethod(() => MethodBase.GetMethodFromHandle(default(RuntimeMethodHandle), default(RuntimeTypeHandle))));
			methodContext.IL.Emit(OpCodes.Call, _delegateCreateDelegateMethodInfo);
			methodContext.IL.Emit(OpCodes.Stloc, lbActionOrFromClosure);

			// Last, this, this._backer and the delegate become the arguments to the inherited
			// Method; any result stays on the stack for the Ret the base emits afterwards.
			methodContext.IL.Emit(OpCodes.Ldarg_0);
			methodContext.IL.Emit(OpCodes.Ldarg_0);
			methodContext.IL.Emit(OpCodes.Ldfld, ((Context)methodContext.Context).BackerField.Builder);
			methodContext.IL.Emit(OpCodes.Ldloc, lbActionOrFromClosure);
			methodContext.IL.Emit(OpCodes.Call, proxyBaseMethod);
		}

		/// <summary>
		/// A fresh GUID in the name keeps closure types distinct in the shared global assembly,
		/// even for overloads with the same interface, method and return type names or for repeated
		/// factory builds.
		/// </summary>
		private void Create_Implementor_Method_Code_ClosureType(MethodContext methodContext)
		{
			methodContext.ClosureType = new ILType(
											ILAssembly.GetGlobal(),
											methodContext.Context.Interface.Name + "_" +
										   methodContext.InterfaceMethodInfo.Name + "_" +
										   methodContext.InterfaceMethodInfo.ReturnType.Name + "_Closure_" +
										   $"{Guid.NewGuid():N}",
											TypeAttributes.Public,
											typeof(object));

			// The closure copies the method's generic parameters and constraints so its fields and
			// Call can use them.
			if (methodContext.InterfaceMethodInfo.IsGenericMethodDefinition)
            {
				methodContext.ClosureGenericTypeParameterBuilders =
					DefineGenericParameters(methodContext.ClosureType.Builder.DefineGenericParameters,
						methodContext.interfaceMethodGenericArguments);
			}

			Create_Implementor_Method_Code_ClosureType_Fields(methodContext);
			Create_Implementor_Method_Code_ClosureType_Ctor(methodContext);
			Create_Implementor_Method_Code_ClosureType_Method(methodContext);
		}

		private void Create_Implementor_Method_Code_ClosureType_Fields(MethodContext methodContext)
		{
			methodContext.ClosureBackerField = new ILField(methodContext.ClosureType, "_backer",
				methodContext.Context.Interface, FieldAttributes.Private);

			// There is one private field per parameter, named "_" plus the parameter name and
			// typed against the closure's own generic parameters.
			methodContext.ClosureParameterFieldBuilders = new ILField[methodContext.Parameters.Length];

			for (int i = 0; i < methodContext.Parameters.Length; i++)
			{
				var pi			= methodContext.Parameters[i];
				Type parameterType = pi.ParameterType;

				parameterType =
					Create_Implementor_Method_ResolveTypeGenerics(methodContext,
						methodContext.ClosureGenericTypeParameterBuilders, parameterType);

				methodContext.ClosureParameterFieldBuilders[i] = new ILField(
					methodContext.ClosureType,
					"_" + pi.Name,
					parameterType,
					FieldAttributes.Private);
			}
		}

		private void Create_Implementor_Method_Code_ClosureType_Ctor(MethodContext methodContext)
		{
			// The constructor takes the interface followed by the parameter field types in
			// parameter order; argument 0 is stored in _backer and argument i + 1 in the field for
			// parameter i.
			methodContext.ClosureCtor = new ILConstructorTypeless
				(
					methodContext.ClosureType,
					MethodAttributes.Public,
					new[] { methodContext.Context.Interface }.Concat
						(
							methodContext.InterfaceMethodInfo.GetParameters().Select((p, i) =>
								methodContext.ClosureParameterFieldBuilders[i].Builder.FieldType).ToArray()
						)
				);

			methodContext.ClosureCtor
				.SetField(methodContext.ClosureCtor.GetThis(), methodContext.ClosureBackerField,
					methodContext.ClosureCtor.GetArgument(0));

			for (int i = 0; i < methodContext.Parameters.Length; i++)
            {
				methodContext.ClosureCtor
					.SetField(methodContext.ClosureCtor.GetThis(), methodContext.ClosureParameterFieldBuilders[i],
						methodContext.ClosureCtor.GetArgument(i + 1));
			}

			methodContext.ClosureCtor.Return();
		}

		private void Create_Implementor_Method_Code_ClosureType_Method(MethodContext methodContext)
		{
			// Call takes no arguments and returns the interface method's return type, resolved
			// against the closure's generic parameters.
			methodContext.ClosureMethodBuilder = new ILMethodTypelessSync
				(
					methodContext.ClosureType,
					"Call",
					MethodAttributes.Public,
					Create_Implementor_Method_ResolveTypeGenerics(methodContext, methodContext.ClosureGenericTypeParameterBuilders, methodContext.InterfaceMethodInfo.ReturnType),
					new Type[0]
				);

			ILGenerator il = methodContext.ClosureMethodBuilder.IL;

			MethodInfo miMethod = methodContext.InterfaceMethodInfo;

			if (methodContext.InterfaceMethodInfo.IsGenericMethodDefinition)
            {
				// Closing the interface method over the closure's generic parameters makes the
				// emitted call target the matching instantiation.
				miMethod = miMethod.MakeGenericMethod(methodContext.ClosureGenericTypeParameterBuilders);
			}

			// Both branches load _backer and every parameter field in order; a void call returns
			// nothing, and otherwise the backer's result becomes Call's result.
			if (miMethod.ReturnType == typeof(void))
            {
				methodContext.ClosureMethodBuilder
					.CallInstanceVoid(
					methodContext.ClosureMethodBuilder.GetField
						(methodContext.ClosureMethodBuilder.GetThis(),
							methodContext.ClosureBackerField), miMethod,
							Enumerable.Range(0, methodContext.Parameters.Length)
								.Select(i => methodContext.ClosureMethodBuilder.GetField(
									methodContext.ClosureMethodBuilder.GetThis(),
										methodContext.ClosureParameterFieldBuilders[i]))
							 .ToArray());

				methodContext.ClosureMethodBuilder.Return();
			}
			else
            {
				methodContext.ClosureMethodBuilder.Return(
					methodContext.ClosureMethodBuilder
						.CallInstanceReturn(
							methodContext.ClosureMethodBuilder
								.GetField(methodContext.ClosureMethodBuilder.GetThis(),
									methodContext.ClosureBackerField), miMethod,
							Enumerable.Range(0, methodContext.Parameters.Length)
								.Select(i => methodContext.ClosureMethodBuilder.GetField(
									methodContext.ClosureMethodBuilder.GetThis(),
										methodContext.ClosureParameterFieldBuilders[i]))
								 .ToArray()));
			}
		}

		/// <summary>
		/// This is the Delegate.CreateDelegate(Type, object, MethodInfo) overload called by the
		/// emitted IL.
		/// </summary>
		private static readonly MethodInfo _delegateCreateDelegateMethodInfo = typeof(Delegate).GetMethod(
			"CreateDelegate", new[] { typeof(Type), typeof(object), typeof(MethodInfo) });

		/// <summary>
		/// Single throws unless ProxyBase has exactly one matching non-public instance Method of
		/// each kind: the non-generic one serves void methods and the generic one serves methods
		/// that return a value.
		/// </summary>
		private static readonly MethodInfo _proxyBaseMethodActionMethodInfo = typeof(ProxyBase).GetMethods(
				BindingFlags.Instance | BindingFlags.NonPublic).Single
			(mi => mi.Name == "Method" && !mi.IsGenericMethodDefinition);

		private static readonly MethodInfo _proxyBaseMethodFuncMethodInfo = typeof(ProxyBase).GetMethods(
				BindingFlags.Instance | BindingFlags.NonPublic).Single
			(mi => mi.Name == "Method" && mi.IsGenericMethodDefinition);

		#region Instantiator

		protected override Type[] Create_Instantiator_Parameters(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			return new[] { context.Interface };
		}

		/// <summary>
		/// The instantiator's argument is passed as the last constructor argument, matching the
		/// parameter appended to the constructor's parameter types.
		/// </summary>
		protected override IILValue[] Create_Instantiator_CtorParameters(ProxyInterfaceImplementorBase<TInterface>.Context context)
		{
			return base.Create_Instantiator_CtorParameters(context).Concat(context.InstantiatorMethod.GetArgument(0));
		}

		#endregion Instantiator

		protected new class Context : ProxyInterfaceImplementorBase<TInterface>.Context
		{
			//Implementor
			public ILField BackerField;
		}

		/// <summary>
		/// Holds per-method closure state; the generic parameter builders are set only when the
		/// interface method is generic.
		/// </summary>
		protected new class MethodContext : ProxyInterfaceImplementorBase<TInterface>.MethodContext
		{
			//Closure
			public ILType ClosureType;
			public ILConstructorTypeless ClosureCtor;
			public ILField ClosureBackerField;
			public ILField[] ClosureParameterFieldBuilders;
			public ILMethodTypelessSync ClosureMethodBuilder;
			public GenericTypeParameterBuilder[] ClosureGenericTypeParameterBuilders;
		}
	}
}
