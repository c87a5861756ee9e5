/*
 * Runs a SQL command on a caller-supplied connection. It either fills a DataSet or returns the
 * number of rows affected. Both paths use PrepareCommand, which opens the connection only if it is
 * not already open and records whether it did so. The finally blocks then close the connection
 * only in that case, so a caller's open connection stays open. After each run the parameter
 * collection is cleared, so the caller's parameters are no longer attached to the command.
 */
using System.Data;
using System.Data.SqlClient;

namespace ZENVITRA.DataApplicationBlock
{
    /// <summary>
    /// Runs a command on a connection, in the manner of the Data Access Application Block: a
    /// connection that is not open is opened for the call and closed again afterwards; an open
    /// connection is left open.
    /// </summary>
    public sealed class SqlHelper
    {
        /// <summary>
        /// The private constructor means no instances can be made; only the static methods are
        /// used.
        /// </summary>
        private SqlHelper()
        {
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText)
        {
            // The cast to a null array picks the params overload, which runs the command without
            // parameters.
            return ExecuteDataset(connection, commandType, commandText, (SqlParameter[])null);
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            bool mustCloseConnection;
            using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters, out mustCloseConnection))
            {
                try
                {
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        // Clearing the collection detaches the parameters from this command, so
                        // the same parameter objects can be added to another command.
                        cmd.Parameters.Clear();
                        return ds;
                    }
                }
                finally
                {
                    // The connection is closed only when PrepareCommand opened it, even if Fill
                    // throws.
                    if (mustCloseConnection)
                        connection.Close();
                }
            }
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            bool mustCloseConnection;
            using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters, out mustCloseConnection))
            {
                try
                {
                    int rows = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return rows;
                }
                finally
                {
                    if (mustCloseConnection)
                        connection.Close();
                }
            }
        }

        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters, out bool mustCloseConnection)
        {
            mustCloseConnection = false;
            // Any state other than Open causes the connection to be opened here, and the caller is
            // told to close it afterwards.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                mustCloseConnection = true;
            }
            SqlCommand cmd = new SqlCommand(commandText, connection);
            cmd.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    // Null entries in the array are skipped rather than added.
                    if (p != null)
                        cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }
    }
}
