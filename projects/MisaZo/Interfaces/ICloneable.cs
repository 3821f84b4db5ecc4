/*
 * Typed clone contract whose covariant T lets an ICloneable<Derived> be used as ICloneable<Base>.
 */
namespace MisaZo.Interfaces;

public interface ICloneable<out T>
{
    T Clone();
}
