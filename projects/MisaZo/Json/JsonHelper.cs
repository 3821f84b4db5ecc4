/*
 * Text helpers for producing JSON string literals.
 */
using System.IO;
using MisaZo.Types;

namespace MisaZo.Json
{
    public static class JsonHelper
    {
        /// <summary>
        /// Writes the opening quote character, then the string through a JsonStringWriter set to
        /// the same quote type, then the closing quote, and returns the whole text. The default
        /// quote type is Double.
        /// </summary>
        public static string EscapeString(string str, JsonStringQuoteType quoteType = JsonStringQuoteType.Double)
        {
            var StringWriter = new StringWriter();
            StringWriter.Write(quoteType.GetCharacter());
            var JsonStringWriter = new JsonStringWriter(StringWriter, quoteType);
            JsonStringWriter.Write(str);
            StringWriter.Write(quoteType.GetCharacter());
            return StringWriter.ToString();
        }

        [System.Obsolete("Just trying to find any other code using this", true)]
        public static string PickNextJScriptIdentifier(string identifier)
        {
            // The first character may come from a–z, A–Z, '_' or '$'; later positions also allow
            // 0–9.
            return identifier.PickNext(i => i == 0 ? new[] { new Range<char>('a', 'z'), new Range<char>('A', 'Z'), new Range<char>('_'), new Range<char>('$') } : new[] { new Range<char>('a', 'z'), new Range<char>('A', 'Z'), new Range<char>('_'), new Range<char>('$'), new Range<char>('0', '9') });
        }
    }
}
