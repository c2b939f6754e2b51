using System.IO;
using System.Linq;
using CALTADEX.GxP.Comms;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.SQL;

namespace CALTADEX.GxP.Server.UIContext
{
    /// <summary>
    /// What the server's window shows while connected to a secure folder.
    /// </summary>
    public record Connected
    {
        public DBAPI cfr { get; init; }
        public GxPSetup setup { get; init; }
        public Config serverConfig { get; init; }
        /// <summary>
        /// The running server, or null.
        /// </summary>
        public GxPHTTPServer server { get; init; }
        /// <summary>
        /// Raised to make an otherwise equal state a new one.
        /// </summary>
        public int tick { get; init; }
        public bool showInactiveUsers { get; init; }
        public GxPUser[] users { get; init; }
    }

    public static class ConnetedState
    {
        /// <summary>
        /// The state with users (inactive ones only when showInactiveUsers), policy settings and
        /// server.config read anew.
        /// </summary>
        public static Connected updateWithConfig(Connected state)
        {
            return CFRDB.openRunClose(state.cfr.connection, () => state with
            {
                users = DBAPIRead.users(state.cfr.connection).Where(u => state.showInactiveUsers || u.active).ToArray(),
                setup = DBAPIRead.setup(state.cfr.connection),
                serverConfig = Config.read(Path.Combine(state.cfr.secureFolder.secureFolder, "server.config")),
            });
        }
    }
}
