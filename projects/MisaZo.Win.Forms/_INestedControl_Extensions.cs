/*
 * Raises a named event on a nested control and then on each owner above it, stopping once a
 * HandledEventArgs comes back marked handled. For each event name and control, the invoker is
 * built once by reflection and cached in a ConditionalWeakTable, which drops the entry when the
 * control is collected. A control with a non-public On<eventName> method has that method called,
 * with the arguments cast to its parameter type. Otherwise its OnNestedEvent receives a
 * NestedEventArgs that wraps the name and the arguments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using MisaZo.Helpers;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;

public static class _INestedControl_Extensions
{
    #region Methods
    private static readonly Dictionary<string, ConditionalWeakTable<INestedControl, Action<EventArgs>>> _methods = new Dictionary<string, ConditionalWeakTable<INestedControl, Action<EventArgs>>>();

    public static void RaiseEventUpTree(this INestedControl This, string eventName, EventArgs ea)
    {


        Action<EventArgs> callEvent =
        _methods
        .GetByKeyOrAdd(eventName)
        .GetValue(This, _ =>
        {
            MethodInfo method = This.GetType().GetMethod("On" + eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                // The helper class is closed over the method's real parameter type so a strongly
                // typed delegate can be made. Each later raise then calls that delegate directly
                // instead of going through reflection.
                var generic = typeof(GenericClass<>).MakeGenericType(method.GetParameters()[0].ParameterType);
                MethodInfo createMethodInfo = generic.GetMethod(nameof(GenericClass<EventArgs>.CreateMethod), BindingFlags.Public | BindingFlags.Static);
                return (Action<EventArgs>)createMethodInfo.Invoke(null, new object[] { This, eventName });
            }
            else
            {
                var callNestedEvent = GenericClass<NestedEventArgs>.CreateMethod(This, "NestedEvent");
                return (e) => callNestedEvent(new NestedEventArgs(eventName, e));
            }
        });
        callEvent(ea);

        var handledEventArgs = ea as System.ComponentModel.HandledEventArgs;
        if (handledEventArgs == null || !handledEventArgs.Handled)
        {
            if (This.OwnerNestedControl != null)
            {
                RaiseEventUpTree(This.OwnerNestedControl, eventName, ea);
            }
        }
    }


    private static class GenericClass<T> where T : EventArgs
    {
        public static Action<EventArgs> CreateMethod(INestedControl obj, string eventName)
        {
            MethodInfo method = obj.GetType().GetMethod("On" + eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            Action<T> stronglyTypedAction = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), obj, method);
            return (ea) => stronglyTypedAction((T)ea);
        }
    }
    #endregion
}
