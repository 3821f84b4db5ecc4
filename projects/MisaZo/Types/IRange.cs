/*
 * Untyped range contract that exposes Start and End as objects, so code can read ranges without
 * knowing their element type.
 */
namespace MisaZo.Types;

public interface IRange
{
    object Start { get; }
    object End { get; }
}
