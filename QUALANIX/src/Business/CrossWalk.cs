using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using QUALANIX.Models;
using QUALANIX.FileImportProcess;

namespace QUALANIX.Business
{
    /// <summary>
    /// Singleton that saves crosswalk mappings into STAGE_VALUES and writes info rows to
    /// dataset_column_errors. Failures are not thrown; each step is judged by passing the log
    /// message count taken before it to isErrorLog, and the newest log message is returned.
    /// </summary>
    public class CrossWalk
    {
        #region Singleton
        private static CrossWalk crosswalker;
        private static LogMsgHandler logHandler;

        /// <summary>
        /// logHandler is created only together with the first instance, so every caller must go
        /// through GetInstance before either field is used.
        /// </summary>
        public static CrossWalk GetInstance()
        {
            if (crosswalker == null)
            {
                logHandler = new LogMsgHandler();
                crosswalker = new CrossWalk();
            }
            return crosswalker;
        }//getInstance

        #endregion

        #region PUBlIC:  ...........................

        /// <summary>
        /// Get the crosswalk vars.  Called from PAGE LOAD.
        /// </summary>
        /// <returns></returns>
        public object GetCrossWalkVars()
        {
            int errorCount;
            // The count is taken before the WCrosswalk constructor runs, so errors it logs are
            // caught. If the newest message is the invalid-column-mapping text, loading still goes
            // ahead and the vars are returned.
            errorCount = logHandler.logMsgCount();
            //We need a copy of our configs in the global object...
            WCrosswalk cw = new WCrosswalk();
            //See if error at get config step on client load
            if ((logHandler.isErrorLog(errorCount)) && (@global.logMsg[(@global.logMsg.Count - 1)].logTxt != "Found invalid column mapping already referenced in the database."))
            {
                //error
                return ( new { success = false, message = @global.logMsg[(@global.logMsg.Count - 1)].logTxt });
            }
            List<CrossWalkVariables> cwVars = cw.GetCrossWalkVars();
            // Called only after the vars have been read.
            cw.closeClass();
            return (new { success = true, message = cwVars });
        }

        /// <summary>
        ///  Called from the CLIENT.CrossWalk.SaveCrossWalk
        /// </summary>
        /// <param name="vars"></param>
        /// <returns></returns>
        public object SaveCrossWalkVars(CrossWalkVariables[] vars)
        {
            int errorCount;

            //do updates...
            errorCount = logHandler.logMsgCount();
            
            // This method catches its own exceptions and returns, so a failure shows up only as a
            // new log message.
            UpdateCrossWalkData(vars);
            //If error, stop
            if (logHandler.isErrorLog(errorCount))
            {
                return (new { success = false, message = @global.logMsg[(@global.logMsg.Count - 1)].logTxt });
            }
           
            // The count is taken again so messages from the update step are not counted twice.
            errorCount = logHandler.logMsgCount();
            // Reached only when the mapping update logged no error.
            UpdateDataCheckLog(vars);

            //If error, stop
            if (logHandler.isErrorLog(errorCount))
            {
                return (new { success = false, message = @global.logMsg[(@global.logMsg.Count - 1)].logTxt });
            }
            return (new { success = true }); ;
        }


        #endregion

        #region PRIVATE:  ...........................

        /// <summary>
        /// Clears dataset_value_id on every row with num_occurrences &gt; 0, then sets it for each
        /// column/value pair in vars. A pair not present in vars stays null after the reset; rows
        /// with num_occurrences 0 are not touched by the reset.
        /// </summary>
        private void UpdateCrossWalkData(CrossWalkVariables[] vars)
        {
            SqlConnection cnn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
            SqlCommand dbcmd = null;
            SqlTransaction tran = null;
            int i;

            //need to reset the data first
            dbcmd = new SqlCommand("UPDATE STAGE_VALUES  set dataset_value_id = null Where num_occurrences > 0", cnn);

            try
            {
                cnn.Open();
                tran = cnn.BeginTransaction();
                dbcmd.Transaction = tran;
                // The reset must run first so that mappings left out of vars do not keep their old
                // id.
                dbcmd.ExecuteNonQuery();   //run the reset

                //Then we need to UPDATE
                dbcmd = new SqlCommand("UPDATE STAGE_VALUES  set dataset_value_id = @tg  WHERE target_column = @col  AND (value = @val OR value IS NULL AND @val IS NULL)",cnn, tran);
                dbcmd.Prepare();
                SqlParameter colParam = new SqlParameter("@col", System.Data.SqlDbType.VarChar, 50);
                SqlParameter tgParam = new SqlParameter("@tg", System.Data.SqlDbType.SmallInt, 4);
                SqlParameter valParam = new SqlParameter("@val", System.Data.SqlDbType.VarChar, 30);
                // Each parameter is added once and only its Value is overwritten for each row.
                dbcmd.Parameters.Add(colParam);//adding parameters once outside the loop and then assiging values thw way Process uses seems to work better
                dbcmd.Parameters.Add(tgParam);
                dbcmd.Parameters.Add(valParam);

                //Run the update for each value of the specific target column  
                for (i = 0; i < vars.Length; i++)
                {
                    List<inputValue> inputs = vars[i].inputValues;
                    colParam.Value = vars[i].qiName;

                    for (int j = 0; j < inputs.Count; j++)
                    {
                        tgParam.Value = inputs[j].qiMapping;
                        // The WHERE clause tests value IS NULL AND @val IS NULL, because value =
                        // NULL is never true in SQL. DBNull makes @val send an actual NULL; a C#
                        // null Value counts as an unsupplied parameter.
                        if (inputs[j].value == null)
                            valParam.Value = System.DBNull.Value;//when using null to replace null it fails, so need to sub DBNull
                        else
                            valParam.Value = inputs[j].value;
                        dbcmd.ExecuteNonQuery();   //run the update
                    }
                }
                tran.Commit();
            }
            catch (SqlException caught)
            {
                @global.Logger.ShowError("SQL exception error in SQL Command: " + dbcmd.CommandText, caught);
                // The reset and the updates run in one transaction, which is rolled back when it
                // was not committed.
                return;
            }
            catch (System.Exception caught)
            {
                @global.Logger.ShowError("Error in SQL Command: " + dbcmd.CommandText, caught);
                return;
            }
            finally
            {
                if (tran != null && tran.Connection != null)
                {
                    tran.Rollback();
                }
                if (cnn != null)
                {
                    cnn.Close();
                }
            }

        }

        //UPDATE CROSSWALK BASED ON QI INPUT VALUES (NON-REFERENCE VALUES)
        private void UpdateDataCheckLog(CrossWalkVariables[] vars)
        {
            // Removes the pass-1 rows for every target column found in stage_values, not only
            // those in vars, then inserts at most two rows for each variable.
            SqlConnection cnn = new SqlConnection(@global.ExtractStringFromSS(@global.dbSecureConnString));
            SqlCommand dbcmd = null;
            int i;

            //need to reset the data first
            //The severity value will always be zero - it is in the query to make it easier to merge with crosswalk_errors table
            dbcmd = new SqlCommand("Delete From dataset_column_errors Where target_column in (Select Distinct (target_column) From stage_values) and pass =1", cnn);
            
            try
            {
                cnn.Open();
                dbcmd.ExecuteNonQuery();

                //Then we need to INSERT
                dbcmd = new SqlCommand("INSERT INTO dataset_column_errors  (target_column, pass, severity, num_rows, message)  VALUES (@target_column, @pass, @severity, @num_rows, @message)", cnn);
                SqlParameter targetCol = new SqlParameter("@target_column", System.Data.SqlDbType.VarChar, 50);
                SqlParameter passParam = new SqlParameter("@pass", System.Data.SqlDbType.SmallInt);
                SqlParameter severityParam = new SqlParameter("@severity", System.Data.SqlDbType.SmallInt);
                SqlParameter numRowsParam = new SqlParameter("@num_rows", System.Data.SqlDbType.Int);
                SqlParameter messageParam = new SqlParameter("@message", System.Data.SqlDbType.VarChar, 200);
                dbcmd.Parameters.Add(targetCol);
                dbcmd.Parameters.Add(passParam);
                dbcmd.Parameters.Add(severityParam);
                dbcmd.Parameters.Add(numRowsParam);
                dbcmd.Parameters.Add(messageParam);

                // Every inserted row gets pass 1 and severity 0.
                passParam.Value = 1;//Always 1 now
                severityParam.Value = 0;//Always zero for now

                //Run the update for each value of the specific target column  
                for (i = 0; i < vars.Length; i++)
                {
                    List<inputValue> inputs = vars[i].inputValues;
                    bool metNull = false;
                    bool metExcluded = false;
                    int nullCount = 0;
                    int excludedCount = 0;

                    targetCol.Value = vars[i].qiName;

                    //GO THROUGH EVERY VALUE
                    //Introduced -to represent "don't load" or a row exclusion.  Any value display with a prefix -  
                    //is a row exclusion and not shown to the user on selection modal.
                    //value of -1 represents the row exclusion in db.
                    for (int j = 0; j < inputs.Count; j++)
                    {
                        // qiMapping 0 means the value maps to null, and -1 means the row is
                        // excluded. Counts are summed per kind; for example, two values with
                        // counts 3 and 5 both mapped to 0 give one row with num_rows 8.
                        if ((inputs[j].qiMapping == 0) || (inputs[j].qiMapping == -1))
                        {
                            if (inputs[j].qiMapping == 0)
                            {//try passing this info back to client - user will have to guess what it my refer to...
                                metNull = true;
                                nullCount = nullCount + inputs[j].count;
                            }
                            else if (inputs[j].qiMapping == -1)
                            {
                                metExcluded = true;
                                excludedCount = excludedCount + inputs[j].count;
                            }
                        }
                    }

                    // A column with neither kind of mapping gets no row.
                    if (metNull == true)
                    {
                        messageParam.Value = "Value mapped to null based on crosswalk (info)";
                        numRowsParam.Value = nullCount;
                        dbcmd.ExecuteNonQuery();   //run the insert
                    }
                    if (metExcluded == true)
                    {
                        messageParam.Value = "Rows excluded because the value a crosswalk selection";
                        numRowsParam.Value = excludedCount;
                        dbcmd.ExecuteNonQuery();   //run the insert
                    }
                }
            }
            catch (SqlException caught)
            {
                @global.Logger.ShowError("SQL exception error in SQL Command: " + dbcmd.CommandText, caught);
                return;
            }
            catch (System.Exception caught)
            {
                @global.Logger.ShowError("Error in SQL Command: " + dbcmd.CommandText, caught);
                return;
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }
            }
        }
        #endregion
    }
}
