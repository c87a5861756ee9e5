// Test helper: where the SQL Server stand-in listens and with which login (env SQLSERVER_<KEY>, else
// stubs/SqlServer/sqlserver.settings), and a scratch database made with CREATE DATABASE and dropped after.
using System;
using System.Data.SqlClient;
using System.IO;

namespace SqlServer.Tests
{
    /// <summary>
    /// Resolves the host, port and login for the server and opens connections; every value comes
    /// from Setting, so environment variables alone can point the tests elsewhere.
    /// </summary>
    public static class StandIn
    {
        /// <summary>
        /// Tries SQLSERVER_&lt;key&gt; first. Otherwise it walks up from the output folder to the
        /// first directory holding stubs/SqlServer/sqlserver.settings and takes the first line
        /// starting with key=. If that file lacks the key, the search stops there and the fallback
        /// is returned.
        /// </summary>
        static string Setting(string key, string fallback)
        {
            var env = Environment.GetEnvironmentVariable("SQLSERVER_" + key);
            if (!string.IsNullOrEmpty(env)) return env;
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var file = Path.Combine(dir.FullName, "stubs", "SqlServer", "sqlserver.settings");
                if (!File.Exists(file)) continue;
                foreach (var line in File.ReadAllLines(file))
                    if (line.StartsWith(key + "=")) return line.Substring(key.Length + 1).Trim();
                break;
            }
            return fallback;
        }

        public static string Server => Setting("LISTEN_HOST", "127.0.0.1") + "," + Setting("LISTEN_PORT", "1433");

        /// <summary>
        /// A password argument overrides the configured one. Pooling=false makes each dispose close
        /// the real connection, so these helpers leave no idle sessions on a database.
        /// </summary>
        public static string ConnectionString(string database, string password = null) =>
            $"Data Source={Server};Initial Catalog={database};User Id={Setting("LOGIN_USER", "sa")};" +
            $"Password={password ?? Setting("LOGIN_PASSWORD", "")};Pooling=false;";

        /// <summary>
        /// The caller owns the opened connection and must dispose it.
        /// </summary>
        public static SqlConnection Open(string database)
        {
            var c = new SqlConnection(ConnectionString(database));
            c.Open();
            return c;
        }

        public static int Execute(SqlConnection c, string sql)
        {
            using (var cmd = new SqlCommand(sql, c)) return cmd.ExecuteNonQuery();
        }

        public static object Scalar(SqlConnection c, string sql)
        {
            using (var cmd = new SqlCommand(sql, c)) return cmd.ExecuteScalar();
        }
    }

    /// <summary>A database of its own for one test: CREATE DATABASE now, DROP DATABASE on Dispose.</summary>
    public sealed class TempDatabase : IDisposable
    {
        public readonly string Name = "test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public TempDatabase()
        {
            using (var m = StandIn.Open("master")) StandIn.Execute(m, $"CREATE DATABASE [{Name}]");
        }

        public SqlConnection Open() => StandIn.Open(Name);

        public void Dispose()
        {
            // Connections from Open must be disposed first, since SQL Server refuses to drop a
            // database that is in use.
            using (var m = StandIn.Open("master")) StandIn.Execute(m, $"DROP DATABASE [{Name}]");
        }
    }
}
