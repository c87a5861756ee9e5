using System;
using System.Collections.Generic;

namespace QUALANIX.Business
{
    /// <summary>
    /// The hospital table (lookup_hospital) for the web page: read it, load hospitals from a .csv
    /// file, and save edited names and county codes. It works through the old WEditHospitalTable
    /// and WLoadHospitals screens.
    /// </summary>
    public class HospitalTable
    {
        private static HospitalTable instance;
        private static LogMsgHandler logHandler;
        private WEditHospitalTable editor;

        public static HospitalTable GetInstance()
        {
            if (instance == null)
            {
                instance = new HospitalTable();
                logHandler = new LogMsgHandler();
            }
            return instance;
        }

        /// <summary>
        /// Reads the table again and returns its rows (hospid, hospstco, name, county_desc,
        /// num_discharges).
        /// </summary>
        public object GetHospitalTable()
        {
            int countBefore = logHandler.logMsgCount();
            if (editor == null || editor.IsDisposed)
            {
                // The constructor reads the hospitals.
                editor = new WEditHospitalTable();
            }
            else
            {
                editor.ClearHospitals();
                editor.GetHospitals();
            }

            return new
            {
                success = editor.hasNoError,
                msg = logHandler.isErrorLog(countBefore) ? logHandler.GetLastErrorMsg() : "",
                table = Rows()
            };
        }

        private List<Dictionary<string, object>> Rows()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (HospitalEditor h in editor.hospitals)
            {
                int stco = h.HospstcoNum();
                rows.Add(new Dictionary<string, object>
                {
                    { "hospid", h.Hospid.Text },
                    { "hospstco", stco > 0 ? (object)stco : null },
                    { "name", h.HospitalName() },
                    { "county_desc", h.CountyName.Text },
                    { "num_discharges", Int32.Parse(h.NumDischarges.Text) }
                });
            }
            return rows;
        }

        /// <summary>
        /// Loads hospitals from a .csv file. Options (any case): filename, and the check boxes of
        /// the load screen overwriteTable, loadEntireFile, cleanupTable (false when missing).
        /// Returns the load status and the table as it is afterwards.
        /// </summary>
        public object LoadFile(Dictionary<string, object> options)
        {
            Dictionary<string, object> opts = new Dictionary<string, object>(options, StringComparer.OrdinalIgnoreCase);
            string filename = opts.ContainsKey("filename") && opts["filename"] != null ? opts["filename"].ToString() : "";
            int countBefore = logHandler.logMsgCount();

            WLoadHospitals loader = new WLoadHospitals();
            loader.OverwriteTable.Checked = Flag(opts, "overwriteTable");
            loader.LoadEntireFile.Checked = Flag(opts, "loadEntireFile");
            loader.CleanupTable.Checked = Flag(opts, "cleanupTable");

            bool loaded;
            string status;
            if (!System.IO.File.Exists(filename))
            {
                loaded = false;
                status = "Selected input file does not exist";
            }
            else
            {
                global.Logger.LogHeading("Loading hospital table");
                global.Logger.Log("File: " + filename);
                loaded = loader.LoadFile(filename);
                status = loader.StatusArea.Text;
                if (!loaded && logHandler.isErrorLog(countBefore))
                {
                    status = logHandler.GetLastErrorMsg();
                }
            }
            loader.Dispose();

            object table = GetHospitalTable();
            return new { success = loaded, msg = status, hospitals = table };
        }

        private static bool Flag(Dictionary<string, object> opts, string key)
        {
            return opts.ContainsKey(key) && opts[key] != null && Convert.ToBoolean(opts[key]);
        }

        /// <summary>
        /// Takes the rows as edited on the page (hospid with name and hospstco) and saves those
        /// that changed. Rows whose hospid is not in the table are ignored.
        /// </summary>
        public object SaveTable(List<Dictionary<string, object>> table)
        {
            int countBefore = logHandler.logMsgCount();
            if (editor == null || editor.IsDisposed)
            {
                editor = new WEditHospitalTable();
            }

            Dictionary<string, HospitalEditor> byId = new Dictionary<string, HospitalEditor>();
            foreach (HospitalEditor h in editor.hospitals)
            {
                byId[h.Hospid.Text] = h;
            }

            foreach (Dictionary<string, object> row in table)
            {
                Dictionary<string, object> r = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                HospitalEditor h;
                if (!r.ContainsKey("hospid") || r["hospid"] == null || !byId.TryGetValue(r["hospid"].ToString(), out h))
                {
                    continue;
                }
                if (r.ContainsKey("name"))
                {
                    h.HospName.Text = r["name"] == null ? "" : r["name"].ToString();
                }
                if (r.ContainsKey("hospstco"))
                {
                    h.Hospstco.Text = r["hospstco"] == null ? "" : r["hospstco"].ToString();
                }
            }

            editor.hasNoSaveError = true;
            editor.CompleteScreen();
            bool saved = editor.hasNoSaveError;
            string msg = (!saved && logHandler.isErrorLog(countBefore)) ? logHandler.GetLastErrorMsg() : "";

            object result = GetHospitalTable();
            return new { success = saved, msg = msg, hospitals = result };
        }
    }
}
