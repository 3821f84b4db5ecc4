using System;
using MisaZo;

/// <summary>
/// Extension methods for <see cref="IPropertiesAccessor"/> of object.
/// </summary>
public static class _IPropertiesAccessor_T_Extensions
{
    /// <summary>
    /// Gets a field value with exception behaviour that is more relevant for users than generic (and huge) exceptions calling into reflection.
    /// </summary>
    /// <typeparam name="T">The type of the object accessed by the property.</typeparam>
    /// <param name="This">The <see cref="IPropertiesAccessor{T}"/> instance that this method extends.</param>
    /// <param name="t">The object serving as the sender for the property value.</param>
    /// <param name="fieldName">The field path to be resolved.</param>
    /// <returns>The value.</returns>
    public static object GetValueWithException<T>(this IPropertiesAccessor<T> This, T t, string fieldName)
    {
        try
        {
            return This.GetValue(t, fieldName);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Only ArgumentOutOfRangeException is rewritten, to name the field and the type with
            // its generic arguments; the original is not kept as inner exception, and other
            // exceptions propagate unchanged.
            throw new ArgumentOutOfRangeException("propertyPath", String.Format("No property '{0}' in '{1}'.", fieldName, t.GetType().GetNameWithGenerics()));
        }
    }
}
