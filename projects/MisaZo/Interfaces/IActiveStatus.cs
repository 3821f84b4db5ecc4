
/*
 * Contract for objects that expose a readable and writable Active flag.
 */
namespace MisaZo.Interfaces;

public interface IActiveStatus
{
    bool Active { get; set; }
}
