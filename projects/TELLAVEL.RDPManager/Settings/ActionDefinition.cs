/*
 * Describes an external command for one connection type, with its argument list.
 */
using System.Collections.Generic;

using MisaZo.Objects;

namespace TELLAVEL.RDPManager.Settings;

public class ActionDefinition : NamedObjectBase
{
    public ActionDefinition()
    {
        // Starts empty so arguments can be added without a null check.
        Arguments = new List<string>();
    }

    public Connection.Type ConnectionType { get; set; }

    public string CommandLine { get; set; }

    public IList<string> Arguments { get; set; }
}
