/*
 * Adds typed arguments to generated synchronous methods one type parameter at a time. Each class
 * derives from the one with one fewer type argument, appends its own type to the inherited
 * ParameterTypes and exposes a getter for that argument. Because every override reads base first,
 * the list ends with TArg0, TArg1, TArg2 in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Types
{
	public abstract class ILMethodTypedSyncBase<TArg0>: ILMethodTypedSyncBase
	{
		#region Ctor

		public ILMethodTypedSyncBase() :
			base()
		{ }

		public ILMethodTypedSyncBase(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncBase(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Arguments

		/// <summary>
		/// Argument positions start at ArgumentIndexOffset, which comes from the base. Each level
		/// adds its own index to it, so GetArgument2 reads ArgumentIndexOffset + 2.
		/// </summary>
		public IILValue<TArg0> GetArgument0()
		{
			return _il.GetArgument<TArg0>(ArgumentIndexOffset);
		}

		/// <summary>
		/// Builds a new array on each read, with typeof(TArg0) placed after the base's types so
		/// that deeper levels append TArg1 and TArg2 behind it.
		/// </summary>
		protected override Type[] ParameterTypes => 
			base.ParameterTypes.Concat(new Type[] { typeof(TArg0) }).ToArray(); 

		#endregion Arguments
	}

	public class ILMethodTypedSyncBase<TArg0, TArg1> : ILMethodTypedSyncBase<TArg0>
	{
		#region Ctor

		public ILMethodTypedSyncBase() :
			base()
		{ }

		public ILMethodTypedSyncBase(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncBase(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Arguments

		public IILValue<TArg1> GetArgument1()
		{
			return _il.GetArgument<TArg1>(ArgumentIndexOffset + 1);
		}

		protected override Type[] ParameterTypes => 
			base.ParameterTypes.Concat(new Type[] { typeof(TArg1) }).ToArray();

		#endregion Arguments
	}

	public class ILMethodTypedSyncBase<TArg0, TArg1, TArg2> : ILMethodTypedSyncBase<TArg0, TArg1>
	{
		#region Ctor

		public ILMethodTypedSyncBase() :
			base()
		{ }

		public ILMethodTypedSyncBase(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncBase(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Arguments

		public IILValue<TArg2> GetArgument2()
		{
			return _il.GetArgument<TArg2>(ArgumentIndexOffset + 2);
		}

		protected override Type[] ParameterTypes =>
			base.ParameterTypes.Concat(new Type[] { typeof(TArg2) }).ToArray();

		#endregion Arguments

	}
}
