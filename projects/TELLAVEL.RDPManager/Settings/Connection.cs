/*
 * Stores one remote host with its login credentials, gateway and host types. The copy constructor
 * creates new NetworkCredential objects, so a clone never shares credential instances with its
 * source. Equality and hashing depend only on Server, compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

using MisaZo.Helpers;
using MisaZo.Types;

namespace TELLAVEL.RDPManager.Settings;

public class Connection : TreeItemBase
{
    public Connection()
    {
        // New connections default to the two Windows types.
        Types = new List<Type>
            { Type.Windows, Type.WindowsServer };
        LoginCredentials = new List<NetworkCredential>();
    }

    public Connection(Connection source)
        : base(source)
    {
        // After the member copy, the credential members are reassigned below with fresh objects.
        CloneHelper.MemberwiseCopy(source, this, false, null, false);

        LoginCredentials = source.LoginCredentials.Clone(a => new NetworkCredential(a.UserName, a.Password, a.Domain));

        GatewayCredential = source.GatewayCredential.IfNotNull(a => new NetworkCredential(a.UserName, a.Password, a.Domain));
    }

    public string Server { get; set; }

    [Browsable(false)]
    public NetworkCredential Credentials
    {
        // Write-only in practice: reading always yields null, and a value set here goes into the
        // list instead.
        get => null;
        set
        {
            // Setting replaces the first login credential, or adds it when the list is empty.
            if (LoginCredentials.Count == 0)
            {
                LoginCredentials.Add(value);
            }
            else
            {
                LoginCredentials[0] = value;
            }
        }
    }

    public List<NetworkCredential> LoginCredentials { get; set; }

    public string Gateway { get; set; }

    public NetworkCredential GatewayCredential { get; set; }

    public IList<Type> Types { get; set; }

    public override object Clone()
    {
        return new Connection(this);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as Connection);
    }

    public virtual bool Equals(Connection obj)
    {
        // "HOST" and "host" are equal; two connections with null Server are equal too.
        return obj != null
            && string.Equals(Server, obj.Server, StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
        var result = 0;
        // A null Server hashes to 0, consistent with equal null servers.
        if (Server != null)
        {
            result ^= StringComparer.InvariantCultureIgnoreCase.GetHashCode(Server);
        }

        return result;
    }

    public override string ToString()
    {
        return $"{Name} ({Server})";
    }

    public enum Type
    {
        Windows,
        WindowsServer,
        SqlServer,
        IISServer,
        UnixCompatible,
        Unix,
        Linux,
        Mac
    }
}
