using System;
using System.Windows.Forms;

using QUALANIX.WinQI.Common;

namespace QUALANIX
{
    class MainApp
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            //Encrypt the credentials that are sitting inuseradata_dir/RegKeyConfig.txt
            if (args.Length == 2)
            {
                if (args[0].Equals("EncryptRegistry"))
                    EncryptRegistryCredentials(args[1]);
                else
                {
                    global.args = args;
                    Application.Run(new LoadPopulation());
                    // Runs after the form closes, so credentials written in plain text are
                    // encrypted once they have been used.
                    EncryptRegistryCredentials(args[1]);
                }
            }
        }

        /// <summary>
        /// Overwrites the stored username and password with their encrypted forms. Values that are
        /// encrypted already are decrypted first, so they are never encrypted twice.
        /// </summary>
        private static void EncryptRegistryCredentials(string filePath)
        {
            string keyName1 = "IS_SQLSERVER_USERNAME";
            string keyName2 = "IS_SQLSERVER_PASSWORD";
            ConfigFile.Initialize(filePath);
            string user = ConfigFile.GetKeyValue(keyName1);
            string pwd = ConfigFile.GetKeyValue(keyName2);
            ConfigFile.UpdateValue(keyName1, SymmetricEncryptionHelper.EncryptASCIIString(LoadPopulation.Decrypt(user)));
            ConfigFile.UpdateValue(keyName2, SymmetricEncryptionHelper.EncryptASCIIString(LoadPopulation.Decrypt(pwd)));

        }
    }
}
