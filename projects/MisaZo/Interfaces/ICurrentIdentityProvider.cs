/*
 * Contract for anything that exposes an IIdentity through a read-only CurrentIdentity property.
 */
using System.Security.Principal;


namespace MisaZo.Interfaces;

public interface ICurrentIdentityProvider
{
    IIdentity CurrentIdentity { get; }
}
