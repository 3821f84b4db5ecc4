using System;
using System.Collections.Generic;
using MisaZo.Types;

/// <summary>
/// Extension methods for <see cref="Random"/>.
/// </summary>
public static class _Random_Extensions
{
    /// <summary>
    /// Returns a string composed of random characters in the <paramref name="ranges"/>' set.
    /// </summary>
    /// <param name="This">The <see cref="Random"/> instance that this method extends.</param>
    /// <param name="length">The required length of the string.</param>
    /// <param name="ranges">The sequce of character ranges from which to draw characters.</param>
    public static string GetString(this Random This, int length, params Range<char>[] ranges)
    {
        List<char> chars = new List<char>();
        foreach (Range<char> range in ranges)
        {
            // End is exclusive: a range from 'a' to 'd' contributes a, b and c.
            for (char c = range.Start; c < range.End; c++)
            {
                chars.Add(c);
            }
        }

        char[] result = new char[length];
        for (int i = 0; i < length; i++)
        {
            // Characters appearing in overlapping ranges are drawn more often; with no characters
            // at all, any positive length throws.
            result[i] = chars[This.Next(chars.Count)];
        }

        return new string(result);
    }
}
