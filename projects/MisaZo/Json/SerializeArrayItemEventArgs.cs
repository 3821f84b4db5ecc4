using System;

namespace MisaZo.Json
{
    /// <summary>
    /// Event arguments used when deserializing an array item
    /// </summary>
    public class SerializeArrayItemEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of SerializeArrayItemEventArgs
        /// </summary>
        /// <param name="index"></param>
        public SerializeArrayItemEventArgs(int index)
        {
            // Index is fixed at construction, and only derived classes can change it. The two
            // flags are left for handlers to set.
            Index = index;
        }

        /// <summary>
        /// The index of the item currently being serialized
        /// </summary>
        public int Index { get; protected set; }

        /// <summary>
        /// When set to true, the current array item will not deserialize
        /// </summary>
        public bool IgnoreCurrentItem { get; set; }

        /// <summary>
        /// When set to true, the entire rest of the array will be ignored
        /// and the array will stop deserializing.
        /// </summary>
        public bool AbortArray { get; set; }
    }
}
