/*
 * Event data that asks a handler for the JSON name of a property of TargetType. JsonSerializer
 * writes the handler's Value when the event is Handled, and skips the property when that name is
 * null.
 */
using System;
using MisaZo.Events;
using MisaZo.Types;

namespace MisaZo.Json
{
    public class JsonPropertyNameNeededEventArgs : NeedValueEventArgs<string>
    {
        public JsonPropertyNameNeededEventArgs(Type targetType, string propertyName)
        {
            TargetType = targetType;
            PropertyName = propertyName;
        }

        //-----------------------------------------------

        public Type TargetType { get; private set; }

        public string PropertyName { get; private set; }
    }
}
