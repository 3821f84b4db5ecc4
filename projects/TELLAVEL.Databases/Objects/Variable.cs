/*
 * A named variable with its type definition; the constructor stores the given TypeDefinition as
 * is, without copying it.
 */
namespace TELLAVEL.Databases.Objects;

public class Variable
{
    public Variable()
    {
    }

    public Variable(string name, TypeDefinition typeWithLength)
    {
        Name = name;
        TypeWithLength = typeWithLength;
    }

    public string Name { get; set; }

    public TypeDefinition TypeWithLength { get; set; }
}
