// QUALANIXApp.HelpIndicatorList.cs

using System;
using System.Data.SqlClient;

namespace QUALANIX
{
    /// <summary>
    /// Window that contains a short description of each quality indicator.
    /// </summary>
    public class HelpIndicatorList : HelpWindow
    {
        public HelpIndicatorList()
        {
        }


        /// <summary>
        /// ShowHelp
        /// </summary>
        protected override void ShowHelp()
        {
            // The stored connection string is passed through global.ExtractStringFromSS before
            // use. conn is closed again in finally whether or not the query succeeds.
            SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            SqlDataReader dr = null;
            try
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand("SELECT module, indicator_number, name, description, target FROM indicators " +
                    " WHERE is_selected = 'Y' ORDER BY target, module, indicator_number", conn);
                dr = cmd.ExecuteReader();

                // type holds the previous row's target, starting at the marker "first". Because
                // rows are sorted by target first, each target gets one Header, and a blank line
                // goes before each group except the first. For example, targets A, A, B give
                // Header A, two sections, a blank line, then Header B.
                string type = "first";
                while (dr.Read())
                {
                    string module = dr.GetString(0);
                    int number = dr.GetInt16(1);
                    string name = dr.GetString(2);
                    string description = dr.GetString(3);
                    string target = dr.GetString(4);
                    if (!type.Equals(target))
                    {
                        if (!type.Equals("first"))
                        {
                            BodyText("\n");
                        }
                        Header(target + " Indicators");
                        type = target;
                    }
                    Section(module + " " + number + " " + name);
                    BodyText(description + "\n");
                }

                conn.Close();
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; any other exception still leaves ShowHelp
                // after finally runs.
                global.Logger.ShowError(ex);
            }
            finally
            {
                // The reader is closed before the connection. This nested try logs a failure while
                // closing instead of letting it escape from finally.
                try
                {
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                    }
                    conn.Close();
                }
                catch (Exception ex)
                {
                    global.Logger.ShowError(ex);
                }
            }
        }
    }
}
