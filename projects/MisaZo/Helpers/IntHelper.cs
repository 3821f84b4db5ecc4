/*
 * Wraps int.TryParse: TryParse reports only success, and Parse returns the value or null on
 * failure.
 */
namespace MisaZo.Helpers
{
    public static class IntHelper
    {
        public static bool TryParse(string s)
        {
            return int.TryParse(s, out var _);
        }

        public static int? Parse(string s)
        {
            if (int.TryParse(s, out var result)) return result;
            return null;
        }
    }
}
