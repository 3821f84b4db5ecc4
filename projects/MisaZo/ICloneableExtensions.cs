using MisaZo.Interfaces;
using System.Runtime.CompilerServices;
public static class _ICloneable_T_Extensions
{
    /// <summary>
    ///     Clone the object, and returns the clone.
    /// </summary>
    /// <returns>The clone.</returns>
    public static T IfNotNullClone<T>(this ICloneable<T> This)
    {
        // A null receiver returns default(T) instead of throwing on Clone.
        return (This == null) ? default(T) : This.Clone();
    }
}
