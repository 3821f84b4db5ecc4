/*
 * Opens database connections as a Windows credential: LogonUser makes a token and Open runs
 * impersonated with it, while a null credential opens normally. The async form runs the same
 * synchronous path on a pool thread.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

public static class _IDbConnection_Extensions
{
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out SafeAccessTokenHandle token);

    private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
    private const int LOGON32_PROVIDER_WINNT50 = 3;

    /// <summary> Opens the connection, as the Windows user of the credential when there is one (its network logins use that user). </summary>
    public static void Open(this IDbConnection connection, NetworkCredential credential)
    {
        if (credential == null)
        {
            connection.Open();
            return;
        }
        // The new-credentials logon keeps the local identity and uses the given user only for
        // outgoing network authentication; failure throws with the Win32 error.
        if (!LogonUser(credential.UserName, credential.Domain, credential.Password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out var token))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        using (token)
            WindowsIdentity.RunImpersonated(token, connection.Open);
    }

    public static Task OpenAsync(this DbConnection connection, NetworkCredential credential)
        => credential == null ? connection.OpenAsync() : Task.Run(() => ((IDbConnection)connection).Open(credential));
}
