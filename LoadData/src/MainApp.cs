/*
 * Entry point that, given exactly two arguments, either encrypts the stored database login in a
 * key configuration file or opens the loader window, depending on the first argument; any other
 * argument count does nothing.
 */
using System;
using System.Windows.Forms;

using QUALANIX.WinQI.Common;

namespace QUALANIX
{
    class MainApp
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 2)
            {
                if (args[0].Equals("EncryptRegistry"))
                {
                    EncryptRegistryCredentials(args[1]);
                }
                else
                {
                    // Kept for RunLoad, which expects the folder first and the configuration file
                    // second.
                    global.args = args;
                    Application.Run(new LoadData());
                }
            }

        }

        /// <summary>
        /// Encrypts the username and password and writes each back under the same key; the stored
        /// values are not checked first, so each run encrypts whatever is there.
        /// </summary>
        private static void EncryptRegistryCredentials(string filePath)
        { 
            const string usernameKey = "IS_SQLSERVER_USERNAME";
            const string passwordKey = "IS_SQLSERVER_PASSWORD";

            ConfigFile.Initialize(filePath);

            string username = ConfigFile.GetKeyValue(usernameKey);
            string password = ConfigFile.GetKeyValue(passwordKey);

            ConfigFile.UpdateValue(usernameKey, SymmetricEncryptionHelper.EncryptASCIIString(username));
            ConfigFile.UpdateValue(passwordKey, SymmetricEncryptionHelper.EncryptASCIIString(password));
        }
    
    }
}
