/*
 * Holds settings shared across the process: the connection string, which
 * GetDatabaseDSNandHelpLocation may replace before LoadFile uses it, the command-line arguments
 * set by Main, and the default data folders. Each folder ends in a backslash so that file names
 * can be appended directly.
 */
using System.IO;
using System.Windows.Forms;
namespace QUALANIX
{
    public class global
    {

        public const string ReleaseDate = "August 31, 2005";
        public const string ReleaseVersion = "1.0";

        public static string dsn = "Data Source=(local)\\ahrqqi;Initial Catalog=qualityindicators;Integrated Security=SSPI;Data Provider=SQLOLEDB ;";
        public static string[] args = null;


        //registry keys for files and directories
        public static string USERAPPDATADIR_KEY = "USERAPPDATA_DIR"; //registery key for user data
        public static string COMMONAPPDATADIR_KEY = "COMMONAPPDATA_DIR";
        //Default directories.
        public static string UserAppDataFiles = Path.GetDirectoryName(Application.UserAppDataPath) + @"\";
        /// <summary>
        /// CommonAppDataPath ends in a version folder, and GetDirectoryName drops it.
        /// </summary>
        public static string CommonAppDataFiles = Path.GetDirectoryName(Application.CommonAppDataPath) + @"\";

    }
}
