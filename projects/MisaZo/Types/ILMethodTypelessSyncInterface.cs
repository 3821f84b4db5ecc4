/*
 * Runs the typeless statement emitters against an existing typed method, forwarding the generator,
 * return type, Returned flag and try/catch return bookkeeping to it. Both objects therefore write
 * one body and share one state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;

namespace MisaZo.Types
{
    public class ILMethodTypelessSyncInterface : ILMethodTypelessSyncBase
    {
        private readonly ILMethodTypedBase _ilMethod;

        public override ILGenerator IL => _il;

        internal ILMethodTypelessSyncInterface(ILMethodTypedBase ilMethod)
        {
            _ilMethod = ilMethod;
            // Sharing the typed method's generator makes emitted code land in the same body.
            _il       = ilMethod._il;
        }

        protected override Type? ReturnType => _ilMethod.ReturnType;

        /// <summary>
        /// The flag lives on the typed method, so returns emitted through either object are seen by
        /// both.
        /// </summary>
        protected override bool Returned
        {
            get => _ilMethod._returned;
            set => _ilMethod._returned = value;
        }

        protected override void CreateTryCatchReturn() => _ilMethod.CreateTryCatchReturn();

        protected override void EndTryCatch() => _ilMethod.EndTryCatch();

        protected internal override bool GetTryCatchLocalAndLabel(out LocalBuilder? returnValueLocal,
            [NotNullWhen(true)] out Label? returnLabel) =>
            _ilMethod.GetTryCatchLocalAndLabel(out returnValueLocal, out returnLabel);

        protected internal override void CheckTryCatchReturn() => _ilMethod.CheckTryCatchReturn();

        protected internal override void Finish() => _ilMethod.Finish();
    }
}
