/*
 * Wraps an HttpListener. start binds it to a single prefix and must run before listen, which loops
 * on a background task answering each request with the same fixed HTML page. stop closes the
 * listener, and that ends the loop. A failure while answering one request is written to the log,
 * and the loop goes on.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CALTADEX.GxP.SQL;
using CALTADEX.IO;

namespace CALTADEX.GxP.Comms
{
    /// <summary>
    /// The server the CALTADEX clients connect to. It answers every request with a status page.
    /// </summary>
    public class GxPHTTPServer
    {
        HttpListener listener;

        /// <summary>
        /// The database the server serves.
        /// </summary>
        public DBAPI cfr { get; }

        public GxPHTTPServer(DBAPI cfr)
        {
            this.cfr = cfr;
        }

        /// <summary>
        /// Binds the port, on localhost only when local.
        /// </summary>
        public void start(bool https, int port, bool local)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http{(https ? "s" : "")}://{(local ? "localhost" : "+")}:{port}/");
            listener.Start();
        }

        /// <summary>
        /// Answers requests in the background until stop.
        /// </summary>
        public void listen()
        {
            // The listener is copied into a local so that the loop keeps watching the one it
            // started with, even if start later replaces the field.
            var l = listener;
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await l.GetContextAsync();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        // These exceptions end the task without logging, as when stop closes the
                        // listener while a wait is pending.
                        return;
                    }
                    try
                    {
                        respond(context.Response);
                    }
                    catch (Exception e)
                    {
                        Log.write($"GxPHTTPServer: {e.Message}");
                    }
                }
            });
        }

        static void respond(HttpListenerResponse response)
        {
            var body = Encoding.UTF8.GetBytes($"<html><body><h1>{OEM.SuiteName} Server</h1><p>The server is running.</p></body></html>");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void stop()
        {
            listener.Close();
        }
    }
}
