/*
 * Builds a help text for a refused port and shows it modally over the given window. The text puts
 * the port, the scheme and the current Windows account into netsh commands that can be run as they
 * stand.
 */
using System;
using System.Windows;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Explains what to do when Windows refuses the server its port (HttpListener access denied).
    /// </summary>
    public static class ServerTroubleshooter
    {
        public static void Show(bool https, int port, Window owner)
        {
            var scheme = https ? "https" : "http";
            var msg = $"Windows refused the server access to port {port}.{Environment.NewLine}{Environment.NewLine}"
                + $"Reserve the address for the account that runs the server, from a command prompt run as administrator:{Environment.NewLine}{Environment.NewLine}"
                + $"  netsh http add urlacl url={scheme}://+:{port}/ user=\"{Environment.UserDomainName}\\{Environment.UserName}\"{Environment.NewLine}";
            // The certificate step is added only for HTTPS, and its thumbprint and GUID are left
            // as placeholders for the administrator to fill in.
            if (https)
                msg += $"{Environment.NewLine}HTTPS also needs a certificate bound to the port:{Environment.NewLine}{Environment.NewLine}"
                    + $"  netsh http add sslcert ipport=0.0.0.0:{port} certhash=<certificate thumbprint> appid={{<any GUID>}}{Environment.NewLine}";
            msg += $"{Environment.NewLine}Then start the server again, or run this program as administrator.";
            new FixedWidthMessageBox(msg, "Server Troubleshooter") { Owner = owner }.ShowDialog();
        }
    }
}
