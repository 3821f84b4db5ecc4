/*
 * Extends the base tree folder with a list of login credentials, copied entry by entry when the
 * folder is cloned.
 */
using System.Collections.Generic;
using System.Net;

using MisaZo.Helpers;

namespace TELLAVEL.RDPManager.Settings;

public class TreeFolder : MisaZo.Types.TreeFolder
{
    public TreeFolder()
    {
        LoginCredentials = new List<NetworkCredential>();
    }

    public TreeFolder(TreeFolder source)
        : base(source)
    {
        // Builds new NetworkCredential objects so the clone and source lists are independent.
        LoginCredentials = source.LoginCredentials.Clone(a => new NetworkCredential(a.UserName, a.Password, a.Domain));
    }

    public List<NetworkCredential> LoginCredentials { get; set; }

    public override object Clone() => new TreeFolder(this);
}
