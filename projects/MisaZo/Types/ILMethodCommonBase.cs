/*
 * Emits IL for switch statements over string and int values and tracks whether every branch ends
 * by returning or throwing. With up to five cases, SwitchString emits a chain of string.Equals
 * tests. With more cases, it emits a binary search over hash codes through Switch_Hash and its
 * recursive helpers. Each case block runs inside CheckIfReturned, which uses the shared Returned
 * flag to learn whether that block ended control flow. Unmatched values fall through to the
 * default block, and Returned is set only when every case and a default all returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using MisaZo.Enums;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public abstract class ILMethodCommonBase
	{
        /// <summary>
        /// Generator that every emitter here writes into; labels and locals defined by one emitter
        /// belong to it.
        /// </summary>
        public abstract ILGenerator IL { get; }
		/// <summary>
		/// Set by emitters once the current path has ended; CheckIfReturned saves, clears and
		/// restores it around each block.
		/// </summary>
		protected abstract bool Returned { get; set; }

        protected internal abstract bool GetTryCatchLocalAndLabel(out LocalBuilder returnValueLocal, [NotNullWhen (returnValue: true)] out Label? returnLabel);
        protected internal abstract void CheckTryCatchReturn ();
		protected internal abstract void Finish ();

        protected void SwitchString(
			IILValue value,
			Action? defaultBlock,
			ILSwitchCase<string>[] cases)
        {
            int length = cases.Length;
            // Zero cases are accepted when a default block exists; only having neither throws.
            int defaultBlockCount = defaultBlock is null ? 0 : 1;
            if (length + defaultBlockCount == 0)
                throw new ArgumentException("At least one case is required");

            // Key is the constant's hash code computed at emit time, compared in the hashed path
            // against the hash the emitted code computes from the runtime value.
            List<SwitchCase> sortedCases = cases
				.Select(c => new SwitchCase
				{
					Key = c.Constant.GetHashCode(),
					Block = c.Block,
				})
				.ToList();
                
			Label doneLabel = IL.DefineLabel();

            bool allReturned;
            // Six or more cases: the value's hash is stored once in a local and found by binary
            // search; fewer cases reload the value for each test.
            if (cases.Length > 5)
			{
                LocalBuilder hash = IL.DeclareLocal(typeof(int));
                value.Action.Invoke(ILGetValueMode.ByValue);
                IL.Emit(OpCodes.Callvirt, Info.Of<string>().Method(_ => _.GetHashCode()));
                IL.WriteSetLocal(hash);
                Switch_Hash(hash, sortedCases, doneLabel, out allReturned);
            }
			else
			{
				SwitchString_Ifs(value, cases, doneLabel, out allReturned);
			}

            if (defaultBlock is not null)
			{
                // Emitted after the dispatch, so a failed hash lookup and a fall-through past the
                // last mismatched test both land here.
                bool defaultReturned = CheckIfReturned(defaultBlock);
                allReturned &= defaultReturned;
            }
            else
            {
                // Without a default an unmatched value runs on past the switch, so the switch
                // cannot count as returned.
                allReturned = false;
            }

            // Target of non-returning case blocks, marked after the default so they skip it.
            IL.MarkLabel(doneLabel);

            if (allReturned)
				Returned = true;
		}

		protected class SwitchCase
		{
			public int Key;
			public Action Block;
        }

        protected void Switch_Hash(
            LocalBuilder keyLocal,
            List<SwitchCase> cases,
            Label doneLabel,
            out bool allReturned)
		{
            // Unmatched keys branch to endLabel, marked last, so they continue into whatever the
            // caller emits next.
            Label endLabel = IL.DefineLabel();
            Label entryPointLabel = IL.DefineLabel();

            // The tree's tests are emitted before the root label exists, so this branch jumps over
            // them to a trampoline that branches to the root.
            IL.Emit(OpCodes.Br, entryPointLabel);
			// Sorted ascending so the signed Bgt tests split ranges correctly; ToDictionary throws
			// on duplicate keys, so two equal constants or string hashes are rejected.
			List<SwitchCase> sortedCases = cases.OrderBy(x => x.Key).ToList();
            var cache = sortedCases.ToDictionary(x => x.Key);
			// Starts true and is cleared by any leaf whose block does not end control flow.
			allReturned = true;
            var entryPoint = Switch_Hash_Recursive(
                doneLabel,
                endLabel,
                sortedCases,
                keyLocal,
                0,
                sortedCases.Count - 1,
                ref allReturned);
            IL.MarkLabel(entryPointLabel);
            IL.Emit(OpCodes.Br, entryPoint);

            IL.MarkLabel(endLabel);
		}

        /// <summary>
        /// Returns the entry label of the subtree for sortedCases[start..end]: a single index
        /// becomes an equality leaf, a wider range a comparison node.
        /// </summary>
        protected Label Switch_Hash_Recursive(
            Label doneLabel,
            Label notFoundLabel,
            List<SwitchCase> sortedCases,
            LocalBuilder keyLocal,
            int start,
            int end,
            ref bool allReturned)
		{
			Label label = IL.DefineLabel();
			if (start == end)
			{
				Switch_Hash_Recursive_Case(doneLabel, notFoundLabel, sortedCases, keyLocal, start, label, ref allReturned);
			}
			else
			{
				Switch_Hash_Recursive_Range(doneLabel, notFoundLabel , sortedCases, keyLocal, start, end, label, ref allReturned);
			}
			return label;
		}

        protected void Switch_Hash_Recursive_Case(
            Label doneLabel,
            Label notFoundLabel,
            List<SwitchCase> sortedCases,
            LocalBuilder keyLocal,
            int index,
            Label label,
            ref bool allReturned)
        {
            // Leaf: a key equal to this constant runs the block; any other key jumps to
            // notFoundLabel.
            IL.MarkLabel(label);
            IL.Emit(OpCodes.Ldloc, keyLocal);
            IL.Emit(OpCodes.Ldc_I4, sortedCases[index].Key);
            IL.Emit(OpCodes.Ceq);
            IL.Emit(OpCodes.Brfalse, notFoundLabel);
			bool returned = CheckIfReturned(sortedCases[index].Block);
			// A block that returned or threw needs no branch; any other block jumps to doneLabel
			// to skip the default.
			if (!returned)
			{
				allReturned = false;
                IL.Emit(OpCodes.Br, doneLabel);
			}
        }

        protected void Switch_Hash_Recursive_Range(
            Label doneLabel,
            Label notFoundLabel,
            List<SwitchCase> sortedCases,
            LocalBuilder keyLocal,
            int start,
            int end,
            Label label,
            ref bool allReturned)
        {
            // Example: indexes 0..4 give mid 2; keys above sortedCases[2].Key go to 3..4, the rest
            // to 0..2, which splits again at mid 1.
            int mid = (start + end) / 2;
            // Children are emitted first, so this node's test follows their code and is reached
            // only by branching to label.
            Label smallerSubset = Switch_Hash_Recursive(doneLabel, notFoundLabel, sortedCases, keyLocal, start, mid, ref allReturned);
            Label largerSubset = Switch_Hash_Recursive(doneLabel, notFoundLabel, sortedCases, keyLocal, mid + 1, end, ref allReturned);
            IL.MarkLabel(label);
            IL.Emit(OpCodes.Ldloc, keyLocal);
            IL.Emit(OpCodes.Ldc_I4, sortedCases[mid].Key);
            IL.Emit(OpCodes.Bgt, largerSubset);
            IL.Emit(OpCodes.Br, smallerSubset);
        }

        /// <summary>
        /// Each case reloads the value and compares it with the literal through static
        /// string.Equals; a mismatch jumps past that block to the next test.
        /// </summary>
        protected void SwitchString_Ifs(
            IILValue value,
            ILSwitchCase<string>[] cases,
            Label doneLabel,
            out bool allReturned)
        {
            allReturned = true;
            foreach (var @case in cases)
            {
                Label caseMismatchLabel = IL.DefineLabel();
                value.Action.Invoke(ILGetValueMode.ByValue);
                IL.Emit(OpCodes.Ldstr, @case.Constant);
                IL.Emit(OpCodes.Call, Info.OfMethod(() => string.Equals("", "")));
                IL.Emit(OpCodes.Brfalse, caseMismatchLabel);
                bool returned = CheckIfReturned(@case.Block);
                if (!returned)
                {
                    allReturned = false;
                    IL.Emit(OpCodes.Br, doneLabel);
                }
                IL.MarkLabel(caseMismatchLabel);
            }
        }

        /// <summary>
        /// Integer counterpart of SwitchString_Ifs using Ceq; any T other than int throws
        /// NotSupportedException when the first case is emitted.
        /// </summary>
        protected void SwitchValue_Ifs<T>(
            IILValue<T> value,
            ILSwitchCase<T>[] cases,
            Label doneLabel,
            out bool allReturned)
        {
            allReturned = true;
            foreach (var @case in cases)
            {
                Label caseMismatchLabel = IL.DefineLabel();
                value.Action.Invoke(ILGetValueMode.ByValue);
                if (typeof(T) == typeof(int))
                    IL.Emit(OpCodes.Ldc_I4, ((ILSwitchCase<int>)(object)@case).Constant);
                else
                    throw new NotSupportedException();
                IL.Emit(OpCodes.Ceq);
                IL.Emit(OpCodes.Brfalse, caseMismatchLabel);
                bool returned = CheckIfReturned(@case.Block);
                if (!returned)
                {
                    allReturned = false;
                    IL.Emit(OpCodes.Br, doneLabel);
                }
                IL.MarkLabel(caseMismatchLabel);
            }
        }

        /// <summary>
        /// Restoring the earlier flag keeps a nested block's return state from leaking into the
        /// enclosing one.
        /// </summary>
        protected bool CheckIfReturned(Action block)
        {
            bool wasReturnedBefore = Returned;
            Returned = false;
            block();
            bool returned = Returned;
            Returned = wasReturnedBefore;
            return returned;
        }
    }
}
