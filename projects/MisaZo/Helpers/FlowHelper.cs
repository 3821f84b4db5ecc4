using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MisaZo.Comparers;
using MisaZo.Delegates;
using MisaZo.Enums;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Helpers {
    /// <summary>
    /// Holds reflection-based dispatch, lazy field initialisation, lock helpers, retry loops and
    /// small control-flow utilities shared across the program.
    /// </summary>
    public static class FlowHelper {
        /// <summary>Uses reflection to find and call a method for a particular enum value, uses defaultMethod if the method is not found: if the name is "MyMethod", and the namePrefix is "MyMethod_", then the name of the called method will be "MyMethod_CaseName".</summary>
        public static void CallEnumMethod<TObject, TEnum, TDelegate>(TObject obj, string namePrefix, TEnum enumValue, Action<TDelegate> action, TDelegate defaultMethod = default)
            where TObject : class
            where TEnum : struct
            where TDelegate : Delegate
        {
            // Method lookups are cached per prefix and shared by all instances, but the delegate
            // dictionaries are cached per instance (compared by reference) and per prefix, because
            // each delegate is bound to that instance.
            var actionDictionary = EnumMethods<TObject, TEnum, TDelegate>._actionDictionariesByInstanceAndPrefix.GetByKeyOrAdd(obj).GetByKeyOrDefault(namePrefix);
            var save = actionDictionary == null;
            CallEnumMethod(obj, namePrefix, enumValue, action, ref actionDictionary, defaultMethod);
            if (save) {
                // Stored only when it was built in this call, so later calls with the same
                // instance and prefix reuse the bound delegates.
                EnumMethods<TObject, TEnum, TDelegate>._actionDictionariesByInstanceAndPrefix[obj][namePrefix] = actionDictionary!;
            }
        }
        
        /// <summary>Uses reflection to find and call a method for a particular enum value, uses defaultMethod if the method is not found: if the name is "MyMethod", and the namePrefix is "MyMethod_", then the name of the called method will be "MyMethod_CaseName".</summary>
        public static void CallEnumMethod<TObject, TEnum, TDelegate>(TObject obj, string namePrefix, TEnum enumValue, Action<TDelegate> action, ref Dictionary<TEnum, TDelegate>? actionDictionary, TDelegate defaultMethod = default)
            where TObject : class
            where TEnum : struct
            where TDelegate : Delegate
        {
            // Looks only at non-public instance methods named prefix plus the enum value's text,
            // so a public handler is never found. A missing name gives null, and overloads sharing
            // a name make GetMethod throw AmbiguousMatchException.
            var methodsByEnum = FlowHelper.EnumMethods<TObject, TEnum, TDelegate>._methodsByPrefixAndEnum.GetByKeyOrAdd(namePrefix, () => EnumMisc<TEnum>.Values.ToDictionary(x => x, x => typeof(TObject).GetMethod($"{namePrefix}{x}", BindingFlags.Instance | BindingFlags.NonPublic)));
            if (actionDictionary == null) {
                var actionDictionaryTemp = new Dictionary<TEnum, TDelegate>();
                foreach (var kvp in methodsByEnum) {
                    // CreateDelegate throws if the found method's signature does not match
                    // TDelegate. Missing handlers map to defaultMethod, which may be the default
                    // and is passed to action as is.
                    if (kvp.Value != null) actionDictionaryTemp[kvp.Key] = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), obj, kvp.Value!);
                    else                   actionDictionaryTemp[kvp.Key] = defaultMethod;
                }
                actionDictionary = actionDictionaryTemp;
            }
            // An enumValue outside the keys built from EnumMisc<TEnum>.Values throws
            // KeyNotFoundException here.
            action.Invoke(actionDictionary[enumValue]);
        }

        /// <summary>Uses reflection to find and call a method for a particular enum value, uses defaultMethod if the method is not found: if the name is "MyMethod", and the namePrefix is "MyMethod_", then the name of the called method will be "MyMethod_CaseName".</summary>
        public static async Task CallEnumMethodAsync<TObject, TEnum, TDelegate>(TObject obj, string namePrefix, TEnum enumValue, MisaZo.Delegates.ActionAsync<TDelegate> action, TDelegate defaultMethod = default)
            where TObject : class
            where TEnum : Enum
            where TDelegate : Delegate
        {
            var actionDictionary = EnumMethodsAsync<TObject, TEnum, TDelegate>._actionDictionariesByInstanceAndPrefix.GetByKeyOrAdd(obj).GetByKeyOrNull(namePrefix);
            var save = actionDictionary == null;
            // Async methods cannot take ref parameters, so the local is passed through getter and
            // setter closures instead.
            await CallEnumMethodAsync(obj, namePrefix, enumValue, action, Ref.Create(() => actionDictionary, x => { actionDictionary = x; }), defaultMethod);
            if (save) {
                EnumMethodsAsync<TObject, TEnum, TDelegate>._actionDictionariesByInstanceAndPrefix[obj][namePrefix] = actionDictionary!;
            }
        }
        
        /// <summary>Uses reflection to find and call a method for a particular enum value, uses defaultMethod if the method is not found: if the name is "MyMethod", and the namePrefix is "MyMethod_", then the name of the called method will be "MyMethod_CaseName".</summary>
        public static async Task CallEnumMethodAsync<TObject, TEnum, TDelegate>(TObject obj, string namePrefix, TEnum enumValue, MisaZo.Delegates.ActionAsync<TDelegate> action, Ref<Dictionary<TEnum, TDelegate>> actionDictionary, TDelegate defaultMethod = default)
            where TObject : class
            where TEnum : Enum
            where TDelegate : Delegate
        {
            // Same lookup as the synchronous overload, but in a separate cache keyed by the same
            // type arguments.
            var methodsByEnum = FlowHelper.EnumMethodsAsync<TObject, TEnum, TDelegate>._methodsByPrefixAndEnum.GetByKeyOrAdd(namePrefix, () => EnumMisc<TEnum>.Values.ToDictionary(x => x, x => typeof(TObject).GetMethod($"{namePrefix}{x}", BindingFlags.Instance | BindingFlags.NonPublic)));
            if (actionDictionary.Value == null) {
                var actionDictionaryTemp = new Dictionary<TEnum, TDelegate>();
                foreach (var kvp in methodsByEnum) {
                    if (kvp.Value != null) actionDictionaryTemp[kvp.Key] = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), obj, kvp.Value!);
                    else                   actionDictionaryTemp[kvp.Key] = defaultMethod;
                }
                actionDictionary.Value = actionDictionaryTemp;
            }
            await action.Invoke(actionDictionary.Value[enumValue]);
        }

        /// <summary>Uses reflection to find and call a method via differing overloads: the runtime type of the argument determines the overload to call, if derived from TBaseArgument. The overload is determined at runtime, and is cached in a Dictionary for future calls.</summary>
        public static TResult CallSpecificOverload<TObject, TBaseArgument, TResult>(TObject obj, TBaseArgument argument)
        {
            // Unlike the enum caches, this cache uses the default equality of TObject, not
            // reference equality.
            var actionDictionary = SpecificOverloads<TObject, TBaseArgument, TResult>._actionDictionariesByInstance.GetByKeyOrDefault(obj);
            var save = actionDictionary == null;
            try {
                return CallSpecificOverload(obj, argument, ref actionDictionary);
            }
            finally {
                if (save) {
                    // Runs in finally, so the dictionary is stored even when the chosen overload
                    // throws.
                    SpecificOverloads<TObject, TBaseArgument, TResult>._actionDictionariesByInstance[obj] = actionDictionary!;
                }
            }
        }

        /// <summary>Uses reflection to find and call a method via differing overloads: the runtime type of the argument determines the overload to call, if derived from TBaseArgument. The overload is determined at runtime, and is cached in a Dictionary for future calls.</summary>
        public static TResult CallSpecificOverload<TObject, TBaseArgument, TResult>(TObject obj, TBaseArgument argument, ref Dictionary<Type, Func<TBaseArgument, TResult>>? actionDictionary)
        {
            // Builds the overload table once per TObject, TBaseArgument and TResult combination;
            // the condition is checked again under the lock, so concurrent first calls build it
            // once.
            LockableIf(
                () => SpecificOverloads<TObject, TBaseArgument, TResult>._methodsByType == null,
                SpecificOverloads<TObject, TBaseArgument, TResult>._methodsByTypeLocker,
                () => {
                    // Keeps non-public instance methods with one parameter assignable to
                    // TBaseArgument, keyed by that parameter type. Two such methods with the same
                    // parameter type make ToDictionary throw ArgumentException.
                    SpecificOverloads<TObject, TBaseArgument, TResult>._methodsByType = typeof(TObject).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.GetParameters().Length == 1 && typeof(TBaseArgument).IsAssignableFrom(m.GetParameters()[0].ParameterType)).ToDictionary(x => x.GetParameters()[0].ParameterType);
                }
            );
            
            if (actionDictionary == null) {
                actionDictionary = SpecificOverloads<TObject, TBaseArgument, TResult>._methodsByType.ToDictionary(
                    kvp => kvp.Key,
                    kvp => {
                        // The concrete parameter type is only known at runtime, so Create is
                        // reached through MakeGenericType to wrap a Func of that type as a Func of
                        // TBaseArgument.
                        var method = typeof(FlowHelper.SpecificOverloads<,,,>).MakeGenericType(typeof(TObject), kvp.Value.GetParameters()[0].ParameterType, typeof(TBaseArgument), typeof(TResult)).GetMethod(nameof(FlowHelper.SpecificOverloads<object, object, object, object>.Create));
                        // Binds the method to obj; its return type must be compatible with TResult
                        // or CreateDelegate throws.
                        var parameters = new[] { Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(kvp.Key, typeof(TResult)), obj, kvp.Value) };
                        return (Func<TBaseArgument, TResult>)method.Invoke(null, parameters);
                    });
            }
            // Matches the exact runtime type only: a subclass with no overload of its own throws
            // KeyNotFoundException, and a null argument fails at GetType.
            return actionDictionary[argument.GetType()](argument);
        }

        /// <summary>Initializes a field using getValue if it is null, even when multiple threads call it at the same time.</summary>
        public static void EnsureFieldLockable<T>([NotNull] ref T field, object locker, Func<T> getValue)
            where T : class
        {
            // Double-checked: getValue runs at most once while every caller uses the same locker,
            // unless it returns null, in which case the next caller runs it again.
            if (field == null) {
                lock (locker) {
                    if (field == null) {
                        field = getValue();
                    }
                }
            }
        }

        /// <summary>
        /// <p>Calls iteration with a sequence of arrays, each of which is formed of one element from each of the enumerables.</p>
        /// <p>If an enumerable doesn't have any elements left, its element in the array is set to the default value, and enumerableEnded is called with the given enumerable's index; if enumerableEnded returns false, the other enumerables that ended in the same step are not reported.</p>
        /// <p>If iteration returns false, the iteration ends.</p>
        /// <p>After all enumerables have ended, iteration ends.</p>
        /// </summary>
        public static void EnumerateMultiple<T>(IEnumerable<T>[] enumerables, Func<T[], bool> iteration, Func<int, bool> enumerableEnded)
        {
            // With an empty array nothing ever finishes, so only iteration returning false ends
            // the loop.
            var numEnumerables = enumerables.Length;
            var enumerators = new IEnumerator<T>[numEnumerables];
            for (int i = 0; i < numEnumerables; i++) enumerators[i] = enumerables[i].GetEnumerator();

            var result = new T[numEnumerables];
            var finished = new bool[numEnumerables];
            var tempFinishedIndices = new List<int>();
            while (true) {
                for (int i = 0; i < numEnumerables; i++) {
                    if (finished[i]) continue;
                    if (enumerators[i].MoveNext()) {
                        result[i] = enumerators[i].Current;
                    }
                    else {
                        // An ended enumerable keeps yielding the default in its slot while the
                        // others continue, e.g. lengths 1 and 3 give [a0,b0], [default,b1],
                        // [default,b2].
                        result[i] = default!;
                        finished[i] = true;
                        tempFinishedIndices!.Add(i);
                    }
                }
                if (tempFinishedIndices!.Count > 0) {
                    // On the step where the last enumerables end, neither enumerableEnded nor
                    // iteration is called for that step.
                    if (finished.All(b => b)) return;
                    foreach (var index in tempFinishedIndices) {
                        if (!enumerableEnded(index)) break;
                    }
                    // Cleared even after an early break, so skipped indices are never reported
                    // later.
                    tempFinishedIndices!.Clear();
                }
                if (!iteration(result)) return;
            }
            
        }

        /// <summary>
        /// Gets an ascendent (direct or indirect parent) as defined by getParent that matches the given predicate, or the startNode if that matches the predicate first. Returns <see langword="null"/> if one can't be found.
        /// </summary>
        public static T? GetAscendantOrSelf<T>(T startNode, Func<T, T?> getParent, Func<T, bool> predicate)
            where T : class
        {
            if (predicate(startNode)) return startNode;
            return GetAscendant(startNode, getParent, predicate);
        }

        /// <summary>
        /// Gets an ascendent (parent) as defined by getParent that matches the given predicate. Returns <see langword="null"/> if one can't be found.
        /// </summary>
        public static T? GetAscendant<T>(T startNode, Func<T, T?> getParent, Func<T, bool> predicate)
            where T : class
        {
            // startNode itself is never tested; the search starts at its parent and returns null
            // when getParent returns null.
            var ret = startNode;
            while((ret = getParent(ret)) != null && !predicate(ret));
            return ret;
        }

        /// <summary>
        /// Gets an ascendent (direct or indirect parent) as defined by getParent that can be cast to TResult. Returns <see langword="null"/> if one can't be found.
        /// </summary>
        public static TResult? GetAscendant<TBase, TResult>(TBase startNode, Func<TBase, TBase?> getParent)
            where TBase : class
            where TResult : class
        {
            return GetAscendant(startNode, getParent, x => x is TResult) as TResult;
        }
        
        /// <summary>Gets a field value, initializes the value using getValue if not done already</summary>
        public static T GetField<T>(ref T field, Func<T> getValue)
        {
            // A field holding its type's default, e.g. 0 for int, counts as unset, so getValue
            // runs on every call while it returns the default.
            if (Equals(field, default(T))) {
                field = getValue();
            }
            return field;
        }
        
        /// <summary>Gets a field value, initializes the value using getValue and returns it when first called, even when multiple threads call it at the same time.</summary>
        public static T GetFieldLockable<T>(ref T field, object locker, Func<T> getValue)
            where T : class
        {
            EnsureFieldLockable(ref field, locker, getValue);
            return field;
        }
        
        /// <summary>
        /// Creates and stores a new T when the field holds its default. The field is assigned only
        /// after initialize returns, so if initialize throws the field stays unset and the next
        /// call tries again.
        /// </summary>
        public static T GetInitialized<T>(ref T field, Action<T>? initialize = null)
            where T : new()
        {
            if (Equals(field, default(T))) {
                var newValue = new T();
                initialize?.Invoke(newValue);
                field = newValue;
            }
            return field;
        }

        /// <summary>Conditional logic operation.</summary>
        public static bool If(params Tuple<LogicalOperator, Func<bool>>[] conditions)
        {
            // Starts true when there are no Or terms, false otherwise. Or terms are combined first
            // and And terms after, whatever their order, e.g. [Or a, And c, Or b] gives (a || b)
            // && c.
            var ret = !conditions.Any(t => t.Item1 == LogicalOperator.Or);
            foreach (var (item1, item2) in conditions) {
                if (item1 == LogicalOperator.Or) {
                    // Short-circuits: once ret is true, later Or functions are not called;
                    // likewise false skips later And functions.
                    ret = ret || item2();
                }
            }

            foreach (var (item1, item2) in conditions) {
                if (item1 == LogicalOperator.And) {
                    ret = ret && item2();
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Checks condition outside and again inside the lock, so condition may run twice.
        /// thenAction and elseAction run under the lock; the Unlocked variants run after it is
        /// released.
        /// </summary>
        public static void LockableIf(
            Func<bool> condition,
            object lockableObject,
            Action? thenAction,
            Action? elseAction = null,
            Action? thenActionUnlocked = null,
            Action? elseActionUnlocked = null
        ) {
            if (condition()) {
                bool thenPerformed = false;
                lock (lockableObject) {
                    if (condition()) {
                        thenPerformed = true;
                        thenAction?.Invoke();
                    }
                    else {
                        elseAction?.Invoke();
                    }
                }
                if (thenPerformed) {
                    thenActionUnlocked?.Invoke();
                }
                else {
                    elseActionUnlocked?.Invoke();
                }
            }
            else {
                // The lock is taken on this path only when there is an elseAction to run.
                if (elseAction != null) {
                    lock (lockableObject) {
                        elseAction();
                    }
                }
                elseActionUnlocked?.Invoke();
            }
        }

        /// <summary>Gets the larger of the two values.</summary>
        public static T Max<T>(T x, T y)
            where T : IComparable<T> => x.CompareTo(y) > 0 ? x : y;

        /// <summary>Gets the smaller of the two values.</summary>
        public static T Min<T>(T x, T y)
            where T : IComparable<T> => x.CompareTo(y) < 0 ? x : y;

        /// <summary>
        /// <requires name="order">The order to perform the actions in.</requires>
        /// <requires name="first">The action to perform first.</requires>
        /// <requires name="second">The action to perform second.</requires>
        /// Performs the given actions in the given order.
        /// </summary>
        public static void PerformActions(ActionsOrder order, Action first, Action second)
        {
            switch (order) {
                case ActionsOrder.None:
                    break;
                case ActionsOrder.FirstOnly:
                    first();
                    break;
                case ActionsOrder.SecondOnly:
                    second();
                    break;
                case ActionsOrder.FirstThenSecond:
                    first();
                    second();
                    break;
                case ActionsOrder.SecondThenFirst:
                    second();
                    first();
                    break;
            }
        }
        
        public static void PerformActionsForTokens<TToken, TArgument>(IList<TokenAndAction<TToken, TArgument>> tokensAndActions, IEnumerable<TToken> tokens, TArgument argument)
        {
            // curr never moves back, so tokensAndActions must be in the same order as the sorted
            // tokens, and every token must appear in it. A repeated token runs the same action
            // again.
            int curr = 0;
            foreach (var token in tokens.OrderBy(t => t)) {
                // Assumes that the actions are sorted by priority, and that tokens are requested in the same order.
                // This is a form of optimisation because we won't have too many containing actions.
                while(!Equals(token, tokensAndActions[curr].Token)) curr++;
                tokensAndActions[curr].Action(argument);
            }
        }
        
        public static TResult PerformActionWithResult<TResult>(Action<Action> method, Func<TResult> action)
        {
            // Stays default if method never invokes the callback; if invoked several times, the
            // last result wins.
            var res = default(TResult);
            method(() => res = action());
            return res!;
        }

        public static TResult PerformActionWithResult<TArg0, TResult>(Action<Action<TArg0>> method, Func<TArg0, TResult> action)
        {
            var res = default(TResult);
            method(arg0 => res = action(arg0));
            return res!;
        }
        
        /// <summary>
        /// No cap on attempts: it retries until action succeeds or tryAgainOnError returns false.
        /// The count passed is 1 on the first failure.
        /// </summary>
        public static bool PerformUnreliableAction(Action action, Func<int, Exception, bool> tryAgainOnError)
        {
            int numTries = 0;
            while (true) {
                try {
                    action();
                    return true;
                }
                catch (Exception e) {
                    numTries++;
                    if (!tryAgainOnError(numTries, e)) return false;
                }
            }
        }
        
        /// <summary>
        /// maxNumTries counts all attempts, e.g. 3 allows three calls with tryAgainOnError
        /// consulted after the first two failures only. A value of 1 or less rethrows the first
        /// exception unasked. The bare throw keeps the original stack trace.
        /// </summary>
        public static void PerformUnreliableAction2(int maxNumTries, Action action, Func<Exception, bool> tryAgainOnError)
        {
            int numTries = 0;
            while (true) {
                try {
                    action();
                    return;
                }
                catch (Exception e) {
                    numTries++;
                    if (numTries >= maxNumTries) throw;
                    if (!tryAgainOnError(e)) throw;
                }
            }
        }

        /// <summary>
        /// Checks if a variable is different to a new value, sets the variable's value, and calls an action if a change was performed. This is especially useful for getter/setters, that need to call an action after value change.
        /// </summary>
        public static void SetValueAndCallIfChanged<T>(ref T variable, T value, Action valueChanged)
        {
            // Compared before assigning, and the callback runs after the assignment, so it sees
            // the new value.
            var valueChanged2 = !Equals(variable, value);
            variable = value;
            if (valueChanged2) valueChanged();
        }

        /// <summary>Swaps two values.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Swap<T>(ref T x, ref T y)
        {
            (x, y) = (y, x);
        }

        /// <summary>Swaps two values using Ref.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Swap<T>(Ref<T> x, Ref<T> y)
        {
            // Each Value read and write goes through the Ref accessors.
            var t = x.Value;
            x.Value = y.Value;
            y.Value = t;
        }

        private static class EnumMethods<TObject, TEnum, TDelegate>
            where TObject : class
            where TEnum : struct
        {
            public static object _methodsByEnumLocker = new object();
            public static Dictionary<string, Dictionary<TEnum, MethodInfo>> _methodsByPrefixAndEnum = new();
            /// <summary>
            /// Reference equality keeps instances that override Equals from sharing bound
            /// delegates.
            /// </summary>
            public static readonly Dictionary<TObject, Dictionary<string, Dictionary<TEnum, TDelegate>>> _actionDictionariesByInstanceAndPrefix = new(new ReferenceEqualityComparer<TObject>());
        }
        
        private static class EnumMethodsAsync<TObject, TEnum, TDelegate>
            where TObject : class
            where TEnum : Enum
        {
            public static object _methodsByEnumLocker = new object();
            public static Dictionary<string, Dictionary<TEnum, MethodInfo>> _methodsByPrefixAndEnum = new();
            public static readonly Dictionary<TObject, Dictionary<string, Dictionary<TEnum, TDelegate>>> _actionDictionariesByInstanceAndPrefix = new(new ReferenceEqualityComparer<TObject>());
        }

        private delegate void CallEnumMethod_ActionDictionary_Delegate<TEnum, TDelegate>(ref Dictionary<TEnum, TDelegate> actionDictionary);

        private delegate void CallEnumMethodAsync_ActionDictionary_Delegate<TEnum, TDelegate>(ref Dictionary<TEnum, TDelegate> actionDictionary);
        
        private class SpecificOverloads<TObject, TBaseArgument, TResult> {
            public static Dictionary<Type, MethodInfo>? _methodsByType = null;
            public static object _methodsByTypeLocker = new object();

            public readonly static Dictionary<TObject, Dictionary<Type, Func<TBaseArgument, TResult>>> _actionDictionariesByInstance = new Dictionary<TObject, Dictionary<Type, Func<TBaseArgument, TResult>>>();
        }

        private class SpecificOverloads<TObject, TArgument, TBaseArgument, TResult> where TArgument : TBaseArgument
        {
            /// <summary>
            /// The cast throws InvalidCastException unless the argument is a TArgument; the lookup
            /// by exact runtime type picks only matching entries.
            /// </summary>
            public static Func<TBaseArgument, TResult> Create(Func<TArgument, TResult> createEvaluator) => e => createEvaluator((TArgument)(object)e);
        }
        
        public class TokenAndAction<TToken, TArgument>
        {
            public TokenAndAction(TToken token, Action<TArgument> action)
            {
                Token = token;
                Action = action;
            }

            public TToken Token { get; }
            public Action<TArgument> Action { get; }
        }
    }
}
