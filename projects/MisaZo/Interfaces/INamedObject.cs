/*
 * Contract for objects that carry a readable and writable Name string.
 */
namespace MisaZo.Interfaces;

public interface INamedObject
{
    string Name { get; set; }
}
