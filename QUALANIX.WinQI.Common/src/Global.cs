using System;
using System.IO;

namespace QUALANIX.WinQI.Common
{
    /// <summary>
    /// Settings shared by the program and the loader tools: where the two configuration files are,
    /// and the bitness label of this machine.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The product's default configuration, installed beside the program.
        /// </summary>
        public static string DEFAULTCONFIGKEY_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "product.config");

        /// <summary>
        /// The user's configuration, a copy of the default made on first start.
        /// </summary>
        public static string CONFIGKEY_FILE = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QUALANIX", "WinQI", "user.config");

        public static string OSBitVersion = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";

        /// <summary>
        /// Fills the folder keys that the file leaves empty or lacks: the common data folder is
        /// where the product is installed (its DB folder lies there), the user folder is the one
        /// the user configuration lives in.
        /// </summary>
        public static void UpdateMissingConfigValues(string file)
        {
            ConfigFile.Initialize(file);
            if (string.IsNullOrEmpty(ConfigFile.GetKeyValue("COMMONAPPDATA_DIR")))
                ConfigFile.UpdateValue("COMMONAPPDATA_DIR", Path.GetDirectoryName(DEFAULTCONFIGKEY_FILE));
            if (string.IsNullOrEmpty(ConfigFile.GetKeyValue("USERAPPDATA_DIR")))
                ConfigFile.UpdateValue("USERAPPDATA_DIR", Path.GetDirectoryName(CONFIGKEY_FILE));
        }
    }
}
