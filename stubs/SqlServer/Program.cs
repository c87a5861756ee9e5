// SQL Server stand-in: entry point and settings. Listens for TDS clients (Mono's SqlClient) and serves
// each connection from PostgreSQL (see Connection.cs, Session.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>KEY=VALUE settings: file (sqlserver.settings, or SQLSERVER_SETTINGS), then env SQLSERVER_KEY, then KEY=VALUE arguments.</summary>
    sealed class Settings
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["LISTEN_HOST"] = "127.0.0.1", ["LISTEN_PORT"] = "1433", ["LOGIN_USER"] = "sa", ["LOGIN_PASSWORD"] = "",
            ["PG_HOST"] = "/tmp/sqlserver-standin", ["PG_PORT"] = "5439", ["PG_USER"] = "postgres",
        };
        public string this[string key] => values.TryGetValue(key, out var v) ? v : "";

        public static Settings Load(string[] args)
        {
            var s = new Settings();
            string file = Environment.GetEnvironmentVariable("SQLSERVER_SETTINGS");
            foreach (var a in args) if (a.StartsWith("--settings=")) file = a.Substring(11);
            if (string.IsNullOrEmpty(file))
                foreach (var dir in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    if (File.Exists(Path.Combine(dir, "sqlserver.settings"))) { file = Path.Combine(dir, "sqlserver.settings"); break; }
            if (!string.IsNullOrEmpty(file))
                foreach (var line in File.ReadAllLines(file)) s.Set(line);
            foreach (var key in new List<string>(s.values.Keys))
            {
                var env = Environment.GetEnvironmentVariable("SQLSERVER_" + key);
                if (env != null) s.values[key] = env;
            }
            foreach (var a in args) if (!a.StartsWith("--")) s.Set(a);
            return s;
        }

        void Set(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int eq = line.IndexOf('=');
            if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    static class Program
    {
        public static Settings Settings;

        static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Settings = SqlServerStandIn.Settings.Load(args);
            try { Pg.Init(Settings); }
            catch (Exception e) { Console.Error.WriteLine("PostgreSQL not reachable: " + e.Message); return 1; }
            var listener = new TcpListener(IPAddress.Parse(Settings["LISTEN_HOST"]), int.Parse(Settings["LISTEN_PORT"]));
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on {Settings["LISTEN_HOST"]},{Settings["LISTEN_PORT"]}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var c = new Connection(client);
                new Thread(c.Run) { IsBackground = true, Name = "tds-conn" }.Start();
            }
        }

    }
}
