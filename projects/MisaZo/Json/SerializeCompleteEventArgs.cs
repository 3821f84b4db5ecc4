using System;

namespace MisaZo.Json
{
    /// <summary>
    /// Event arguments for serialization complete
    /// </summary>
    public class SerializeCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of SerializeCompleteEventArgs
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="result"></param>
        public SerializeCompleteEventArgs(IJsonWriter writer, object result)
        {
            // Both values are set once here. The private setters keep the arguments unchanged for
            // every handler of the event.
            Writer = writer;
            Result = result;
        }

        /// <summary>
        /// The JSON writer that was used
        /// </summary>
        public IJsonWriter Writer { get; private set; }
        /// <summary>
        /// The result of the serialization
        /// </summary>
        public object Result { get; private set; }
    }
}
