/*
 * Rebuilds the provider stratifier grouping in the database, then sets the global report options.
 * One delete and one insert run on a single connection in order, and the option settings follow
 * only if both succeed. Any failure is logged with the statement that was running.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace QUALANIX
{
	/// <summary>
	/// WebReportBuilder sets up a web-based report using the current
	/// database.
	/// </summary>
	class WebReportBuilder
	{
        /// <summary>
        /// no multiyear or filter for first cut
        /// </summary>
        public static void SetupWebReport()
        {
            // Holds the last statement tried so the catch can log it; "not set" means the failure
            // came before any statement, such as while opening the connection.
            string query = "not set";
            SqlConnection connection = null;
            SqlCommand command = null;
            try
            {
                connection = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
                connection.Open();
                // Clearing old Provider rows first stops repeated calls from stacking duplicate
                // groups.
                query = "DELETE stratifier_groups WHERE group_target = 'Provider'";
                command = new SqlCommand(query, connection);
                command.ExecuteNonQuery();
                // Adds one row per stratifier named 'Hospital ID'; if none exists, nothing is
                // inserted and no error is raised.
                query = "INSERT INTO stratifier_groups (group_number, group_target, sort_order, strat_id) " +
                     " SELECT 1, 'Provider', 1, strat.id " +
                     " FROM stratifiers strat " +
                     " WHERE strat.name = 'Hospital ID'";
                command = new SqlCommand(query, connection);
                command.ExecuteNonQuery();

               
                // An exception in either statement skips these assignments, leaving earlier option
                // values in place.
                @global.options.ApplyCellSuppression = false;
                @global.options.CalculateConfidenceInterval = true;
                @global.options.CalculateExpectedRates = false;
                @global.options.CalculateObservedRates = false;
                @global.options.CalculateRiskAdjustedRates = true;
                @global.options.CalculateSmoothedRates = false;
                @global.options.ConfidenceIntervalPercent = 95;
                @global.options.RatesPer = 1;
                @global.options.ShowIndicatorsAsColumns = false;
                @global.options.CalculateTotals = true;
               
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller is never told the setup
                // failed.
                @global.Logger.ShowQuery("Update strats", query);
                @global.Logger.ShowError(ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }
	}
}
