using System;

namespace MisaZo.Helpers
{
    public static class GuidHelper
    {
        /// <summary>Performs a <see cref="Guid.TryParse(string, out Guid)" /> operation.</summary>
        /// <param name="s">The Guid string.</param>
        public static bool TryParse(string s)
        {
            // Any constructor exception, including for null or malformed input, becomes false; the
            // parsed value is discarded.
            try {
                var guid = new Guid(s);
                return true;
            }
            catch {
                return false;
            }
        }
        
        /// <summary>Performs a <see cref="Guid.TryParse(string, out Guid)" /> operation.</summary>
        /// <param name="s">The Guid string.</param>
        public static Guid? Parse(string s)
        {
            Guid? ret = null;
            try {
                ret = new Guid(s);
            }
            catch {
            }
            // Still null if the constructor threw, so callers never see an exception.
            return ret;
        }
    }
}
