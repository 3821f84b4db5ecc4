/*
 * Declares delegates for asynchronous actions and functions of one argument, plus an extension
 * that invokes such an action.
 */
using System.Threading.Tasks;

namespace MisaZo.Delegates
{
	public delegate Task ActionAsync<in T>(T obj);

	public delegate Task<TResult> FuncAsync<in T, TResult>(T obj);
}

/// <summary>
/// Extension methods for <see cref="MisaZo.Delegates.ActionAsync{T}"/>.
/// </summary>
public static class _ActionAsync_Extensions
{
	public static System.Threading.Tasks.Task InvokeAsync<T>(this MisaZo.Delegates.ActionAsync<T> This, T obj) => This(obj);
}
