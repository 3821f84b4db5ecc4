/*
 * Writes a byte array after its length, so a reader knows how many bytes follow.
 */
using System.IO;

public static class _BinaryWriter_Extensions
{
    /// <summary>Writes bytes.</summary>
    /// <param name="bytes">bytes</param>
    public static void WriteBytes(this BinaryWriter This, byte[] bytes)
    {
        // Four-byte Int32 prefix; an empty array writes only this.
        This.Write(bytes.Length);
        This.Write(bytes);
    }
}
