/*
 * Starts the local web server from a background worker, moving to the next port number after each
 * failure up to port 8090. It also exposes the server instance and a thread field through
 * read-only properties.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using QUALANIX.Business;

namespace QUALANIX.WebInterface.WebServer
{
    public static class StartWebServer
    {
        private static Thread webViewportThread;
        private static SimpleWebServer simpleWebServer;

        /// <summary>
        /// Webserver init
        /// </summary>
        public static void RunWebServer(object sender, DoWorkEventArgs e)
        {
            // The loop ends only on a successful Run or on the rethrow once the port limit is
            // passed.
            bool isStart = true;
            while (isStart)
            {
                try
                {
                    // A failed server is dropped, so each try builds a new instance bound to the
                    // PortNumber in effect for that try.
                    if (simpleWebServer == null)
                        simpleWebServer = new SimpleWebServer(SimpleRouter.HandelRequest, new[] { "http://localhost:" + global.options.PortNumber + "/" });
                    // Reaching the next line counts as success; any exception goes to the retry
                    // branch.
                    simpleWebServer.Run();
                    isStart = false;

                }
                catch (Exception ex)
                {
                    simpleWebServer = null;
                    // The global port is changed in place, so after a success it holds the port
                    // actually used. Example: if 8089 fails, 8090 is tried; if 8090 also fails,
                    // the value becomes 8091, which is over the limit, so the loop stops.
                    global.options.PortNumber += 1;
                    if (global.options.PortNumber > 8090)
                    {
                        Logger.Log("Can't find free port .");
                        isStart = false;
                        // Rethrows the original exception after logging, keeping its stack trace.
                        throw;
                    }
                }
            }
        }

        public static Thread current_webViewPortThread

        {
            get { return webViewportThread; }
        }

        public static SimpleWebServer current_simpleWebServer
        {
            get { return simpleWebServer; }
        }
    }
}
