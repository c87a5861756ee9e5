/*
 * Reads the action list, builds one connection string from the current configuration file and runs
 * the actions in list order. Each action is configured just before its steps run, so a later
 * action can rely on what an earlier one's steps did. Progress goes both to the Progress event and
 * to an IProgress: the status window when ShowStatusWindow was called first, otherwise a sink that
 * drops messages.
 */
using Microsoft.Practices.Unity;
using QUALANIX.WinQI.Common;
using QUALANIX.WinQI.DbLoader.Actions.Framework;
using QUALANIX.WinQI.DbLoader.StatusUI;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace QUALANIX.WinQI.DbLoader
{
    public class DbLoaderProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The 1-based position of the action in the list; every step of one action reports the
        /// same number.
        /// </summary>
        public int CurrentActionNumber { get; set; }
        public int TotalActionCount { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// Builds the database from a folder: the file DbLoader.txt there lists the actions to run,
    /// one a line, as "ActionName key=value; key=value" ('#' starts a comment line). Each action
    /// gets its options plus Folder (this folder) and ConnectionString (the database named by the
    /// current configuration file).
    /// </summary>
    public class DbLoader
    {
        public const string ActionListFile = "DbLoader.txt";

        private readonly string folder;
        private StatusWindow statusWindow;

        public event EventHandler<DbLoaderProgressEventArgs> Progress;

        public DbLoader(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Runs every step of every listed action in order. The first step that fails stops the
        /// load: the exception names the step's caption.
        /// </summary>
        public void Execute()
        {
            List<KeyValuePair<IAction, Dictionary<string, string>>> actions = ReadActions();
            UnityContainer container = new UnityContainer();
            string connectionString = ConnectionStringFromConfigFile();
            // The window is read once here, so showing it after Execute has started does not
            // affect this run.
            IProgress progress = (IProgress)statusWindow ?? new NoProgress();

            for (int i = 0; i < actions.Count; i++)
            {
                Dictionary<string, string> options = actions[i].Value;
                // The options dictionary ignores case, so these overwrite any folder or
                // connectionstring option written on the action's line.
                options["Folder"] = folder;
                options["ConnectionString"] = connectionString;
                // The same container goes to every action of this run.
                actions[i].Key.Configure(container, options);

                // GetSteps is enumerated only after Configure, and each step runs as soon as it is
                // yielded.
                foreach (ActionStep step in actions[i].Key.GetSteps())
                {
                    Progress?.Invoke(this, new DbLoaderProgressEventArgs { CurrentActionNumber = i + 1, TotalActionCount = actions.Count, Caption = step.Caption });
                    progress.Report(String.Format("Step {0} of {1}: {2}", i + 1, actions.Count, step.Caption));
                    try
                    {
                        step.Step(progress);
                    }
                    catch (Exception ex)
                    {
                        // Only failures inside a step are wrapped; an error in Configure, such as
                        // a missing option key, escapes as it is.
                        throw new Exception(step.Caption + " failed: " + ex.Message, ex);
                    }
                }
            }
        }

        public void ShowStatusWindow(IntPtr owner)
        {
            statusWindow = new StatusWindow();
            statusWindow.ShowNear(owner);
        }

        public void CloseStatusWindow()
        {
            if (statusWindow != null)
            {
                statusWindow.Close();
                statusWindow = null;
            }
        }

        private List<KeyValuePair<IAction, Dictionary<string, string>>> ReadActions()
        {
            var actions = new List<KeyValuePair<IAction, Dictionary<string, string>>>();
            foreach (string raw in File.ReadAllLines(Path.Combine(folder, ActionListFile)))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                string name = line.Split(' ')[0];
                // Looks up the simple class name among the IAction types of this assembly. The
                // type needs a public parameterless constructor for Activator.CreateInstance
                // below.
                Type type = typeof(DbLoader).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(IAction).IsAssignableFrom(t));
                if (type == null)
                    throw new InvalidOperationException("Unknown database loader action: " + name);

                var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Example: "SqlScript File=create.sql; X=a=b" gives File=create.sql and X=a=b,
                // since only the first '=' splits. Entries with no '=', or starting with one, are
                // skipped, and a repeated key keeps its last value.
                foreach (string option in line.Substring(name.Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = option.IndexOf('=');
                    if (eq > 0)
                        options[option.Substring(0, eq).Trim()] = option.Substring(eq + 1).Trim();
                }
                actions.Add(new KeyValuePair<IAction, Dictionary<string, string>>((IAction)Activator.CreateInstance(type), options));
            }
            return actions;
        }

        /// <summary>
        /// The connection to the database that the current configuration file names, with SQL or
        /// Windows login as IS_SQLSERVER_AUTHENTICATION says. The stored login may be encrypted
        /// (by the program or the EncryptConfiguration action) or, before that action, plain.
        /// </summary>
        public static string ConnectionStringFromConfigFile()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = ConfigFile.GetKeyValue("IS_SQLSERVER_SERVER");
            string database = ConfigFile.GetKeyValue("IS_SQLSERVER_DATABASE");
            builder.InitialCatalog = String.IsNullOrEmpty(database) ? "qualityindicators" : database;
            // Only the exact value 1 selects SQL login; a missing key or any other value uses
            // Windows login.
            if (ConfigFile.GetKeyValue("IS_SQLSERVER_AUTHENTICATION") == "1")
            {
                builder.UserID = Decrypt(ConfigFile.GetKeyValue("IS_SQLSERVER_USERNAME"));
                builder.Password = Decrypt(ConfigFile.GetKeyValue("IS_SQLSERVER_PASSWORD"));
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        private static string Decrypt(string value)
        {
            try
            {
                // A missing key gives null here, which becomes an empty string.
                return SymmetricEncryptionHelper.DecryptASCIIString(value) ?? "";
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // A value that is not encrypted is taken as plain text: "sa" is not valid Base64,
                // so FromBase64String throws FormatException and "sa" comes back unchanged.
                return value;
            }
        }

        private class NoProgress : IProgress
        {
            public void Report(string message)
            {
            }
        }
    }
}
