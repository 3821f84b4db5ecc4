/*
 * Merges two inclusion collections. A null side returns the other unchanged; otherwise a new
 * collection built from left gains right's items when the modes match, or loses them when they
 * differ.
 */
using System.Linq;
using MisaZo.Types;

namespace MisaZo.Helpers
{
    public static class InclusionHelper
    {
        public static InclusionCollection<T>? Combine<T>(InclusionCollection<T>? left, InclusionCollection<T>? right)
        {
            if (left == null) return right; else if (right == null) return left; else
            {
                var result = new InclusionCollection<T>(left);
                if (left.Mode == right.Mode)
                {
                    result.List.AddRange(right.List);
                }
                else
                {
                    result.List.RemoveWhere(x => right.List.Contains(x));
                }
                return result;
            }
        }
    }
}
