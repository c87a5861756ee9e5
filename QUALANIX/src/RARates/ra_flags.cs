using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;

namespace RARates
{
    /// <summary>
    /// Fills the table ra_flags, one row per discharge, with a 1/0 column per comorbidity, read by
    /// the risk-adjustment queries (Left Join ra_flags raf ON dm.row_number = raf.row_number). The
    /// comorbidities are bits of discharge_main.comorb_flag1..3; the table comorbidities gives for
    /// each one its column name (name), the flag column (discharge_var) and the bit (mask).
    /// </summary>
    public class ra_flags
    {
        public ra_flags()
        {
        }

        /// <summary>
        /// Replaces every row of ra_flags with the flags of the discharges now in discharge_main.
        /// </summary>
        public void SetRAFlags()
        {
            using (SqlConnection conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString)))
            {
                DataTable comorbidities;
                try
                {
                    comorbidities = SqlHelper.ExecuteDataset(conn, CommandType.Text,
                        "SELECT name, discharge_var, mask FROM comorbidities ORDER BY id").Tables[0];
                }
                catch (SqlException se)
                {
                    throw new Exception("ra_flags.SetRAFlags; Getting comorbidities", se);
                }

                string columns = "row_number";
                string values = "row_number";
                List<SqlParameter> masks = new List<SqlParameter>();
                foreach (DataRow row in comorbidities.Rows)
                {
                    string flag = (string)row["discharge_var"];
                    // The flag column goes into the query text, so only the three known columns
                    // are accepted.
                    if (flag != "comorb_flag1" && flag != "comorb_flag2" && flag != "comorb_flag3")
                        throw new Exception("Datbase error - unknown comorbidity variable - " + flag);
                    string mask = "@mask" + masks.Count;
                    masks.Add(new SqlParameter(mask, Convert.ToInt32(row["mask"])));
                    columns += ", [" + ((string)row["name"]).Replace("]", "]]") + "]";
                    values += ", CASE WHEN (" + flag + " & " + mask + ") <> 0 THEN 1 ELSE 0 END";
                }

                try
                {
                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text, "DELETE FROM ra_flags");
                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text,
                        "INSERT INTO ra_flags (" + columns + ") SELECT " + values + " FROM discharge_main",
                        masks.ToArray());
                }
                catch (SqlException se)
                {
                    throw new Exception("ra_flags.SetRAFlags; Writing ra_flags", se);
                }
            }
        }
    }
}
