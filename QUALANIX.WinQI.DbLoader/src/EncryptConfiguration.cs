/*
 * Adds one action step that reads the SQL Server username and password entries from the
 * configuration file and writes each back encrypted by SymmetricEncryptionHelper; Configure
 * ignores its container and options.
 */
using QUALANIX.WinQI.Common;
using QUALANIX.WinQI.DbLoader.Actions.Framework;
using QUALANIX.WinQI.DbLoader.StatusUI;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;

namespace QUALANIX.WinQI.DbLoader.Actions
{
    public class EncryptConfiguration : IAction
    {
        /// <summary>
        /// The IProgress argument is never used, so this step reports no progress.
        /// </summary>
        private void EncryptRegistryCredentials(IProgress unused)
        {

            string usernamekey = "IS_SQLSERVER_USERNAME";
            string passwordkey="IS_SQLSERVER_PASSWORD";

            string username = ConfigFile.GetKeyValue(usernamekey);
            string password = ConfigFile.GetKeyValue(passwordkey);

            // Each stored value is replaced by its ciphertext, so running this step again would
            // encrypt the already encrypted text.
            ConfigFile.UpdateValue(usernamekey, SymmetricEncryptionHelper.EncryptASCIIString(username));
            ConfigFile.UpdateValue(passwordkey, SymmetricEncryptionHelper.EncryptASCIIString(password));

        }

        public void Configure(UnityContainer di, Dictionary<string, string> options)
        {

        }

        public IEnumerable<ActionStep> GetSteps()
        {
            yield return new ActionStep(new Action<IProgress>(EncryptRegistryCredentials), "Encrypting database connection information");
        }

    }
}
