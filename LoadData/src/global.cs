/*
 * Shared static settings for the loader: the connection string, which starts as a local
 * integrated-security default and is replaced once the configuration file is read; the
 * command-line arguments; and per-user and common data folders, each ending in a backslash.
 */
using System.Windows.Forms;
using System.IO;

namespace QUALANIX
{
    public class global
    {
        public const string ReleaseDate    = "August 31, 2005";
        public const string ReleaseVersion = "1.0";

        public static string dsn = "Data Source=(local)\\ahrqqi;Initial Catalog=qualityindicators;Integrated Security=SSPI;Data Provider=SQLOLEDB ;";

        public static string[] args = null;

        public static string USERAPPDATADIR_KEY = "USERAPPDATA_DIR";
        public static string COMMONAPPDATADIR_KEY = "COMMONAPPDATA_DIR";

        public static string UserAppDataFiles = Path.GetDirectoryName(Application.UserAppDataPath) + @"\";   
        /// <summary>
        /// GetDirectoryName drops the last segment of the path Application returns, so this folder
        /// is one level above it.
        /// </summary>
        public static string CommonAppDataFiles = Path.GetDirectoryName(Application.CommonAppDataPath) + @"\";
    }
}
