using System.IO;
using System.ServiceProcess;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.SQL;
using CALTADEX.IO;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// The program run as a Windows service: it serves the secure folder chosen in the window
    /// (DefAT.secureFolder) with that folder's server.config.
    /// </summary>
    public class ServiceMain : ServiceBase
    {
        public ServiceMain()
        {
            ServiceName = App.name;
        }

        protected override void OnStart(string[] args)
        {
            var folder = DefAT.secureFolder;
            Log.write($"Service start: {folder}");
            var cfr = new DBAPI(folder);
            AppState.startServer(cfr, Config.read(Path.Combine(folder, "server.config")));
        }

        protected override void OnStop()
        {
            Log.write("Service stop");
            AppState.server?.stop();
            AppState.server = null;
        }
    }
}
