/*
 * Adds structured control flow, locals, exception handling, lock and using on top of a raw
 * ILGenerator. Operands are IILValue wrappers whose Action emits their load when invoked, and
 * nested bodies are Action callbacks run in place, so the IL comes out in the same order as the
 * calls. The Returned flag records whether the current path has ended, and Finish depends on it.
 * Returns go through CheckTryCatchReturn, which a subclass implements so that a return after a try
 * block has been opened leaves to a shared epilogue instead of emitting ret.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using MisaZo.Enums;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public abstract class ILMethodTypelessSyncBase : ILMethodTypelessBase
    {
        #region Declaring/getting local variables
        public LocalBuilder DeclareLocal(Type type)
        {
            // Locals need a closed type, so an open definition such as List<> is rejected.
            if(type.IsGenericTypeDefinition)
                throw new Exception("Cannot declare a local of a type which is a generic definition.");
            
            return _il.DeclareLocal(type);
        }

        public LocalBuilder DeclareLocal(ILType type) => DeclareLocal(type.Builder);

        public IILValue GetLocal(LocalBuilder localBuilder) => _il.GetLocal(localBuilder);
        public void SetLocal(LocalBuilder localBuilder, IILValue value) => _il.SetLocal(localBuilder, value);
        #endregion

        #region Statements
        /// <summary>
        /// The condition is loaded by value and branches past the then block when it is false, or
        /// when it is true if not is set; the jump over the else block is emitted only when
        /// CheckIfReturned reports false for the then block.
        /// </summary>
        public void If(IILValue condition, bool not, Action thenBlock, Action? elseBlock = null)
        {
            var endThenElse = _il.DefineLabel();
            Label endIf = default;
            ((ILValue)condition).Action!(ILGetValueMode.ByValue);
            _il.Emit(not ? OpCodes.Brtrue : OpCodes.Brfalse, endThenElse);
            var thenReturned = true;
            
            var thenElseBlockReturned = CheckIfReturned(thenBlock);
            if (!thenElseBlockReturned)
            {
                thenReturned = false;
                if (elseBlock != null)
                {
                    // jump over the Else block
                    endIf = _il.DefineLabel();
                    _il.Emit(OpCodes.Br, endIf);
                }
            }

            _il.MarkLabel(endThenElse);
            
            if (elseBlock != null)
            {
                var elseBlockReturned = CheckIfReturned(elseBlock);
                if (!elseBlockReturned)
                {
                    thenReturned = false;
                }
                
                // endIf was defined only in that same case, so it is marked only then.
                if (!thenElseBlockReturned)
                    _il.MarkLabel(endIf);
            }
            
            // The If counts as returned only when both branches end; without an else block the
            // false path falls through.
            if(thenReturned && elseBlock != null)
                Returned = true;
        }

        /// <summary>
        /// The condition is evaluated again at the top of each pass, and the body ends with a jump
        /// back to it; While itself does not set Returned.
        /// </summary>
        public void While(IILValue condition, bool not, Action iterationBlock)
        {
            var endWhile = _il.DefineLabel();
            var startWhile = _il.DefineLabel();
            _il.MarkLabel(startWhile);

            ((ILValue)condition).Action!(ILGetValueMode.ByValue);
            _il.Emit(not ? OpCodes.Brtrue : OpCodes.Brfalse, endWhile);
            
            iterationBlock();
            _il.Emit(OpCodes.Br, startWhile);
            _il.MarkLabel(endWhile);
        }

        public void ForEach(IILValue collection, Action<IILValue> iterationBlock)
        {
            var type = collection.Type;
            
            // The collection's own type is checked before its interfaces; for a List<int> this
            // finds IEnumerable<int>, giving an IEnumerator<int> local and an int item, while a
            // type with no generic form falls back to IEnumerable with object items.
            var genericEnumerableType = new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(i => typeof(IEnumerable<>).IsGenericDefinitionOf(i));

            if (genericEnumerableType == null)
                genericEnumerableType = typeof(IEnumerable);
            
            var getEnumeratorInfo = genericEnumerableType.GetMethodsCached().First(m => m.Name == nameof(IEnumerable<int>.GetEnumerator));
            var enumeratorType = getEnumeratorInfo.ReturnType;
            var enumeratorLocal = DeclareLocal(enumeratorType);
            
            // MoveNext is taken from non-generic IEnumerator, which declares it for both
            // enumerator kinds.
            var moveNextMethod = Info.Of<IEnumerator>().Method(_ => _.MoveNext());
            var currentProperty = enumeratorType.GetPropertiesCached().First(m => m.Name == nameof(IEnumerator<int>.Current));
            var itemType = currentProperty.PropertyType;
            var itemLocal = DeclareLocal(itemType);
            var disposeMethod = Info.Of<IDisposable>().Method(_ => _.Dispose());

            SetLocal(enumeratorLocal, CallInstanceReturn(collection, getEnumeratorInfo));
            TryCatch(() =>
            {
                While(CallInstanceReturn(GetLocal(enumeratorLocal), moveNextMethod), false, () =>
                {
                    SetLocal(itemLocal, GetProperty(GetLocal(enumeratorLocal), currentProperty));
                    iterationBlock(GetLocal(itemLocal));
                });
            }, finallyBlock: () =>
            {
                // Dispose is emitted only when the enumerator type implements IDisposable, which
                // IEnumerator<T> does and plain IEnumerator does not.
                if (typeof(IDisposable).IsAssignableFrom(enumeratorType))
                    CallInstanceVoid(GetLocal(enumeratorLocal), disposeMethod);
            });
        }

        /// <summary>
        /// The value must match the declared return type, and a void method must get none; after
        /// the load, CheckTryCatchReturn either emits ret or stores the value and leaves to the
        /// shared epilogue.
        /// </summary>
        public void Return(IILValue? value = null)
        {
            if (ReturnType != null)
            {
                if (value != null)
                    _il.VerifyType(value, ReturnType, "Invalid return value type");
                else
                {
                    throw new ArgumentException("Cannot return without a value from a method with a return type.");
                }
            }
            else
            {
                if (value != null)
                    throw new ArgumentException("Cannot return a value from a void method.");
            }

            if (value != null)
            {
                ((ILValue)value).Action!(ILGetValueMode.ByValue);
            }

            CheckTryCatchReturn();
        }
        
        public void Switch(IILValue value, Action defaultBlock, params ILSwitchCase<string>[] cases)
        {
            _il.VerifyType(value, typeof(string), "Switch input value has to be a string");
            SwitchString(value, defaultBlock, cases);
        }

        public void Throw(Type exceptionType, params IILValue[] parameters) => Throw(New(exceptionType, parameters));

        public void Throw(IILValue exception)
        {
            _il.VerifyType(exception, typeof(Exception), "Value has to be an Exception");
            ((ILValue)exception).Action!(ILGetValueMode.ByValue);
            _il.Emit(OpCodes.Throw);
            // A throw ends the path, so it counts as a return for Finish.
            Returned = true;
        }

        public void Rethrow()
        {
            // Rethrow is valid IL only inside a catch handler.
            _il.Emit(OpCodes.Rethrow);
            Returned = true;
        }

        public void TryCatch(Action tryBlock, (Type type, bool catchWithLocal, Action<LocalBuilder?> action)[]? catches = null, Action? typelessCatchBlock = null, Action? finallyBlock = null)
        {
            // Opening the return bookkeeping before the block makes any Return inside it use
            // leave, since ret is not allowed inside a protected region.
            CreateTryCatchReturn();
            _il.BeginExceptionBlock();

            tryBlock();

            foreach (var (type, catchWithLocal, action) in catches ?? Array.Empty<(Type, bool, Action<LocalBuilder?>)>())
            {
                _il.BeginCatchBlock(type);

                LocalBuilder? local = null;
                // On entry to a handler the exception is on the stack, so it is either stored into
                // a new local of the catch type or popped.
                if (catchWithLocal)
                {
                    local = _il.DeclareLocal(type);
                    _il.Emit(OpCodes.Stloc, local);
                }
                else
                    _il.Emit(OpCodes.Pop);

                action(local);
            }

            if (typelessCatchBlock != null)
            {
                // Catching object also catches thrown values that are not Exception instances.
                _il.BeginCatchBlock(typeof(object));
                typelessCatchBlock();
            }

            if (finallyBlock != null)
            {
                _il.BeginFinallyBlock();
                finallyBlock();
            }

            _il.EndExceptionBlock();
            EndTryCatch();
        }

        public void Lock(IILValue locker, Action block)
        {
            TryCatch(() =>
            {
                // locker is emitted twice, so its load runs once for Enter and once for Exit.
                CallStaticVoid(
                    Info.OfMethod(() => Monitor.Enter(default(object) /* gets the correct overload*/)),
                    new[] { locker });
            
                block();
            }, finallyBlock: () =>
            {
                CallStaticVoid(Info.OfMethod(() => Monitor.Exit(default(object) /* gets the correct overload*/)),
                    new[] { locker });
            });
        }

        public void Using(LocalBuilder local, IILValue disposable, Action block)
        {
            // The disposable is stored before the try so that the finally calls Dispose on that
            // same value.
            SetLocal(local, disposable);
            TryCatch(() =>
            {
                block();
            }, finallyBlock: () =>
            {
                CallInstanceVoid(GetLocal(local), Info.Of<IDisposable>().Method(_ => _.Dispose()));
            });
        }
        #endregion
    }
}
