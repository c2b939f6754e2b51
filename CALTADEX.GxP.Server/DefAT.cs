/*
 * Exposes the secureFolder setting, read from and written to server-win.cfg in a shared
 * QuanoRel/GxP folder through one Def instance.
 */
using CALTADEX;
using CALTADEX.IO;
using CALTADEX.Windows;

namespace CALTADEX.GxP.Server
{
    public static class DefAT
    {
        public static readonly Def def = new Def(FileLocation.sharedFolder(new[] { "QuanoRel", "GxP" }).touch("server-win.cfg"));

        public static string secureFolder
        {
            get { return def.get("secureFolder"); }
            set { def.set("secureFolder", value); }
        }
    }
}
