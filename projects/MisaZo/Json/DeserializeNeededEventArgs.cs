/*
 * Event data for DeserializeNeeded and ObjectDeserializeNeeded. A handler that sets Handled
 * supplies Value, and the deserializer returns it without reading further.
 */
using MisaZo.Events;
using System;

namespace MisaZo.Json
{
    public class DeserializeEventArgs : NeedValueEventArgs<object>
    {
        public DeserializeEventArgs(IJsonReader jr, Type type)
        {
            Reader = jr;
            Type = type;
        }

        public IJsonReader Reader { get; protected set; }
        public Type Type { get; protected set; }
    }
}
