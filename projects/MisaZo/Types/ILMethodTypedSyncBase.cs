using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Enums;

namespace MisaZo.Types
{
	public abstract class ILMethodTypedSyncBase : ILMethodTypedBase
	{
		protected ILMethodTypedSyncBase() :
			this("")
		{ }

		protected ILMethodTypedSyncBase(string name) :
			base(name)
		{ }

		protected ILMethodTypedSyncBase(ILType ilType, string name, MethodAttributes methodAttributes) :
			base(ilType, name, methodAttributes)
		{ }

		#region Local

		/// <summary>
		/// Typed handle over a LocalBuilder, so GetLocal and SetLocal only accept values of the
		/// local's type T.
		/// </summary>
		public class Local<T>
		{
			internal readonly LocalBuilder LocalBuilder;

			public Local(LocalBuilder localBuilder) =>
				LocalBuilder = localBuilder;
		}

		public Local<T> DeclareLocal<T>() =>
			new Local<T>(_il.DeclareLocal(typeof(T)));

		public IILValue<T> GetLocal<T>(Local<T> local) =>
			_il.GetLocal<T>(local.LocalBuilder);

		public void SetLocal<T>(Local<T> local, IILValue<T> value) =>
			_il.SetLocal(local.LocalBuilder, value);

		#endregion Local

		#region Flow control

		public void If(IILValue<bool> condition, bool not, Action thenBlock, Action elseBlock = null) =>
			_typeless.If(condition.Typeless, not, thenBlock, elseBlock);

		public void While(IILValue<bool> condition, bool not, Action iterationBlock)
		{
			// The condition is re-evaluated at the start label on every pass; with not set, Brtrue
			// exits, so the loop runs while the condition is false.
			Label startLabel = _il.DefineLabel();
			Label endLabel = _il.DefineLabel();

			// Marks the start label
			_il.MarkLabel(startLabel);
			// Evaluates the condition
			((ILValue)(object)condition).Action(ILGetValueMode.ByValue);
			// Jumps to the end, if the condition evaluates to false
			_il.Emit(not ? OpCodes.Brtrue : OpCodes.Brfalse, endLabel);

			// Inserts the iteration block code
			iterationBlock();
			// Jumps to the start
			_il.Emit(OpCodes.Br, startLabel);

			// Marks the end label
			_il.MarkLabel(endLabel);
		}

		public void Switch(IILValue<string> value, Action defaultBlock, params ILSwitchCase<string>[] cases)
		{
			SwitchString(value.Typeless, defaultBlock, cases);
		}

		public void Switch(IILValue<int> value, Action defaultBlock, params ILSwitchCase<int>[] cases)
		{
			// An empty case list throws before any IL is emitted.
			if (cases.Length == 0)
			{
				throw new ArgumentException("At least one case is required");
			}

			List<SwitchCase> mappedCases = cases.Select(c => new SwitchCase { Key = c.Constant, Block = c.Block }).ToList();

			//Pseudo label for end of switch
			Label endLabel = _il.DefineLabel();

			//Number of Ifs -> more than 5 means we'll use hash method
			bool defaultBlockInserted;
			// Above five cases the value is stored into a local first so it is evaluated once;
			// five or fewer use a chain of ifs.
			if (cases.Length > 5)
			{
				//Declare hash index holding local variable
				LocalBuilder hashIndexLocal = _il.DeclareLocal(typeof(int));
				//Set it to the value evaluation
				_il.SetLocal(hashIndexLocal, value);

				Switch_Hash(hashIndexLocal, mappedCases, endLabel, out defaultBlockInserted);
			}
			else
			{
				SwitchValue_Ifs(value, cases, endLabel, out defaultBlockInserted);
			}

			//Default code block. Always last in eyes of IL-switch.
			if (defaultBlock != null)
			{
				//Inserts default code block
				defaultBlock();
			}

			//Switch end
			_il.MarkLabel(endLabel);
		}

		#endregion Flow control

		#region Exceptions

		public void Throw(IILValue<Exception> exception)
		{
			((ILValue)(object)exception).Action(ILGetValueMode.ByValue);
			_il.Emit(OpCodes.Throw);

			// Marked as returned because control never falls through a throw.
			Returned = true;
		}

		public void Rethrow()
		{
			// IL only permits rethrow inside a catch handler.
			_il.Emit(OpCodes.Rethrow);

			Returned = true;
		}

		#endregion Exceptions
	}
}
