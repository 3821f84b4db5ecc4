using System;
using System.IO;

public static class _BinaryReader_Extensions
{
    /// <summary>Reads the bytes of a BinaryReader.</summary>
    /// <returns>Byte array that's gonna be read.</returns>
    public static byte[] ReadBytes(this BinaryReader This)
    {
        // The input is an Int32 count followed by that many bytes. A negative count makes the
        // array allocation throw.
        int length = This.ReadInt32();
        var bytes = new byte[length];
        int read = 0;
        while (read < length)
        {
            // Read may return fewer bytes than asked. Zero means the stream ended before the count
            // was reached.
            int n = This.Read(bytes, read, length - read);
            if (n == 0) throw new EndOfStreamException();
            read += n;
        }
        return bytes;
    }
}
