namespace System.Runtime.CompilerServices
{
    using System;

    // This attribute is internal and is emitted by the compiler,
    // so the code below is just to make sure the attribute is defined.

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
        {
            // Wraps the single byte so NullableFlags is always an array.
            this.NullableFlags = new byte[] { b };
        }

        public NullableAttribute(byte[] b)
        {
            // Keeps the caller's array itself, so null or later edits show through.
            this.NullableFlags = b;
        }
    }

    /// <summary>
    /// Holds one byte rather than an array as in NullableAttribute.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            this.Flag = b;
        }
    }
}
