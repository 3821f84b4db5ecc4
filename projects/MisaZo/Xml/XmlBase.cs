/*
 * Holds the type-keyed state and the follow-up list that serialization contexts share. Disposing
 * runs the queued follow-ups, so deferred actions run only when the instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Xml {
    public abstract class XmlBase : IDisposable {
        protected readonly Dictionary<Type, object> _state = new Dictionary<Type, object>();
        protected readonly FollowUpList _followUpList = new FollowUpList();

        public class ContextBase {
            public readonly Dictionary<Type, object> State;
            public readonly FollowUpList FollowUpList;
            public readonly List<object> Stack = new List<object>();

            public ContextBase(Dictionary<Type, object> state, FollowUpList followUpList) {
                State = state;
                FollowUpList = followUpList;
            }

            public TState GetState<TState>() where TState : new() {
                // Creates the state object on the first request for its type and returns that same
                // object afterward.
                return (TState)State.GetByKeyOrAdd(typeof(TState), () => new TState());
            }

            public bool IsOnStack(object obj) {
                // Compares with == on object, which is reference equality, so a boxed value never
                // matches another box.
                return Stack.Any(x => x == obj);
            }
        }

        public void Dispose() {
            _followUpList.Perform();
        }
    }
}
