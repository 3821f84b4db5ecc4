/*
 * A named system data type whose VariableLength flag is derived from its name.
 */
using System;

namespace TELLAVEL.Databases.Objects;

public class SystemType : SecureObjectBase
{
    public SystemType()
    {
    }

    public SystemType(string name) : base(name)
    {
    }

    public SystemType(SystemType source) : base(source)
    {
    }

    /// <summary>
    /// True when the name ends in char, binary, numeric or decimal: nvarchar gives true, int gives
    /// false, and a null name gives false.
    /// </summary>
    public bool VariableLength =>
        Name != null &&
        (Name.EndsWith("char") || Name.EndsWith("binary") || Name.EndsWith("numeric") || Name.EndsWith("decimal"));
}
