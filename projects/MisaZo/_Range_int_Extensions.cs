using MisaZo.Types;

/// <summary>
/// Extension methods for <see cref="Range{T}"/> of <see cref="int"/>.
/// </summary>
public static class _Range_int_Extensions
{
    /// <summary>
    /// Gets the length of the range.
    /// </summary>
    /// <param name="This">The <see cref="Range{T}"/> instance that this method extends.</param>
    /// <returns>The length of the range.</returns>
    public static int GetLength(this Range<int> This)
    {
        // A reversed range gives a negative length: Start 7, End 3 gives -4.
        return This.End - This.Start;
    }

    /// <summary>
    /// Creates a new range that has identical length, but whose start and end have been shifted by an offset.
    /// </summary>
    /// <param name="This">The <see cref="Range{T}"/> instance that this method extends.</param>
    /// <param name="offset">The amount by which the new <see cref="Range{T}"/>'s start and end will vary from this instance.</param>
    /// <returns>A <see cref="Range{T}"/> whose start and end have been offset by <paramref name="offset"/>.</returns>
    public static Range<int> Shift(this Range<int> This, int offset)
    {
        // The length is kept: Start 2, End 5 shifted by 3 becomes Start 5, End 8, still length 3.
        return new Range<int>(This.Start + offset, This.End + offset);
    }
}
