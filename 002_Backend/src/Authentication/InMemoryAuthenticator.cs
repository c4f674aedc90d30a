/*
 * Decides whether the current caller may use the database without any HTTP round trip. Either
 * security is disabled, or one fixed credential read at construction is checked against the user
 * lookup and the stored password.
 */
using System;
using System.Net;
using Common;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.QualityData.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using ICredentials = Zenlelio.WELVIREL.PiWeb.Backend.Application.Security.Authentication.ICredentials;


#nullable enable


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Authentication;

/// <summary>
/// An in-memory authenticator is used when QualityDatabase is used without HTTP connection.
/// </summary>
public class InMemoryAuthenticator : IAuthenticator
{
    private readonly IUserLookupService _UserLookupService;
    private readonly NetworkCredential? _Credentials;
    private readonly SecurityMode _SecurityMode;
    private readonly SecurityState _SecurityState;


    /// <summary>
    /// Settings and the credential are read once, so later changes do not affect this instance.
    /// </summary>
    public InMemoryAuthenticator(IAuthenticationSettings authenticationSettings, IUserLookupService userLookupService, ICredentials credentials)
    {
        _UserLookupService = userLookupService;

        _SecurityMode = authenticationSettings.SecurityMode;
        _SecurityState = authenticationSettings.SecurityState;

        _Credentials = credentials.GetCredential();
    }


    private bool MatchBasicCredentials(NetworkCredential credential, IQdbDataContextConnection connection)
    {
        var user = _UserLookupService.GetUserForName(credential.UserName);

        if (user == null || !user.Enabled)
            return false;

        var password = connection.Model.Tables.Passwords.GetPasswordForUser(credential.UserName);

        // The supplied password is hashed and compared case-insensitively to the stored value, so
        // hex digits in either case match.
        if (password?.Pass != null && string.Equals(password.Pass, StringHashTools.ComputeSHA1BinHex(credential.Password), StringComparison.OrdinalIgnoreCase))
            return true;

        // Example: for an enabled user, a stored password that is null or empty and an empty
        // supplied password count as a match.
        if (string.IsNullOrEmpty(password?.Pass) && string.IsNullOrEmpty(credential.Password))
            return true;

        return false;
    }


    public string? UserName => _Credentials?.UserName;


    /// <summary>
    /// With SecurityMode.Disabled this returns true even when no credential exists; otherwise a
    /// null credential yields false.
    /// </summary>
    public bool Authenticate(IQdbDataContextConnection connection) => _SecurityMode == SecurityMode.Disabled || (_Credentials != null && MatchBasicCredentials(_Credentials, connection));
}
