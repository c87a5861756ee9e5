// Test helper: runs qualanix.exe as a user does (the window on the test run's X display, a home folder
// of its own), finds the port its API server took, and creates a database on the SQL Server stand-in
// through the program's own CreateDatabase job. The job tests share it through the "Program" collection.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlServer.Tests;
using Xunit;

namespace QUALANIX.Tests
{
    public sealed class ProgramFixture : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "qualanix_" + Guid.NewGuid().ToString("N"));
        public readonly string Database = "qi_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly Process process;

        public int Port { get; private set; }

        public ProgramFixture()
        {
            Directory.CreateDirectory(Home);
            process = Start(Home, "", Path.Combine(Home, "program.log"));
            Port = WaitForPort(process, Path.Combine(Home, "program.log"));
            JToken created = Post("api/ProgramOptionService/CreateDatabase", new { Options = DatabaseOptions(Database) });
            if (!(bool)created["isCreate"])
                throw new Exception("CreateDatabase failed: " + created);
        }

        /// <summary>
        /// The settings the program's database page sends: the stand-in with its SQL login.
        /// </summary>
        public static JObject DatabaseOptions(string database, string password = null)
        {
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(StandIn.ConnectionString(database, password));
            return JObject.FromObject(new { serverName = builder.DataSource, selAuthType = "SQL Server", dbName = database, dbUsername = builder.UserID, dbpassword = builder.Password });
        }

        /// <summary>
        /// Starts qualanix.exe from the test's folder with the given home folder and arguments.
        /// </summary>
        public static Process Start(string home, string arguments, string log)
        {
            var start = new ProcessStartInfo("bash", $"-c 'exec mono qualanix.exe {arguments} > \"{log}\" 2>&1'") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        /// <summary>
        /// Calls an API the way the web page does: a POST with the JSON body (none when null).
        /// </summary>
        public JToken Post(string api, object body = null)
        {
            return Post(Port, api, body);
        }

        /// <summary>
        /// The same call to the program listening on the given port.
        /// </summary>
        public static JToken Post(int port, string api, object body)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://localhost:{port}/{api}");
            request.Method = "POST";
            request.Timeout = 300000;
            byte[] data = Encoding.UTF8.GetBytes(body == null ? "" : JsonConvert.SerializeObject(body));
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string text = reader.ReadToEnd();
                return response.ContentType == "application/json" ? JToken.Parse(text) : new JValue(text);
            }
        }

        /// <summary>
        /// Waits until the started program's API server listens, and returns its port.
        /// </summary>
        public static int WaitForPort(Process process, string log)
        {
            for (int i = 0; i < 1200; i++)
            {
                int port = ListeningPort(process.Id);
                if (port != 0 && Accepts(port))
                    return port;
                if (process.HasExited)
                    throw new Exception("qualanix.exe ended: " + File.ReadAllText(log));
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("qualanix.exe did not start its API server");
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                    client.Connect("localhost", port);
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;   // Mono's listener turns connections away for a moment after it starts
            }
        }

        /// <summary>
        /// The port (8080 and up, as the program searches) that the process listens on, 0 while none.
        /// </summary>
        private static int ListeningPort(int pid)
        {
            var start = new ProcessStartInfo("ss", "-ltnpH") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process ss = Process.Start(start))
            {
                foreach (string line in ss.StandardOutput.ReadToEnd().Split('\n').Where(l => l.Contains("pid=" + pid + ",")))
                {
                    string local = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3];
                    int port = int.Parse(local.Substring(local.LastIndexOf(':') + 1));
                    if (port >= 8080 && port <= 8090)
                        return port;
                }
            }
            return 0;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    using (var master = StandIn.Open("master"))
                        StandIn.Execute(master, $"DROP DATABASE [{Database}]");
                    break;
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    System.Threading.Thread.Sleep(250);   // the program's sessions are still closing
                }
            }
            Directory.Delete(Home, true);
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
