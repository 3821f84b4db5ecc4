/*
 * Keeps try/catch return bookkeeping on the method itself. The first try block defines one return
 * label and, for a non-void method, one local for the value; later returns store into that local
 * and leave to the label, and Finish emits the single epilogue there.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;

namespace MisaZo.Types
{
    public abstract class ILMethodTypelessSyncSelfBase : ILMethodTypelessSyncBase
    {
        /// <summary>
        /// Depth of open try blocks; GetTryCatchLocalAndLabel reports the label only while the
        /// depth is above zero.
        /// </summary>
        private int _tryCatchCounter = 0;
        private LocalBuilder? _returnValueLocal;
        private Label? _returnLabel;

        protected override void CreateTryCatchReturn()
        {
            // Created once and reused by all later try blocks, nested or not.
            if (!_returnLabel.HasValue)
            {
                _returnLabel = _il.DefineLabel();
                if (ReturnType != null)
                    _returnValueLocal = _il.DeclareLocal(ReturnType);
            }
            
            _tryCatchCounter++;
        }

        protected override void EndTryCatch()
        {
            _tryCatchCounter--;
        }

        protected internal override bool GetTryCatchLocalAndLabel(out LocalBuilder? returnValueLocal,
            [NotNullWhen(true)] out Label? returnLabel)
        {
            if (_returnLabel.HasValue && _tryCatchCounter > 0)
            {
                returnValueLocal = _returnValueLocal!;
                returnLabel      = _returnLabel!;
                return true;
            }
            else
            {
                returnValueLocal = null;
                returnLabel      = default;
                return false;
            }
        }

        protected internal override void Finish()
        {
            if (!Returned)
            {
                throw new Exception("No returns emitted.");
            }
            
            // Marks the epilogue, reloads the stored value for a non-void method and returns;
            // clearing both fields afterwards keeps a second Finish from marking the label again.
            if (_returnLabel.HasValue)
            {
                IL.MarkLabel(_returnLabel.Value);

                if (_returnValueLocal != null)
                    IL.WriteGetLocal(_returnValueLocal);
                IL.Emit(OpCodes.Ret);
            }
            
            _returnLabel      = default;
            _returnValueLocal = null;
        }

        protected internal override void CheckTryCatchReturn()
        {
            // Only the label's presence is checked, so once any try block exists, later returns
            // outside it also store the value and leave to the epilogue.
            if (_returnLabel.HasValue)
            {
                if(_returnValueLocal != null)
                    _il.WriteSetLocal(_returnValueLocal);
                _il.Emit(OpCodes.Leave, _returnLabel.Value);
            }
            else
            {
                _il.Emit(OpCodes.Ret);
            }
            Returned = true;
        }
    }
}
