using System;

namespace CALTADEX.GxP.Lib
{
    [Flags]
    public enum GxPPermissions
    {
        entry = 1,
        password = 2,
        signoff = 4,
        admin = 8,
    }

    public enum GxPUserType
    {
        localuser,
        windowsdomain,
    }

    /// <summary>
    /// A user of the GxP server. Local users sign in with a password kept by the server; domain
    /// users are checked by Windows.
    /// </summary>
    public record GxPUser(bool active, GxPPermissions permissions, GxPUserType userType, string name, string domain, int loginFails)
    {
        public bool hasPermission(GxPPermissions p) => (permissions & p) == p;
    }
}
