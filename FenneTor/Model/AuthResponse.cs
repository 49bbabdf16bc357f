/*
 * Data shapes for an authenticated user: identity details, lists of roles and permissions, a map
 * of tenants and app version information, plus a one-field user status. The classes hold no logic,
 * and their collections stay null unless assigned.
 */
using System.Collections.Generic;

namespace FenneTor.Model
{
    public class AuthUser
    {
        public AuthUserIdentity Identity { get; set; }
        public List<string> Roles { get; set; }
        public Dictionary<string, string> Tenants { get; set; }
        public List<string> Permissions { get; set; }
        public AppVersionInfo AppVersionInfo { get; set; }

    }

    public class AuthUserIdentity
    {
        public string Login { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string language { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// Defaults to true, so an identity whose value is never assigned reads as subscribed.
        /// </summary>
        public bool SubscribedChillers { get; set; } = true;
        public string Country { get; set; }
        public string Mobile { get; set; }
        public string AliasName { get; set; }
    }

    public class UserState
    {
        public string status { get; set; }
    }

    public class AppVersionInfo
    {
        public string platform { get; set; }
        public string latestVersion { get; set; }
        public string minimumVersion { get; set; }
        public string storeURL { get; set; }
        public string directURL { get; set; }
    }
}
