/*
 * Holds process-wide state: the running HTTP server, and a UI atom whose changes go to the single
 * atomChanged callback.
 */
using System;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.Comms;
using CALTADEX.GxP.SQL;
using CALTADEX.IO;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Server app state.
    /// </summary>
    public static class AppState
    {
        public static GxPHTTPServer server { get; set; }
        public static Object uiAtom { get; private set; }
        public static void setUIAtom(Object atom)
        {
            uiAtom = atom;
            // The atom is stored before the callback runs, so a handler that reads uiAtom sees the
            // new value.
            atomChanged?.Invoke(atom);
        }

        public static GxPHTTPServer startServer(DBAPI cfr, Config cfg)
        {
            Log.write($"startServer: {cfg.port}, remote = {!cfg.local}, https = {cfg.https}");
            Log.writeExceptions(() =>
            {
                // server is assigned before start and listen, so a failure in either still leaves
                // the new instance in the property.
                server = new GxPHTTPServer(cfr);
                server.start(cfg.https, cfg.port, cfg.local);
                server.listen();
            }
            );
            return server;
        }

        /// <summary>
        /// Called when the UI atom changes.
        /// </summary>
        public static Action<Object> atomChanged { get; set; }
    }
}
