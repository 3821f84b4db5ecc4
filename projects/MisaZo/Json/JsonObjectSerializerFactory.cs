/*
 * Builds a compiled SerializeObjectDelegate for one runtime type by handing the work to the closed
 * generic JsonObjectSerializerFactory<T>. Create instantiates that generic factory and copies any
 * handlers subscribed here onto its events of the same names. It then calls the factory's
 * non-public Recursive method, which emits IL into a fresh ILMethodVoid whose second argument has
 * been cast or unboxed to the target type. The emitted method is closed with a return and turned
 * into the delegate. A static list of special serializers for IP addresses, URIs, byte arrays and
 * streams is shared by every instance.
 */
using System;
using System.IO;
using MisaZo.Helpers;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Comparers;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Json
{
    public class JsonObjectSerializerFactory
    {
        // ---------------------------------------------------------------------------------------------------------------------------------------------

        private static readonly IList<IJsonSpecialSerializer2> _serializersGlobal;
        /// <summary>
        /// The list is filled once in the static constructor and stays mutable, so anything added
        /// through this property is seen by every reader of it.
        /// </summary>
        public static IList<IJsonSpecialSerializer2> SerializersGlobal
        {
            get { return _serializersGlobal; }
        }

        // ---------------------------------------------------------------------------------------------------------------------------------------------

        private readonly Type _type;


        /// <summary>
        /// The given type is the type Create closes the generic factory over, and the delegate's
        /// object argument is converted to it.
        /// </summary>
        public JsonObjectSerializerFactory(Type type)
        {
            _type = type;
        }

        // ---------------------------------------------------------------

        public JsonSerializeOptions Options { get; set; } = new JsonSerializeOptions();

        public event EventHandler<JsonPropertyNameNeededEventArgs> PropertyNameNeeded;

        public event EventHandler ObjectSerializeNeeded;

        public event EventHandler ObjectSerializeComplete;

        public event EventHandler ArraySerializeNeeded;

        public event EventHandler ArraySerializeComplete;

        /// <summary>
        /// Each call builds a new generic factory and a new IL method, so a handler subscribed
        /// after a call only affects later calls. Events are found by name through reflection, so
        /// the generic type must declare events with these exact names and compatible handler
        /// types, or AddEventHandler fails at runtime.
        /// </summary>
        public SerializeObjectDelegate Create()
        {
            Type GenericType = typeof(JsonObjectSerializerFactory<>).MakeGenericType(_type);
            object factory = NewObjectHelper.Create(GenericType);
            if (PropertyNameNeeded != null)
            {
                GenericType.GetEvent("PropertyNameNeeded").AddEventHandler(factory, PropertyNameNeeded);
            }
            if (ObjectSerializeNeeded != null)
            {
                GenericType.GetEvent("ObjectSerializeNeeded").AddEventHandler(factory, ObjectSerializeNeeded);
            }
            if (ObjectSerializeComplete != null)
            {
                GenericType.GetEvent("ObjectSerializeComplete").AddEventHandler(factory, ObjectSerializeComplete);
            }
            if (ArraySerializeNeeded != null)
            {
                GenericType.GetEvent("ArraySerializeNeeded").AddEventHandler(factory, ArraySerializeNeeded);
            }
            if (ArraySerializeComplete != null)
            {
                GenericType.GetEvent("ArraySerializeComplete").AddEventHandler(factory, ArraySerializeComplete);
            }

            MethodInfo minfo = GenericType.GetMethod("Recursive", BindingFlags.NonPublic | BindingFlags.Instance);
            ILMethodVoid<IJsonWriter, object> method = new ILMethodVoid<IJsonWriter, object>();
            HashSet<Type> processedTypes = new HashSet<Type>();
            // The third argument is the IL value of argument 1 converted to _type, so Recursive
            // emits code against a typed value instead of object.
            minfo.Invoke(factory, new object[] { method, processedTypes, method.Typeless.CastOrUnbox(method.GetArgument1().Typeless, _type) });
            // The return is emitted only after Recursive has added its instructions, and it must
            // come before CreateDelegate finalizes the method.
            method.Return();
            return method.CreateDelegate<SerializeObjectDelegate>();
        }

        public delegate void RecursiveDelegate(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value);

        // ---------------------------------------------------------

        static JsonObjectSerializerFactory()
        {
            _serializersGlobal = new List<IJsonSpecialSerializer2>();
            SerializersGlobal.Add(new IPAddressSerializer2());
            SerializersGlobal.Add(new UriSerializer2());
            SerializersGlobal.Add(new ByteArraySerializer2());
            SerializersGlobal.Add(new StreamSerializer2());
        }

        internal static string GetTypeName(Type type)
        {
            return type.GetNameWithGenerics(null, "+", "<", ",", ">");
        }
    }
}
