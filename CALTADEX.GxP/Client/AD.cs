using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace CALTADEX.GxP.Client
{
    /// <summary>
    /// Active Directory look-ups.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class AD
    {
        /// <summary>
        /// Whether the domain knows the user; throws when the domain cannot be reached.
        /// </summary>
        public static Task<bool> UserExists(string domain, string user)
        {
            return Task.Run(() =>
            {
                using var context = new PrincipalContext(ContextType.Domain, domain);
                using var found = UserPrincipal.FindByIdentity(context, user);
                return found != null;
            });
        }
    }
}
