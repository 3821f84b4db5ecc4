/*
 * Turns an object graph into calls on an IJsonWriter. Each value first goes to the SerializeNeeded
 * hook, then is handled as null, by the first matching special serializer, as a builtin, as a
 * dictionary, as another enumerable, or as an object written property by property. Per-call state
 * lives in a Context that holds the writer and a reference-equality set of the objects now being
 * written. A repeat of an ancestor object is written as null instead of recursing. Special
 * serializers get a Wrapper that feeds nested values back into the same Context, and events let
 * callers take over values, rename or drop properties, and skip or stop array items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MisaZo.Comparers;
using MisaZo.Events;
using MisaZo.Helpers;
using System.Dynamic;
using MisaZo.Extensions;
using System.Linq;

namespace MisaZo.Json
{
    public class JsonSerializer : IJsonSerializer
    {
        /// <summary>
        /// Shared by every instance. A constructor copies it, so later changes to the global list
        /// only reach serializers created afterwards.
        /// </summary>
        private static readonly IList<IJsonSpecialSerializer> _serializers;
        public static IList<IJsonSpecialSerializer> SerializersGlobal
        {
            get { return _serializers; }
        }

        //================================================

        static JsonSerializer()
        {
            _serializers = new List<IJsonSpecialSerializer>();
            // Order matters, because the first serializer whose IsSerializable returns true is
            // used.
            SerializersGlobal.Add(new IPAddressSerializer());
            SerializersGlobal.Add(new UriSerializer());
            SerializersGlobal.Add(new TypeSerializer());
        }

        public JsonSerializer()
        {
            Options = new JsonSerializeOptions();
            // Takes a copy, so adding or removing entries on one instance leaves the global list
            // and other instances unchanged.
            Serializers = SerializersGlobal.ToList();
        }

        //==========================================================

        public JsonSerializeOptions Options { get; set; }

        public IList<IJsonSpecialSerializer> Serializers { get; set; }

       
        //==========================================================

        public event EventHandler<JsonPropertyNameNeededEventArgs> PropertyNameNeeded;

        /// <summary>
        /// Raised once for each enumerated item, with that item's zero-based index.
        /// </summary>
        public event EventHandler<SerializeArrayItemEventArgs> ArrayItemStatusNeeded;

        //--------------------------------

        public event EventHandler<SerializeEventArgs> SerializeNeeded;

        public event EventHandler<SerializeEventArgs> ObjectSerializeNeeded;

        public event EventHandler<SerializeCompleteEventArgs> ObjectSerializeComplete;

        public event EventHandler<SerializeEventArgs> ArraySerializeNeeded;

        public event EventHandler<SerializeCompleteEventArgs> ArraySerializeComplete;

        public event EventHandler<SerializeEventArgs> SerializeBuiltinNeeded;


        //==========================================================

        public void Serialize(IJsonWriter writer, object value)
        {
            // A fresh Context per top-level call keeps cycle tracking from carrying over between
            // calls.
            Serialize(new Context { writer = writer }, value);
        }
        
        
        //===========================================================


        private void Serialize(Context context, object value)
        {
            var ea = new SerializeEventArgs(context.writer, value);
            OnSerializeNeeded(ea);

            // A handler that sets Handled must write the value itself, because nothing else is
            // written for it.
            if (ea.Handled)
                return;

            if (value == null)
            {
                context.writer.Null();
            }
            else
            {
                foreach (IJsonSpecialSerializer serializer in Serializers)
                {
                    if (serializer.IsSerializable(value))
                    {
                        serializer.Serialize(context.writer, new Wrapper(this, context), value);
                        return;
                    }
                }

                // Special serializers come before the type checks, so they can take over builtins,
                // collections and objects alike.
                Type valueType = value.GetType();

                if (valueType.IsBuiltin())
                {
                    Serialize_Builtin(context, value);
                }
                else if (value is IDictionary dictionary)
                {
                    Serialize_Dictionary(context, dictionary);
                }
                else if (value is IEnumerable enumerable)
                {
                    Serialize_Array(context, enumerable);
                }
                else
                {
                    Serialize_Object(context, value);
                }
            }
        }


        protected virtual void Serialize_Builtin(Context context, object value)
        {
            var ea = new SerializeEventArgs(context.writer, value);
            OnSerializeBuiltinNeeded(ea);

            if (ea.Handled)
                return;

            context.writer.Value(value);
        }


        private void Serialize_Dictionary(Context context, IDictionary dictionary)
        {
            context.writer.StartObject();
            foreach (DictionaryEntry entry in dictionary)
            {
                // Enum keys are written through EnumHelper.ToValue and other keys through
                // ToString. Dictionaries raise no events and are not added to the cycle set.
                context.writer.PropertyName(entry.Key is Enum ? EnumHelper.ToValue(entry.Key).ToString() : entry.Key.ToString());
                Serialize(context, entry.Value);
            }
            context.writer.EndObject();
        }


        protected virtual void Serialize_Array(Context context, IEnumerable enumerable)
        {
            var ea = new SerializeEventArgs(context.writer, enumerable);
            OnArraySerializeNeeded(ea);

            if (ea.Handled)
                return;

            context.writer.StartArray();
            int index = 0;
            foreach (object item in enumerable)
            {
                // The index counts every enumerated item, ignored ones included.
                var ea2 = new SerializeArrayItemEventArgs(index);
                OnArrayItemStatusNeeded(ea2);

                // Skipping and stopping are separate choices. With AbortArray alone the current
                // item is still written before the loop ends. With both flags set, the item at
                // index 2 is dropped and items 3 onward are never read.
                if (!ea2.IgnoreCurrentItem)
                {
                    Serialize(context, item);
                }
                if (ea2.AbortArray)
                {
                    break;
                }

                index++;
            }
            context.writer.EndArray();
            // Only raised when no handler took over the array, and only after the closing bracket.
            ArraySerializeComplete?.Invoke(this, new SerializeCompleteEventArgs(context.writer, enumerable));
        }


        protected virtual void Serialize_Object(Context context, object obj)
        {
            var ea = new SerializeEventArgs(context.writer, obj);
            OnObjectSerializeNeeded(ea);

            if (ea.Handled)
                return;

            // The set holds only the objects on the current path, because each is removed again
            // after its closing brace. An object met twice in sibling positions is written twice,
            // and only a repeat of an ancestor becomes null.
            if (context.processed.Contains(obj))
            {
                context.writer.Null();
            }
            else
            {
                context.processed.Add(obj);

                context.writer.StartObject();

                PropertyInfo[] propInfos = obj.GetType().GetPropertiesCached();
                // A non-null list for the runtime type acts as an allow-list of property names,
                // while null lets all properties through.
                IList<string> exclusivePropertyNames = Options.SerializedPropertyNames.GetByKeyOrDefault(obj.GetType());
                foreach (PropertyInfo propInfo in propInfos)
                {
                    if (exclusivePropertyNames != null && !exclusivePropertyNames.Contains(propInfo.Name))
                        continue;
                    if (Options.IgnoreDelegateProperties && typeof(Delegate).IsAssignableFrom(propInfo.PropertyType))
                        continue;
                    if (Options.IgnoreMemberInfoProperties && typeof(MemberInfo).IsAssignableFrom(propInfo.PropertyType))
                        continue;

                    // Filters on the property type run before the getter is invoked, so skipped
                    // delegate or MemberInfo properties are never read.
                    object value = propInfo.GetValue(obj, null);
                    // A null value skipped here never reaches PropertyNameNeeded, so no name is
                    // written for it.
                    if (value == null && Options.IgnoreNullProperties)
                        continue;
                    // A false result means the name hook dropped this property, so the value is
                    // not written either.
                    if (!Serialize_Object_Property_Name(context.writer, obj, propInfo))
                        continue;

                    Serialize(context, value);
                }

                context.writer.EndObject();

                context.processed.Remove(obj);

                // Not raised for objects a handler took over or for cycle repeats written as null.
                ObjectSerializeComplete?.Invoke(this, new SerializeCompleteEventArgs(context.writer, obj));
            }
        }
        
        /// <summary>
        /// Returns whether a property name was written. A handler that sets Handled with a null
        /// Value drops the property, while any other Value replaces the name. For example, Handled
        /// with "id" turns Id into "id".
        /// </summary>
        protected virtual bool Serialize_Object_Property_Name(IJsonWriter writer, object obj, PropertyInfo propInfo)
        {
            string propertyName = propInfo.Name;
            string asName;
            var pnea = new JsonPropertyNameNeededEventArgs(obj.GetType(), propertyName);
            PropertyNameNeeded?.Invoke(this, pnea);

            if (pnea.Handled)
                asName = pnea.Value;
            else
                asName = propertyName;

            if (asName == null)
                return false;

            writer.PropertyName(asName);
            return true;
        }


        //==========================================================

        protected virtual void OnSerializeNeeded(SerializeEventArgs e)
        {
            SerializeNeeded?.Invoke(this, e);
        }

        protected virtual void OnObjectSerializeNeeded(SerializeEventArgs ea)
        {
            ObjectSerializeNeeded?.Invoke(this, ea);
        }

        protected virtual void OnArraySerializeNeeded(SerializeEventArgs ea)
        {
            ArraySerializeNeeded?.Invoke(this, ea);
        }

        protected virtual void OnArrayItemStatusNeeded(SerializeArrayItemEventArgs ea)
        {
            ArrayItemStatusNeeded?.Invoke(this, ea);
        }

        protected virtual void OnSerializeBuiltinNeeded(SerializeEventArgs ea)
        {
            SerializeBuiltinNeeded?.Invoke(this, ea);
        }

        //==========================================================

        protected class Context
        {
            public IJsonWriter writer;
            /// <summary>
            /// Reference equality tracks objects by identity, so distinct objects with an
            /// overridden Equals are not mistaken for cycles.
            /// </summary>
            public readonly HashSet<object> processed = new HashSet<object>(ReferenceEqualityComparer<object>.Default);
        }

        //==========================================================

        private class Wrapper : IJsonSerializer
        {
            /// <summary>
            /// Lets special serializers write nested values while sharing the caller's Context and
            /// cycle tracking.
            /// </summary>
            private readonly JsonSerializer _jsonSerializer;
            private readonly Context _context;

            //----------------------------

            public Wrapper(JsonSerializer jsonSerializer, Context context)
            {
                _jsonSerializer = jsonSerializer;
                _context = context;
            }

            //----------------------------

            public JsonSerializeOptions Options
            {
                get { return _jsonSerializer.Options; }
                // Assigning here replaces the options of the outer serializer itself.
                set { _jsonSerializer.Options = value; }
            }

            //----------------------------

            public event EventHandler<SerializeEventArgs> SerializeNeeded;

            //----------------------------

            public void Serialize(IJsonWriter writer, object value)
            {
                // The writer argument is ignored, and nested output always goes to the Context's
                // writer.
                _jsonSerializer.Serialize(_context, value);
            }

            //----------------------------

            protected void OnSerializeNeeded(SerializeEventArgs e)
            {
                SerializeNeeded?.Invoke(this, e);
            }
        }
    }
}
