/*
 * Clones a possibly-null ICloneable<T>, returning default(T) when the receiver is null.
 */
using System.Diagnostics.CodeAnalysis;
using MisaZo.Interfaces;

public static class _Objects_ICloneable_T_Extensions {
	[return: MaybeNull]
	public static T IfNotNullClone<T>(this ICloneable<T> This) => This == null? default : This.Clone(); 
}
