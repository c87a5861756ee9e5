using Microsoft.Practices.Unity;
using QUALANIX.WinQI.DbLoader.Actions.Framework;
using QUALANIX.WinQI.DbLoader.StatusUI;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace QUALANIX.WinQI.DbLoader.Actions
{
    /// <summary>
    /// Checks that the database can hold the program's data: the login reaches it and may read
    /// its options table. Throws when it can't.
    /// </summary>
    public class ValidatePrerequisites : IAction
    {
        private string connectionString;

        public static void StandaloneValidate(string dsn)
        {
            using (SqlConnection cn = new SqlConnection(dsn))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT count(*) FROM qi_options", cn))
                {
                    cmd.ExecuteScalar();
                }
            }
        }

        public void Configure(UnityContainer di, Dictionary<string, string> options)
        {
            connectionString = options["ConnectionString"];
        }

        public IEnumerable<ActionStep> GetSteps()
        {
            yield return new ActionStep(p => StandaloneValidate(connectionString), "Validating the database");
        }
    }
}
