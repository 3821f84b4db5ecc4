/*
 * Carries the reader, the requested type and the built result (null for a JSON null) to
 * ObjectDeserializeComplete handlers once an object has been read.
 */
using System;

namespace MisaZo.Json
{
    public class DeserializeCompleteEventArgs : EventArgs
    {
        public DeserializeCompleteEventArgs(IJsonReader reader, Type type, object result)
        {
            this.Reader = reader;
            this.Type = type;
            this.Result = result;
        }

        public IJsonReader Reader { get; private set; }
        /// <summary>
        /// This is the type that was asked for, not the concrete subclass chosen for an abstract
        /// type.
        /// </summary>
        public Type Type { get; private set; }
        public object Result { get; private set; }
    }
}
