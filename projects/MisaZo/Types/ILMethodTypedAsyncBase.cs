/*
 * Adds statement emitters (If, While, Switch, Throw, Rethrow) to a typed method, writing through
 * the inherited _il generator and the shared Returned flag. The name-only constructor also creates
 * a state machine type derived from StateMachineBase in the global assembly, while the constructor
 * taking an ILType leaves that field unset.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Enums;

namespace MisaZo.Types
{
    public abstract class ILMethodTypedAsyncBase : ILMethodTypedBase
	{
        private readonly ILType _stateMachineILType;

        protected ILMethodTypedAsyncBase()
            : this("")
        { }
        protected ILMethodTypedAsyncBase(string name)
            : base(name)
        {
            _stateMachineILType = new ILType(ILAssembly.GetGlobal(), "__" + name + "__StateMachine", TypeAttributes.Public, typeof(StateMachineBase));
        }
        protected ILMethodTypedAsyncBase(ILType ilType, string name, MethodAttributes methodAttributes)
            : base(ilType, name, methodAttributes)
        { }

        public void If(IILValue<bool> condition, bool not, Action thenBlock, Action? elseBlock = null)
            => _typeless.If(condition.Typeless, not, thenBlock, elseBlock);

        /// <summary>
        /// The condition is tested at the top, so the body may run zero times; not inverts the exit
        /// test.
        /// </summary>
        public void While(IILValue<bool> condition, bool not, Action iterationBlock)
		{
            Label loopConditionLabel = _il.DefineLabel();
            Label endWhileLabel = _il.DefineLabel();

            _il.MarkLabel(loopConditionLabel);
            condition.Action.Invoke(ILGetValueMode.ByValue);
            _il.Emit(not ? OpCodes.Brtrue : OpCodes.Brfalse, endWhileLabel);

            iterationBlock();

            _il.Emit(OpCodes.Br, loopConditionLabel);
            _il.MarkLabel(endWhileLabel);
        }

        public void Switch(IILValue<string> value, Action? defaultBlock, params ILSwitchCase<string>[] cases)
        {
            SwitchString(value.Typeless, defaultBlock, cases);
        }

        /// <summary>
        /// Unlike the string overload, zero cases throws even when a default is given; with six or
        /// more cases, duplicate constants make ToDictionary in Switch_Hash throw.
        /// </summary>
        public void Switch(IILValue<int> value, Action? defaultBlock, params ILSwitchCase<int>[] cases)
        {
            if (cases.Length == 0)
                throw new ArgumentException("At least one case is required");

            var sortedCases = cases
                .Select(c => new SwitchCase
                {
                    Key = c.Constant,
                    Block = c.Block,
                })
                .ToList();

            Label doneLabel = _il.DefineLabel();

            if (cases.Length > 5)
            {
                LocalBuilder local = _il.DeclareLocal(typeof(int));
                _il.SetLocal(local, value);
                Switch_Hash(local, sortedCases, doneLabel, out _);
            }
            else
            {
                SwitchValue_Ifs(value, cases, doneLabel, out _);
            }

            // Reached only by unmatched values; matched non-returning cases branch past it to
            // doneLabel.
            defaultBlock?.Invoke();
            // The return state of the cases and the default is discarded, so this switch never
            // marks the method as returned.
            Returned = false;

            _il.MarkLabel(doneLabel);
        }

        public void Throw(IILValue<Exception> exception)
        {
            exception.Action.Invoke(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Throw);
			// Marks the path as ended so enclosing switch emitters add no branch after it.
			Returned = true;
		}

		public void Rethrow()
        {
            _il.Emit(OpCodes.Rethrow);
			Returned = true;
		}

		public class Local<T>
		{
			internal readonly FieldBuilder FieldBuilder;
			public Local(FieldBuilder fieldBuilder)
			{
				FieldBuilder = fieldBuilder;
			}
		}
    }
}
