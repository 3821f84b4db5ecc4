/*
 * Contract for objects that carry a settable integer Ordering value.
 */
namespace MisaZo.Interfaces
{
    public interface IOrderedObject
    {
        int Ordering { get; set; }
    }
}
