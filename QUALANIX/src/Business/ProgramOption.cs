/*
 * Links the program-options form to callers that pass plain dictionaries and get back anonymous
 * objects. GetProgramOptions reads the database, logging, query-performance and other sections of
 * a newly built WProgramOptions into one nested object. The Save and Test methods copy dictionary
 * values onto the controls of one shared wpo form, then call CompleteScreen or SaveAndTest on it.
 * CreateDatabase connects to the server's master database and creates, recreates or alters the
 * named database depending on the login's roles, then saves the connection settings and runs
 * DbLoader against it. GetInstance returns a single shared instance built under a lock, so every
 * caller shares wpo and isCreate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using QUALANIX.WebInterface.WebViewport;
using QUALANIX.WinQI.DbLoader;
using Microsoft.Win32;
using System.Security;
using QUALANIX.WinQI.Common.Logging;
using QUALANIX.WinQI.Common;
using System.IO;

namespace QUALANIX.Business
{

    /// <summary>
    /// Contain functions to connect to server and get program options from forms
    /// </summary>
    public class ProgramOption
    {
        /// <summary>
        /// Result flag of the last CreateDatabase call. It is set true on entry, overwritten by
        /// each step's result, set false by any caught failure, and returned as isCreate.
        /// </summary>
        private bool isCreate;
        /// <summary>
        /// Created by the first Save or Test call and reused after that, so values one call sets on
        /// the form are still there for the next call.
        /// </summary>
        protected WProgramOptions wpo;
        static ProgramOption Instance = null;
        static object _lock = new object();
        static bool isInitialConfig = false;

        /// <summary>
        /// Get one Instance of program option
        /// </summary>
        /// <returns></returns>
        public static ProgramOption GetInstance()
        {
            // The lock makes the null check and the construction one step, so callers racing on
            // the first call still share one instance.
            lock (_lock)
            {
                if (Instance == null)
                {
                    Instance = new ProgramOption();
                    // set variable for checking first load
                    isInitialConfig = @global.isInital;
                }
            }
            return Instance;
        }

        /// <summary>
        /// Gets the program options
        /// </summary>
        public Object GetProgramOptions()
        {
            // Reads from a newly built form rather than the shared wpo, so the values returned are
            // the ones that form holds right after construction.
            WProgramOptions wProgramOptions = new WProgramOptions();

            // get database config
            string serverName = wProgramOptions.Server.Text.ToString();
            List<Dictionary<string, Object>> serverAuthType = new List<Dictionary<string, Object>>();
            // Each combo item becomes a {label, selected} pair. Only the item whose index equals
            // SelectedIndex is marked selected, so a SelectedIndex of -1 marks none. Example:
            // items A, B, C with index 1 give false, true, false.
            for (int x = 0; x < wProgramOptions.AuthType.Items.Count; x++)
            {
                serverAuthType.Add( new Dictionary<string, Object>{
                    {"label", wProgramOptions.AuthType.Items[x].ToString()},
                    {"selected", x == wProgramOptions.AuthType.SelectedIndex }
                });
            }
            string database = wProgramOptions.Database.Text.ToString();
            string username = wProgramOptions.Username.Text.ToString();
            string pwd = wProgramOptions.Password.Text.ToString();

            // get Logging
            bool isSaveQILog = wProgramOptions.SaveQILog.Checked;
            string SaveLogFileName = wProgramOptions.LogFileName.Text.ToString();
            string maxLogFileSize = wProgramOptions.MaxLogFileSize.Text.ToString();
            string maxErrorPerCol = wProgramOptions.ErrorMessagesPerColumn.Text.ToString();
            string maxTotalError = wProgramOptions.TotalErrorMessages.Text.ToString();
            string freqShowMsg = wProgramOptions.rowsLoadedFreq.Text.ToString();
            bool isLogReportQueries = wProgramOptions.LogReportQueries.Checked;

            //get Query Performance
            string editFlagQuery = wProgramOptions.EditFlagQuery.Text.ToString();
            string editShortQuery = wProgramOptions.EditShortQuery.Text.ToString();
            string editLongQuery = wProgramOptions.EditLongQuery.Text.ToString();
            string editMaxRows = wProgramOptions.EditMaxRows.Text.ToString();

            // get other options
            List<Dictionary<string, Object>> colSeparator = new List<Dictionary<string, Object>>();
            // Same label/selected shape as serverAuthType, here for the column-separator choices.
            for (int x = 0; x < wProgramOptions.ColumnSeparator.Items.Count; x++)
            {
                colSeparator.Add(new Dictionary<string, Object>{
                    {"label", wProgramOptions.ColumnSeparator.Items[x].ToString()},
                    {"selected", x == wProgramOptions.ColumnSeparator.SelectedIndex }
                });
            }
            // Same label/selected shape, for the birth-weight choices.
            List<Dictionary<string, Object>> selBirthWeightOption = new List<Dictionary<string, Object>>();
            for (int x = 0; x < wProgramOptions.BirthWeightOption.Items.Count; x++)
            {
                selBirthWeightOption.Add(new Dictionary<string, Object>{
                    {"label", wProgramOptions.BirthWeightOption.Items[x].ToString()},
                    {"selected", x == wProgramOptions.BirthWeightOption.SelectedIndex }
                });
            }
            string maxHospitals = wProgramOptions.EditMaxHospitals.Text.ToString();

            // Numeric settings are returned as the raw text of their boxes, without parsing.
            // serverList comes from the registry through GetDBList.
            return new {
                Database = new { 
                    serverName = serverName,
                    serverAuthType = serverAuthType, 
                    database = database,
                    username = username,
                    pwd = pwd,
                    isReadOnly = wProgramOptions.Server.ReadOnly,
                    serverList = GetDBList(),
                    isDBAdmin = wProgramOptions.isDBAdmin()
                },
                Log = new { 
                    isSaveLog =  isSaveQILog, 
                    SaveLogFileName =  SaveLogFileName,
                    maxLogFileSize =  maxLogFileSize,
                    maxErrorPerCol =  maxErrorPerCol,
                    maxTotalError =  maxTotalError,
                    freqShowMsg =  freqShowMsg,
                    isLogReportQueries =  isLogReportQueries
                },
                QueryPerformance = new
                {                   
                    editFlagQuery = editFlagQuery,                    
                    editShortQuery = editShortQuery,
                    editLongQuery = editLongQuery,
                    editMaxRows = editMaxRows
                },
                Others = new 
                {
                    colSeparator = colSeparator,
                    selBirthWeightOption = selBirthWeightOption,
                    maxHospitals = maxHospitals
                }
            };
        }

        /// <summary>
        /// Test Database connection and save to config file.
        /// </summary>
        public Object TestAndSaveDBSetting(Dictionary<string, Object> options, bool skipLog)
        {
            // Requires the keys serverName, selAuthType, dbName, dbUsername and dbpassword. A
            // missing key throws KeyNotFoundException, and a null value throws when ToString is
            // called on it.
            if (wpo == null)
            {
                wpo = new WProgramOptions();
            }
            wpo.Server.Text = options["serverName"].ToString();
            wpo.AuthType.Text = options["selAuthType"].ToString();
            wpo.Database.Text = options["dbName"].ToString();
            wpo.Username.Text = options["dbUsername"].ToString();
            wpo.Password.Text = options["dbpassword"].ToString();

            // Returns whatever SaveAndTest produces. CreateDatabase reads a bool isSaved property
            // from this result by reflection, so the result must expose one.
            return wpo.SaveAndTest("api", skipLog);
        }

        /// <summary>
        /// Save Logging Option to ConfigFile.
        /// </summary>
        public Object SaveLoggingeOptions(Dictionary<string, Object> options)
        {
            if (wpo == null)
            {
                wpo = new WProgramOptions();
            }
            // The casts require saveLog and logQuery to arrive as boxed bool values. Any other
            // type throws InvalidCastException.
            wpo.SaveQILog.Checked = (bool)options["saveLog"];
            wpo.LogFileName.Text = options["saveLogFile"].ToString();
            wpo.MaxLogFileSize.Text = options["maxLogSize"].ToString();
            wpo.ErrorMessagesPerColumn.Text = options["errorMsg"].ToString();
            wpo.TotalErrorMessages.Text = options["totalErrorMsg"].ToString();
            wpo.rowsLoadedFreq.Text = options["freqMsg"].ToString();
            wpo.LogReportQueries.Checked = (bool)options["logQuery"];
            
            // CompleteScreen runs only after every logging control is set. The reply is {result =
            // true} whenever no exception escapes.
            wpo.CompleteScreen();
            return new
            {
                result = true
            };
        }

        /// <summary>
        /// Save Query Performance Option to ConfigFile.
        /// </summary>
        public Object SavePerformanceOptions(Dictionary<string, Object> options)
        {
            if (wpo == null)
            {
                wpo = new WProgramOptions();
            }
            wpo.EditFlagQuery.Text = options["flagQryTimeout"].ToString();
            wpo.EditShortQuery.Text = options["shortQryTimeout"].ToString();
            wpo.EditLongQuery.Text = options["longQryTimeout"].ToString();
            wpo.EditMaxRows.Text = options["maxRowsCheck"].ToString();

            // Applies the four timeout and row-limit values together, once all of them are on the
            // form.
            wpo.CompleteScreen();
            return new
            {
                result = true
            };
        }

        /// <summary>
        /// Save Others setting to ConfigFile.
        /// </summary>
        public Object SaveOtherSettings(Dictionary<string, Object> options)
        {
            if (wpo == null)
            {
                wpo = new WProgramOptions();
            }
            wpo.ColumnSeparator.Text = options["selSeparator"].ToString();
            // A null selBirthWeight is skipped and the form keeps its earlier choice. The key
            // itself must still be present.
            if (options["selBirthWeight"] != null)
            {
                wpo.BirthWeightOption.Text = options["selBirthWeight"].ToString();
            }
            wpo.EditMaxHospitals.Text = options["maxHospitals"].ToString();

            wpo.CompleteScreen();
            return new
            {
                result = true
            };
        }

        /// <summary>
        /// Returns {isCreate, errorMessage, db}. On success the settings are saved twice: first
        /// without logging to gate DbLoader, then again with logging for db. If that first save
        /// fails, it returns early with the failed save result.
        /// </summary>
        public Object CreateDatabase(Dictionary<string, Object> options)
        {
            isCreate = true;
            string errorMessage = "";
            // Only the exact label "SQL Server" maps to "SQL". Any other label, including one
            // differing only in case, passes "0" to MakeSecureDsn.
            string authType = options["selAuthType"].ToString().Equals("SQL Server")?"SQL":"0";
            
            SecureString myPwd;
            // The password is copied one character at a time into a SecureString because
            // MakeSecureDsn takes one. ExtractStringFromSS then turns the DSN back into a plain
            // string for SqlConnection.
            myPwd = new SecureString();
            myPwd.Clear();
            string password = options["dbpassword"].ToString();
            for (int k = 0; k < password.Length; k++)
            {
                char c = password[k];
                myPwd.AppendChar(c);
            }

            // Connects to master rather than the target database, because the target may not exist
            // yet or may be dropped below.
            using (SqlConnection myConn = new SqlConnection(global.ExtractStringFromSS(WProgramOptions.MakeSecureDsn(options["serverName"].ToString(), "master", authType, options["dbUsername"].ToString(), myPwd))))
            {
                try
                {
                    myConn.Open();

                    // A parameterised existence check: a count above zero means the named database
                    // already exists.
                    using(SqlCommand cmd=new SqlCommand("select count(*) from sys.databases where name= @dbName", myConn))
                    {
                        cmd.Parameters.AddWithValue("@dbName", options["dbName"].ToString());
                        if(Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                        {
                            // With sysadmin or processadmin rights, the existing database is
                            // cleared by ending its sessions, dropping it and creating it again.
                            // Without those rights it is only altered to the required collation.
                            if (hasKillProcessPermission())
                            {
                                List<string> spidList = new List<string>();
                                // Kill process
                                using (SqlCommand cmd2 = new SqlCommand("sys.sp_who2", myConn))
                                {
                                    cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                                    // sp_who2 lists the server's sessions. Rows whose DBName
                                    // matches the target, ignoring case, supply the SPIDs to end,
                                    // since DROP DATABASE fails while other sessions use the
                                    // database.
                                    SqlDataReader reader = cmd2.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        if (reader["DBName"].ToString().Equals(options["dbName"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            spidList.Add(reader["SPID"].ToString());
                                        }
                                    }
                                    // The reader must be closed before the KILL commands run on
                                    // the same connection, because without multiple active result
                                    // sets a connection allows only one open reader.
                                    reader.Close();
                                }
                                
                                if(spidList.Count > 0)
                                {
                                    for(int i = 0; i < spidList.Count; i++)
                                    {
                                        // Kill process id
                                        using (SqlCommand cmd3 = new SqlCommand(string.Format("KILL {0};", spidList[i]), myConn))
                                        {
                                            cmd3.ExecuteNonQuery();
                                        }
                                    }
                                }
                                
                                // drop database
                                using (SqlCommand cmd2 = new SqlCommand(string.Format("DROP DATABASE [{0}];", options["dbName"].ToString().Replace("]", "]]")), myConn))
                                {
                                    // Drops the database named with any closing brackets doubled,
                                    // so the bracket-quoted name stays whole; for example a]b
                                    // becomes [a]]b].
                                    cmd2.ExecuteNonQuery();
                                }
                                isCreate = CreateAlterDatabase(options["dbName"].ToString(), myConn, "create");
                            } else
                            {
                                isCreate = CreateAlterDatabase(options["dbName"].ToString(), myConn, "alter");
                            }
                        } else
                        {
                            isCreate = CreateAlterDatabase(options["dbName"].ToString(), myConn, "create");
                        }
                    }
                } catch (Exception ex)
                {
                    // Failures from opening, checking, ending sessions or dropping land here.
                    // CreateAlterDatabase catches its own errors and returns false, so those never
                    // reach this block.
                    isCreate = false;
                    errorMessage = ex.Message;
                    global.Logger.LogWithTimeStamp("Failed to create database");
                    global.Logger.LogWithTimeStamp(ExceptionParser.Parse(ex));
                } finally
                {
                    // Closes the connection only if it is open; the using block still disposes it
                    // afterwards.
                    if (myConn.State == ConnectionState.Open)
                    {
                        myConn.Close();
                    }
                }
            }

            if (isCreate)
            {
                Object saveResult = TestAndSaveDBSetting(options, true);
                // The save result is an anonymous object, so isSaved is read by reflection and
                // unboxed as bool.
                if((bool)saveResult.GetType().GetProperty("isSaved").GetValue(saveResult, null))
                {
                    try
                    {
                        // create database
                        ConfigFile.Initialize(Global.CONFIGKEY_FILE);
                        // DbLoader is given the DB folder under the COMMONAPPDATA_DIR value read
                        // from the config key file.
                        String location = Path.Combine(ConfigFile.GetKeyValue("COMMONAPPDATA_DIR"), "DB");
                        global.Logger.LogWithTimeStamp("Creating database...");
                        DbLoader loader = new DbLoader(location);
                        // Each progress event is logged as "Step n of total: caption", for example
                        // "Step 3 of 12: caption".
                        loader.Progress += (s, e) =>
                        {
                            global.Logger.LogWithTimeStamp(String.Format("Step {0} of {1}: {2}", e.CurrentActionNumber, e.TotalActionCount, e.Caption));
                        };

                        // The status window is shown and closed through
                        // WebViewport.Instance.Invoke, while Execute runs on the calling thread.
                        // The finally block closes the window even when loading throws.
                        try
                        {
                            // show loading window
                            WebViewport.Instance.Invoke(new Action(() => loader.ShowStatusWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle)));
                            loader.Execute();
                        } catch (Exception ex)
                        {
                            isCreate = false;
                            errorMessage = ex.Message;
                            global.Logger.LogWithTimeStamp("Failed to create database");
                            global.Logger.LogWithTimeStamp(ExceptionParser.Parse(ex));
                        } finally
                        {
                            WebViewport.Instance.Invoke(new Action(loader.CloseStatusWindow));
                        }
                    } catch (Exception ex)
                    {
                        // This outer catch covers failures before loading starts, such as config
                        // initialisation or DbLoader construction.
                        isCreate = false;
                        errorMessage = ex.Message;
                        global.Logger.LogWithTimeStamp("Failed to create database");
                        global.Logger.LogWithTimeStamp(ExceptionParser.Parse(ex));
                    }

                } else
                {
                    // Returns early so the settings are not saved again. db carries the failed
                    // save result.
                    isCreate = false;
                    errorMessage = "Database connection configuration is not saved correctly.";
                    return new
                    {
                        isCreate = isCreate,
                        errorMessage = errorMessage,
                        db = saveResult
                    };
                }
            }
            // Reached on success or when creation failed. Either way the settings are tested and
            // saved again, this time with logging enabled.
            return new
            {
                isCreate = isCreate,
                errorMessage = errorMessage,
                db = TestAndSaveDBSetting(options, false)
            };
        }

        /// <summary>
        /// Returns a List&lt;string&gt; typed as Object. Each value name under the instance-names
        /// key becomes "(Local)\name"; for example INST1 gives (Local)\INST1.
        /// </summary>
        public Object GetDBList()
        {
            List<String> serverList = new List<string>();
            // The 64-bit view is chosen on 64-bit Windows so that 64-bit instances are visible
            // even from a 32-bit process.
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                RegistryKey instanceKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
                if (instanceKey != null)
                {
                    foreach (var instanceName in instanceKey.GetValueNames())
                    {
                        serverList.Add(String.Format(@"(Local)\{0}", instanceName));
                    }
                }
                // On 64-bit systems the Wow6432Node key adds the 32-bit instances. A name found
                // under both keys is listed twice, and a missing key adds nothing.
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey instanceKey2 = key.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
                    if (instanceKey2 != null)
                    {
                        foreach (var instanceName in instanceKey2.GetValueNames())
                        {
                            serverList.Add(String.Format(@"(Local)\{0}", instanceName));
                        }
                    }
                }

            }
            return serverList;
        }

        /// <summary>
        /// Splits the comma-separated UsersPermission entry from checkDBRoles and compares each
        /// trimmed role without regard to case. It returns true for sysadmin or processadmin; a
        /// missing entry or any exception gives false. Example: "public, processadmin" returns
        /// true.
        /// </summary>
        private bool hasKillProcessPermission()
        {
            try
            {
                Dictionary<string, string> roleSettings = WProgramOptions.checkDBRoles(false);
                string UsersPermission = roleSettings.ContainsKey("UsersPermission") ? roleSettings["UsersPermission"] : "";
                string[] roleList = UsersPermission.Split(',');
                for (int i = 0; i < roleList.Length; i++)
                {
                    if (roleList[i].Trim().Equals("sysadmin", StringComparison.OrdinalIgnoreCase) || roleList[i].Trim().Equals("processadmin", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            } catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs on the caller's already open connection. Mode "alter", in any case, only changes
        /// the collation; any other mode creates the database with that collation and simple
        /// recovery. Errors go to Logger.ShowError and come back as false rather than being thrown.
        /// </summary>
        private bool CreateAlterDatabase(string dbname, SqlConnection myConn, string mode)
        {
            try
            {
                string queryString = "";
                string quotedName = dbname.Replace("]", "]]");
                if (mode.Equals("alter", StringComparison.OrdinalIgnoreCase))
                {
                    queryString = string.Format("ALTER DATABASE [{0}] COLLATE SQL_Latin1_General_CP1_CI_AS;", quotedName);
                } else
                {
                    queryString = string.Format("CREATE DATABASE [{0}] COLLATE SQL_Latin1_General_CP1_CI_AS; ALTER DATABASE [{0}] SET RECOVERY SIMPLE;", quotedName);
                }
                using (SqlCommand cmd = new SqlCommand(queryString, myConn))
                {
                    cmd.ExecuteNonQuery();
                }
            } catch(Exception ex)
            {
                global.Logger.ShowError(ex.Message);
                return false;
            }
            return true;
        }

    }
}
