/*
 * Gives the argument-typed method builders a return type. Each class pairs an argument level
 * (none, one, two or three) with TReturn and reports it through ReturnType. Return takes a value
 * of the matching type and forwards it to ReturnCommon in the base. CreateDelegate hides the base
 * version so callers get a Func whose parameter types follow the order in which ParameterTypes
 * appends them.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Types
{
	/// <summary>
	/// No argument level sits in between, so no TArg types are added and the delegate is a
	/// parameterless Func&lt;TReturn&gt;.
	/// </summary>
	public class ILMethodTypedSyncReturn<TReturn> : ILMethodTypedSyncBase
	{
		#region Ctor

		public ILMethodTypedSyncReturn() :
			base()
		{ }

		public ILMethodTypedSyncReturn(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncReturn(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Return routines

		/// <summary>
		/// Reports TReturn to the base as the return type, the same type that Return accepts and
		/// that the Func carries as its last type argument.
		/// </summary>
		protected internal override Type ReturnType => typeof(TReturn);

		public void Return(IILValue<TReturn> value)
		{
			ReturnCommon(value);
		}

		new public Func<TReturn> CreateDelegate() => base.CreateDelegate<Func<TReturn>>();

		#endregion Return routines
	}

	public class ILMethodTypedSyncReturn<TArg0, TReturn> : ILMethodTypedSyncBase<TArg0>
	{
		#region Ctor

		public ILMethodTypedSyncReturn() :
			base()
		{ }

		public ILMethodTypedSyncReturn(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncReturn(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Return

		protected internal override Type ReturnType => typeof(TReturn);

		public void Return(IILValue<TReturn> value)
		{
			ReturnCommon(value);
		}

		/// <summary>
		/// Func&lt;TArg0, TReturn&gt; puts TArg0 first, the slot ParameterTypes gives it, so the
		/// delegate type lines up with the inherited argument list.
		/// </summary>
		new public Func<TArg0, TReturn> CreateDelegate() => base.CreateDelegate<Func<TArg0, TReturn>>();

		#endregion Return
	}

	public class ILMethodTypedSyncReturn<TArg0, TArg1, TReturn> : ILMethodTypedSyncBase<TArg0, TArg1>
	{
		#region Ctor

		public ILMethodTypedSyncReturn() :
			base()
		{ }

		public ILMethodTypedSyncReturn(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncReturn(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Return

		protected internal override Type ReturnType => typeof(TReturn);

		public void Return(IILValue<TReturn> value)
		{
			ReturnCommon(value);
		}

		new public Func<TArg0, TArg1, TReturn> CreateDelegate() => base.CreateDelegate<Func<TArg0, TArg1, TReturn>>();

		#endregion Return
	}

	public class ILMethodTypedSyncReturn<TArg0, TArg1, TArg2, TReturn> : ILMethodTypedSyncBase<TArg0, TArg1, TArg2>
	{
		#region Ctor

		public ILMethodTypedSyncReturn() :
			base()
		{ }

		public ILMethodTypedSyncReturn(string name) :
			base(name)
		{ }

		public ILMethodTypedSyncReturn(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#endregion Ctor

		#region Return

		protected internal override Type ReturnType => typeof(TReturn);

		public void Return(IILValue<TReturn> value)
		{
			ReturnCommon(value);
		}

		new public Func<TArg0, TArg1, TArg2, TReturn> CreateDelegate() => base.CreateDelegate<Func<TArg0, TArg1, TArg2, TReturn>>();

		#endregion Return
	}
}
