using System.ComponentModel;

namespace MisaZo.Json
{
    /// <summary>
    /// Event arguments for serialize events
    /// </summary>
    public class SerializeEventArgs : HandledEventArgs
    {
        /// <summary>
        /// Kept in a field rather than an auto-property so that the Writer getter can mark the
        /// event Handled as a side effect.
        /// </summary>
        readonly IJsonWriter _writer;

        /// <summary>
        /// Create a new instance of the SerializeEventArgs object
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public SerializeEventArgs(IJsonWriter writer, object value)
        {
            _writer = writer;
            Value = value;
        }

        /// <summary>
        /// The JSON writer being used. 
        /// NOTE: Referencing this will set Handled to true, 
        /// and therefore the JSON objects will not be auto-written
        /// </summary>
        public IJsonWriter Writer { get { Handled = true; return _writer; } }

        /// <summary>
        /// The object being serialized
        /// </summary>
        public object Value { get; private set; }
    }
}
