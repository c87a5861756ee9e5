/*
 * A wizard screen that writes the PHP include files for a website under the save-as directory in
 * the options. Run logs the configured paths and makes sure the output root exists. It then calls
 * each build step that the options enable, in a fixed order: hospital files, images, indicator
 * definitions, page elements, root files. The hospital step reads the selected hospitals from SQL
 * Server and writes one PHP file per hospital, plus an index file that includes them all. The
 * indicator step writes one file with the definition data for every indicator. The image,
 * page-element and root steps only log a heading. Output paths come from PhysicalPath, which
 * always returns a backslash-separated directory ending in a backslash.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.SqlClient;

namespace QUALANIX
{
	public class BuildWebsite : GReportGenerator
	{
        /// <summary>
        /// Captured in the constructor; every path and every step flag used by Run comes from this
        /// reference.
        /// </summary>
        private Options opt;

		public BuildWebsite() 
		{
			InitializeComponent();
            opt = global.options;
		}

		override protected void Run()
		{
            global.Logger.LogHeading("Starting report generation in " + opt.WebSaveAsDir );
            global.Logger.Log("Path = " + PhysicalPath(opt.WebRootDir));
            global.Logger.Log("Path = " + PhysicalPath(opt.WebPageElementsDir));
            global.Logger.Log("Path = " + PhysicalPath(opt.WebIndicatorDefsDir));
            global.Logger.Log("Path = " + PhysicalPath(opt.WebImageDir));
            global.Logger.Log("Path = " + PhysicalPath(opt.WebHospitalFilesDir));

            // This checks the raw save-as directory. If it cannot be created, Run logs the error,
            // stops the spinner and returns before any build step runs.
            if (VerifyOrCreateDirectory(opt.WebSaveAsDir))
            {
                global.Logger.Log("OK directory");
            }
            else
            {
                global.Logger.ShowError("Failed to create directory");
                global.Logger.Log(opt.WebSaveAsDir);
                ShowStatus.Text = "Error creating directory.  See Session Log.";
                global.Logger.ShowError("Exiting without creating website.");
                SpinStop();
                return;
            }

            // These routines build specific pieces of the website.
            if (opt.WebMakeHospitalFiles)
            {
                CreateHospitalFiles();
            }

            if (opt.WebMakeImages)
            {
                CreateImageFiles();
            }

            if (opt.WebMakeIndicatorDefs)
            {
                CreateIndicatorFiles();
            }

            if (opt.WebMakePageElements)
            {
                CreatePageElements();
            }

            if (opt.WebMakeRoot)
            {
                CreateRootFiles();
            }

            SpinStop();
            ShowStatus.Text = "Processing Complete";

        } // end of Run()

        /// <summary>
        /// Logs a heading only; no files are written.
        /// </summary>
        private void CreateRootFiles()
        {
            global.Logger.LogHeading("Root files " + opt.WebRootDir);
        }

        /// <summary>
        /// Create a file for each hospital with all of the hospital's data in it.
        /// This file can be included in the hospitals drilldown report.
        /// </summary>
        /// <returns></returns>
        private bool CreateHospitalFiles()
        {
            string sql = "not set";
            SqlCommand cmd = null;
            SqlConnection con = null;
            SqlDataReader reader = null;

            try
            {

                /// Open a database connection
                con = new System.Data.SqlClient.SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                // The connection is opened before the directory check, and the finally block
                // closes it on every exit path, including the early returns.
                con.Open();

                string filename;
                System.IO.StreamWriter f;
                string fileDir = PhysicalPath(opt.WebHospitalFilesDir);

                global.Logger.LogHeading("Hospital files " + fileDir);

                if (!VerifyOrCreateDirectory(fileDir))
                {
                    global.Logger.ShowError("Could not create directory '" + fileDir + "'");
                    return false;
                }

                /// First create data structure of hospitals from the database
                global.Logger.Log("Getting hospitals from database");
                ArrayList aList = new ArrayList();

                // The left outer join keeps hospitals that have no county match; their county_desc
                // is DBNull, which becomes null and is written to PHP as a bare null.
                sql = "SELECT hosp.hospid, hosp.hospstco, hosp.name, lc.county_desc " +
                    " FROM lookup_hospital hosp " +
                    " LEFT OUTER JOIN lookup_county lc ON lc.fips_stco = hosp.hospstco " +
                    " WHERE hosp.is_selected = 'Y'";
                cmd = new System.Data.SqlClient.SqlCommand(sql, con);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL hospstco arrives as DBNull.Value, and its ToString gives an empty
                    // string.
                    aList.Add(new Hospital(reader["hospid"].ToString(),
                        reader["hospstco"] != null ? reader["hospstco"].ToString() : null,
                        reader["name"] != System.DBNull.Value ? (string)reader["name"] : null,
                        reader["county_desc"] != System.DBNull.Value ? (string)reader["county_desc"] : null
                        ));
                }
                reader.Close();
                global.Logger.Log("Read " + aList.Count + " hospitals ");
                // With no selected hospitals, no files are written and the step reports failure.
                if (aList.Count == 0)
                {
                    global.Logger.ShowError("No hospitals are selected");
                    return false;
                }

                string arrayname;
                string module;
                int ind;
                float rate;
                int num;
                string indType;
                string rating;
                string arrayindex;

                foreach (Hospital hosp in aList)
                {
                    ///  Create File

                    filename = PhysicalPath(opt.WebHospitalFilesDir, hosp.filenameFromId());

                    global.Logger.Log("Creating file " + filename + " for hospital " + hosp.UnQuotedHospid());
                    // StreamWriter(string) overwrites any existing file of that name rather than
                    // appending.
                    f = new StreamWriter(filename);
                    f.WriteLine("<?php");
                    f.WriteLine("# Hospital " + hosp.UnQuotedHospid());
                    f.WriteLine("# File created " + System.DateTime.Now.ToShortDateString());


                    /// Put hospital specific data into file

                    sql = "SELECT wr.module, wr.indicator_number, "
                    + " wr.risk_adjusted_rate, wr.observed_numerator, wr.hospital_rating, ind.ind_type "
                    + " FROM web_report wr "
                    + " JOIN indicators ind ON ind.module = wr.module AND ind.indicator_number = wr.indicator_number "
                    + " WHERE wr.hospid = @hospid ORDER BY wr.sort_order";

                    // The query is parameterized by hospital id, and its rows are ordered by
                    // sort_order, so the PHP array entries come out in that order.
                    cmd = new System.Data.SqlClient.SqlCommand(sql, con);
                    cmd.Parameters.Add(new SqlParameter("@hospid", hosp.UnQuotedHospid()));

                    reader = cmd.ExecuteReader();

                    // For id 111233 named A'B this writes $hospitals['111233'] = 'A\'B';. The key
                    // uses the raw id, while the value is escaped by QuoteMe.
                    f.WriteLine("$hospitals['" + hosp.ID() + "'] = " + hosp.QuotedHospName() + ";");
                    f.WriteLine("$hospital_county[" + hosp.QuotedHospid() + "] = " + hosp.QuotedCounty() + ";");
                    f.WriteLine("#");
                    f.WriteLine("#");
                    f.WriteLine("#");
                    arrayname = "$hospital_data['" + hosp.ID() + "']";
                    f.WriteLine(arrayname + " = array();");

                    while (reader.Read())
                    {
                        module = (string)reader["module"];
                        // Unboxing needs the exact column types: smallint for the indicator
                        // number, real for the rate, int for the numerator. Any other type throws
                        // InvalidCastException, which the outer catch handles.
                        ind = (short)reader["indicator_number"];
                        // A NULL rate or numerator is written as -1.
                        rate = reader["risk_adjusted_rate"] == DBNull.Value ? -1 : (float)reader["risk_adjusted_rate"];
                        num = reader["observed_numerator"] == DBNull.Value ? -1 : (int)reader["observed_numerator"];
                        indType = (string)reader["ind_type"];

                        rating = reader["hospital_rating"] == DBNull.Value ? "not rated" : (string)reader["hospital_rating"];

                        // The key joins module and number, so module "IQI" with number 12 gives
                        // 'IQI12'. This matches the key the indicator step uses.
                        arrayindex = "'" + module + ind + "'";
                        f.WriteLine(arrayname + "[" + arrayindex + "]['rating'] = '" + rating + "';");
                        f.Write(arrayname + "[" + arrayindex + "]['rate'] = ");

                        // Volume indicators write the observed count; all other types write the
                        // risk-adjusted rate, which is formatted with the current culture.
                        if (indType == "Volume")
                        {
                            f.Write(num);
                        }
                        else
                        {
                            f.Write(rate);
                        }
                        f.WriteLine(";");
                        f.WriteLine();
                    }
                    reader.Close();

                    f.WriteLine("?>");
                    f.Close();
                }


                // The index file includes every hospital file. With id 111233 it writes
                // include("$hospital_data_dir\\111233.php");. PHP fills in $hospital_data_dir,
                // which must be defined by the including page, and reads the doubled backslash as
                // one.
                filename = PhysicalPath(opt.WebHospitalFilesDir, "hospital_data_includes.php");
                f = new StreamWriter(filename);
                f.WriteLine("<?php");
                f.WriteLine("# Hospital Files");
                f.WriteLine("# Generated by WinQI on " + System.DateTime.Now.ToShortDateString());
                f.WriteLine("#");
                // $hospitals is reset to an empty array before the includes, and each included
                // file then adds its own entry.
                f.WriteLine("$hospitals = array();");
                foreach (Hospital hosp in aList)
                {
                    // Hospital.ToString gives name(id), for example Hospital 111233(111233).
                    f.WriteLine("# " + hosp);
                    f.WriteLine("include(\"$hospital_data_dir\\\\" + hosp.filenameFromId() + "\");");
                }

                f.WriteLine("?>");
                f.Close();



            }
            catch (Exception ex)
            {
                // Any failure, including a cast or I/O error, is logged and reported as false;
                // files written before the failure stay on disk.
                global.Logger.ShowError(ex);
                return false;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }
            }
            return true;
        } // end of CreateHospitalFiles

        /// <summary>
        ///  Create the file that holds the definitions and benchmarks for all of the 
        ///  indicators.
        /// </summary>
        /// <returns></returns>
        private bool CreateIndicatorFiles()
        {
            // Declared outside the try so the SqlException handler can log the query text.
            string sql = "not assigned";
            SqlConnection con = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            StreamWriter f = null;

            try
            {
                string filename;
                string fileDir = PhysicalPath(opt.WebIndicatorDefsDir);

                global.Logger.LogHeading("Indicator files " + fileDir);

                // Unlike the hospital step, the directory is checked before the database
                // connection is opened.
                if (!VerifyOrCreateDirectory(fileDir))
                {
                    global.Logger.ShowError("Could not create directory '" + fileDir + "'");
                    return false;
                }

                /// Open a database connection
                con = new System.Data.SqlClient.SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                con.Open();

                ///  Read indicator data into memory
                sql = "SELECT ind.module, ind.indicator_number, ind.name, " +
                    " ind.description, ind.web_benchmark, ind.scale_to_per, ind.desire, ind.ind_type, " +
                    " web_volume_min, web_volume_max " +
                    " FROM indicators ind " +
                    " WHERE ind.is_selected = 'Y' ORDER BY ind.colname";
                cmd = new System.Data.SqlClient.SqlCommand(sql, con);

                ArrayList indicators = new ArrayList();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    indicators.Add(new Indicator(
                        reader["module"],
                        reader["indicator_number"],
                        reader["name"],
                        reader["description"],
                        reader["scale_to_per"],
                        reader["desire"],
                        reader["ind_type"],
                        reader["web_benchmark"],
                        reader["web_volume_min"],
                        reader["web_volume_max"]));
                }
                reader.Close();
                global.Logger.Log("Read " + indicators.Count + " indicators");

                filename = PhysicalPath(opt.WebIndicatorDefsDir, "indicator_data.php");
                global.Logger.Log("Saving file " + filename);
                f = new System.IO.StreamWriter(filename);
                f.WriteLine("<?php");
                f.WriteLine("# Indicator Files");
                f.WriteLine("# Generated by WinQI on " + System.DateTime.Now.ToShortDateString());
                f.WriteLine("#");
                // Only indicators flagged as selected are read, ordered by colname, and each
                // becomes one $indicator_data entry.
                f.WriteLine("$indicator_data = array();");

                string index;
                foreach (Indicator ind in indicators)
                {
                    // The index is the module plus the number, for example
                    // $indicator_data['IQI12'], matching the hospital files' keys.
                    index = "$indicator_data['"+ ind.module + ind.indicatorNumber + "']";

                    f.WriteLine("# ");
                    f.WriteLine("# " + ind.module + ind.indicatorNumber + " - " + ind.name);
                    f.WriteLine("# ");

                    f.WriteLine(index + " = array();");
                    f.WriteLine(index + "['filename']  = '" + ind.module + ind.indicatorNumber + ".php';");
                    f.WriteLine(index + "['rates_per'] = " + ind.scale + ";");
                    f.WriteLine(index + "['type'] = '" + ind.indType + "';");
                    f.WriteLine(index + "['desire'] = '" + ind.desire + "';");
                    // Prefixing "" turns a null name into an empty string. Backslashes must be
                    // escaped before quotes, or the backslashes added for quotes would be doubled:
                    // a'b\c becomes 'a\'b\\c'.
                    f.WriteLine(index + "['winqi_description'] = '" + ("" + ind.name).Replace("\\", "\\\\").Replace("'", "\\'") + "';");

                    // Volume indicators get low and high thresholds from the volume min and max,
                    // and a benchmark equal to their sum divided by 2. If both are integers the
                    // division truncates, so 10 and 25 give 17.
                    if (ind.indType.Equals("Volume"))
                    {
                        f.WriteLine(index + "['low_threshold'] = " + ind.webVolumeMin + ";");
                        f.WriteLine(index + "['high_threshold'] = " + ind.webVolumeMax + ";");
                        f.WriteLine(index + "['benchmark'] = " + ((ind.webVolumeMin + ind.webVolumeMax)/2) + "; # FIXME ");
                    }
                    else
                    {
                        // Every other type writes web_benchmark as read.
                        f.WriteLine(index + "['benchmark'] = " + ind.webBenchmark + ";");
                    }

                    f.WriteLine();
                }

                f.WriteLine("?>");
                f.Close();

            }
            catch (SqlException e)
            {
                global.Logger.ShowQuery("Get indicators", sql);
                global.Logger.ShowError(e);
                return false;
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e);
                return false;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }
            }
            return true;
        } // end of CreateIndicatorFiles()

        /// <summary>
        /// Logs a heading only and always reports success.
        /// </summary>
        private bool CreateImageFiles()
        {
            global.Logger.LogHeading("Image files " + opt.WebImageDir);
            return true;
        } // end of CreateImageFiles

        /// <summary>
        /// Logs a heading only and always reports success.
        /// </summary>
        private bool CreatePageElements()
        {
            global.Logger.LogHeading("Page elements files " + opt.WebPageElementsDir);
            return true;
        } // end of CreatePageElements


        /// <summary>
        ///   Return the physical, local directory for the website.
        /// </summary>
        /// <param name="relativeDir"></param>
        /// <returns></returns>
        private string PhysicalPath(string relativeDir)
        {
            // The pieces are joined with slashes, the slashes are turned into backslashes, and
            // doubled backslashes are collapsed. For example, "C:\site" and "hosp/" give
            // "C:\site/hosp//", then "C:\site\hosp\\", then "C:\site\hosp\".
            string path = opt.WebSaveAsDir + "/" + relativeDir + "/";
            path = path.Replace('/','\\');
            while (path.Contains("\\\\"))
            {
                path = path.Replace("\\\\", "\\");
            }
            return path;
        }

        /// <summary>
        ///   Return the web path (forward slashes) for the website.
        /// </summary>
         /// <param name="relativeDir"></param>
       /// <returns></returns>
        public string WebPath(string relativeDir)
        {
            // Mirrors PhysicalPath with forward slashes, so "C:\site" and "hosp" give
            // "C:/site/hosp/".
            string path = opt.WebSaveAsDir + "/" + relativeDir + "/";
            path = path.Replace('\\', '/');
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path;
        }

        public string PhysicalPath(string relativeDir, string filename)
        {
            // PhysicalPath always ends with a backslash, so the filename can be appended directly.
            return PhysicalPath(relativeDir) + filename;
        }

        /// <summary>
        /// 	Return true if successful, false if error.
        /// </summary>
        /// <returns></returns>
        private bool VerifyOrCreateDirectory(string dirname)
        {
            try
            {
                // An existing directory counts as success. CreateDirectory also creates any
                // missing parent directories, and any exception is logged and turned into false.
                if (Directory.Exists(dirname))
                {
                    return true;
                }
                DirectoryInfo di = Directory.CreateDirectory(dirname);
                // DirectoryInfo.Name is only the last path segment, not the full path.
                global.Logger.Log("Created directory " + di.Name);
                return true;
            }
            catch (Exception ex)
            {
                global.Logger.ShowError("Verifying directory " + dirname, ex);
                return false;
            }
        }

        #region class Hospital

        /// <summary>
        /// Encapsulates hospital identifying infomation.
        /// </summary>
        private class Hospital
        {
            private string hospid;
            private string hospstco;
            private string name;
            private string county;

            /// <summary>
            /// A null or empty name becomes "Hospital " plus the id, for example "Hospital 111233".
            /// </summary>
            public Hospital(string hospid, string hospstco, string name, string county)
            {
                this.hospid = hospid;
                this.hospstco = hospstco;
                if (name == null || name.Length == 0)
                {
                    this.name = "Hospital " + hospid;
                }
                else
                {
                    this.name = name;
                }
                this.county = county;
            }

            /// <summary>
            ///   Return a filename based on the hospital ID
            ///   "111233" becomes "111233.php"
            /// </summary>
            /// <returns></returns>
            public string filenameFromId()
            {
                return hospid + ".php";
            }

            /// <summary>
            /// Builds a PHP single-quoted literal, escaping backslashes before quotes. Null becomes
            /// the bare PHP keyword null rather than a quoted string.
            /// </summary>
            private string QuoteMe(string me)
            {
                if(me == null)
                {
                    return "null";
                }
                me = me.Replace("\\", "\\\\");
                me = me.Replace("'", "\\'");
                return "'" + me + "'";
            }

            public string QuotedHospName()
            {
                return QuoteMe(name);
            }

            public string QuotedCounty()
            {
                return QuoteMe(county);
            }

            public string QuotedHospid()
            {
                return QuoteMe(hospid);
            }

            public string UnQuotedHospid()
            {
                return hospid;
            }

            public string QuotedCountyId()
            {
                return QuoteMe(hospstco);
            }

            public override string ToString()
            {
                return name + "(" + hospid + ")";
            }
            public string ID()
            {
                return hospid;
            }

            public string physicalFilename(string path)
            {
                // Joins path and the id-based filename with one backslash; the path should not
                // already end in one.
                return path + "\\" + filenameFromId();
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Only sets the title, the description text and the size on controls inherited from the
        /// base screen.
        /// </summary>
        private void InitializeComponent()
        {
			((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).BeginInit();
			this.ProgressBox.SuspendLayout();
			this.WorkArea.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
			this.SuspendLayout();
			// 
			// TitleLabel
			// 
			this.TitleLabel.Text = "Building Website Files";
			// 
			// WhatIsThisScreenFor
			// 
			this.WhatIsThisScreenFor.Text = "The wizard creating dynamic php web files.  After this completes, you should test" +
				" the web page and customize it to your organization\'s specification.";
			// 
			// BuildWebsite
			// 
			this.ClientSize = new System.Drawing.Size(722, 520);
			this.Name = "BuildWebsite";
			this.Text = "Building Website";
			((System.ComponentModel.ISupportInitialize)(this.PrettySidePicture)).EndInit();
			this.ProgressBox.ResumeLayout(false);
			this.ProgressBox.PerformLayout();
			this.WorkArea.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
			this.ResumeLayout(false);

        }

        #endregion
    } // end of class BuildWebsite
}
