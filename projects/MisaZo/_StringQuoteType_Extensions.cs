using System;

/// <summary>
/// Extension methods for <see cref="JsonStringQuoteType"/>.
/// </summary>
public static class _StringQuoteType_Extensions
{
    /// <summary>
    /// Gets the string character denoted by the quote type.
    /// </summary>
    /// <param name="This">The <see cref="JsonStringQuoteType"/> instance that this method extends.</param>
    /// <returns>The string character.</returns>
    /// <exception cref="ArgumentOutOfRangeException">this</exception>
    public static char GetCharacter(this MisaZo.Json.JsonStringQuoteType This)
    {
        switch (This)
        {
            case MisaZo.Json.JsonStringQuoteType.Single:
                return '\'';
            case MisaZo.Json.JsonStringQuoteType.Double:
                return '\"';
            default:
                // Any value other than Single or Double, such as an integer cast to the enum,
                // throws.
                throw new ArgumentOutOfRangeException("this");
        }
    }
}
