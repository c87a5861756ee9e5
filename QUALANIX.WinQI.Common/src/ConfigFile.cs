using System;
using System.Collections.Generic;
using System.IO;

namespace QUALANIX.WinQI.Common
{
    /// <summary>
    /// The configuration file that stands in for the installer's registry keys: one KEY=VALUE per
    /// line; blank lines and lines starting with '#' are kept as they are. One file is current for
    /// the whole process; Initialize switches to another.
    /// </summary>
    public static class ConfigFile
    {
        private static readonly object sync = new object();
        private static string currentPath;
        private static List<string> lines = new List<string>();

        /// <summary>
        /// Makes the file current and reads it. A file that does not exist yet reads as empty; a
        /// line that is not KEY=VALUE throws FormatException and leaves the current file as it was.
        /// </summary>
        public static void Initialize(string path)
        {
            List<string> read = new List<string>();
            if (File.Exists(path))
            {
                read.AddRange(File.ReadAllLines(path));
                for (int i = 0; i < read.Count; i++)
                {
                    string line = read[i].Trim();
                    if (line.Length > 0 && !line.StartsWith("#") && line.IndexOf('=') < 1)
                        throw new FormatException(string.Format("{0}, line {1}: expected KEY=VALUE", path, i + 1));
                }
            }
            lock (sync)
            {
                currentPath = path;
                lines = read;
            }
        }

        /// <summary>
        /// The value of the key in the current file, or null when the key is not there.
        /// </summary>
        public static string GetKeyValue(string key)
        {
            lock (sync)
            {
                int index = FindKey(key);
                return index < 0 ? null : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Replaces the key's value, or adds the key when it is not there, and writes the file at once.
        /// </summary>
        public static void UpdateValue(string key, string value)
        {
            lock (sync)
            {
                if (currentPath == null)
                    throw new InvalidOperationException("ConfigFile.Initialize was not called");
                string line = key + "=" + (value ?? "");
                int index = FindKey(key);
                if (index < 0)
                    lines.Add(line);
                else
                    lines[index] = line;
                File.WriteAllLines(currentPath, lines);
            }
        }

        /// <summary>
        /// The folder named by the key, ending with a separator so that names can be appended; the
        /// default when the key is missing or empty. The folder is not created.
        /// </summary>
        public static string GetDirFromFile(string key, string defaultDir)
        {
            string dir = GetKeyValue(key);
            if (string.IsNullOrEmpty(dir))
                return defaultDir;
            return dir.EndsWith("\\") || dir.EndsWith("/") ? dir : dir + Path.DirectorySeparatorChar;
        }

        private static int FindKey(string key)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && !lines[i].TrimStart().StartsWith("#")
                    && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
