using System;

namespace MisaZo.Helpers
{
  /// <summary>
  /// Provides a collection of helper functions for the <see cref="Int64"/>
  /// projectClass.
  /// </summary>
  public static class LongHelper
  {
    /// <summary>
    /// Return true or false depending on whether the string can be
    /// parsed as a valid long.
    /// </summary>
    /// <param name="s">The string to attempt to parse</param>
    public static Boolean TryParse(String s)
    {
      // The parsed value is discarded; null, empty and out-of-range input all give false rather
      // than throwing.
      long rv;
      return long.TryParse(s, out rv);
    }

    /// <summary>
    /// Tries parsing the given string as a long. If the parse succeeds,
    /// then the long value is returned. If not, then null is returned.
    /// </summary>
    /// <param name="s">The string to parse as a long</param>
    /// <returns>The long value represented in the string, or null if
    /// it could not be parsed</returns>
    public static Int64? Parse(String s)
    {
      Int64 val;
      // Overflowing input such as "9223372036854775808" fails the parse and yields null, the same
      // as non-numeric text.
      if (Int64.TryParse(s, out val))
        return val;
      else
        return null;
    }
  }
}
