using System.IO;
using System.Reflection;

/// <summary>
/// Extension methods for <see cref="StreamReader"/>.
/// </summary>
public static class _StreamReaderExtensions
{
    /// <summary>
    /// Places the stream where the data has been actually read instead of
    /// leaving it at the end of the data.
    /// </summary>
    /// <param name="rThis">The <see cref="T:StreamReader"/> instance that this method extends.</param>
    /// <exception cref="T:System.InvalidOperationException"></exception>
    public static void UnBufferData(this StreamReader rThis)
    {
        // Moving back needs Seek, which forward-only streams such as pipes do not offer.
        if (!rThis.BaseStream.CanSeek)
            throw new System.InvalidOperationException("Can not perform 'unbuffering' because the underlying Stream can't Seek.");
        // The byte count comes from re-encoding the unread chars with CurrentEncoding, not from
        // the reader's byte buffer.
        int unreadBytes = rThis.GetBufferedData().Length;
        rThis.BaseStream.Seek(-unreadBytes, SeekOrigin.Current);
        // Discarded after the seek, so the next read decodes from the new position instead of the
        // old buffer.
        rThis.DiscardBufferedData();
    }

    public static byte[] GetBufferedData(this StreamReader rThis)
    {
        char[] charBuffer = (char[])_fiCharBuffer.GetValue(rThis);
        int charLen = (int)_fiCharLen.GetValue(rThis);
        int charPos = (int)_fiCharPos.GetValue(rThis);
        // The chars from charPos up to charLen were decoded but not yet handed to the caller.
        char[] data = new char[charLen - charPos];
        System.Array.Copy(charBuffer, charPos, data, 0, charLen - charPos);
        return rThis.CurrentEncoding.GetBytes(data);
    }

    /// <summary>
    /// GetField returns null when the runtime has no field of this name, and GetValue then throws.
    /// </summary>
    private static readonly FieldInfo _fiCharBuffer = typeof(StreamReader).GetField("charBuffer", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo _fiCharLen = typeof(StreamReader).GetField("charLen", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo _fiCharPos = typeof(StreamReader).GetField("charPos", BindingFlags.Instance | BindingFlags.NonPublic);
}
