/*
 * Read-only typed range that is covariant in T, so an IRange<string> can stand in for an
 * IRange<object>.
 */
namespace MisaZo.Types;

public interface IRange<out T>
{
    T Start { get; }
    T End { get; }
}
