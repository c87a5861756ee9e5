using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// Developer switches. All are off in a normal run; they are changed only through the debug
    /// window (ShowWindow) for the current session.
    /// </summary>
    public static class debug
    {
        /// <summary>Logs the text of every query run by the report, mapping and export code.</summary>
        public static bool showEveryQuery = false;

        /// <summary>Logs the provider report queries.</summary>
        public static bool showProviderReportQueries = false;

        /// <summary>Logs the area report queries.</summary>
        public static bool showAreaReportQueries = false;

        /// <summary>Logs the column mapping details while loading data.</summary>
        public static bool showMappingDetails = false;

        /// <summary>Logs the iAmAt trace messages.</summary>
        public static bool showIAmAts = false;

        /// <summary>Skips the indicator flagging queries.</summary>
        public static bool skipIndicatorFlagging = false;

        /// <summary>Skips the splash and wizard welcome screens by default.</summary>
        public static bool debugDefaultSkipSplashes = false;

        /// <summary>Shows the debug item in the main menu.</summary>
        public static bool DebugMenuLink = false;

        /// <summary>Rows read from an input file; 0 reads the whole file.</summary>
        public static int MaxLinesToRead = 0;

        /// <summary>Queries that take longer than this many seconds are logged as long queries.</summary>
        public static double queryDurationWarning = 60;

        /// <summary>Command line used by the web viewport when it was started without one.</summary>
        public static string[] CommandLineOptions = null;

        /// <summary>
        /// Writes a warning to the session log for every debug setting that is changed from its
        /// normal value.
        /// </summary>
        public static void WarnOnDebugSettings()
        {
            foreach (FieldInfo field in typeof(debug).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.Name == "queryDurationWarning")
                    continue;
                object value = field.GetValue(null);
                if ((value is bool && (bool)value) || (value is int && (int)value != 0) || value is string[])
                {
                    global.Logger.ShowWarning("Debug setting " + field.Name + " is on (" + FormatValue(value) + ").");
                }
            }
        }

        /// <summary>
        /// Shows a window with a check box for each switch and a box for each number. The values are
        /// taken over when the window is closed with OK.
        /// </summary>
        public static void ShowWindow()
        {
            Form window = new Form();
            window.Text = "Debug Settings";
            window.FormBorderStyle = FormBorderStyle.FixedDialog;
            window.StartPosition = FormStartPosition.CenterParent;
            window.MaximizeBox = false;
            window.MinimizeBox = false;

            FieldInfo[] fields = typeof(debug).GetFields(BindingFlags.Public | BindingFlags.Static);
            Control[] editors = new Control[fields.Length];
            int top = 10;
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                if (field.FieldType == typeof(bool))
                {
                    CheckBox box = new CheckBox();
                    box.Text = field.Name;
                    box.Checked = (bool)field.GetValue(null);
                    box.Location = new Point(10, top);
                    box.Width = 260;
                    editors[i] = box;
                }
                else if (field.FieldType == typeof(int) || field.FieldType == typeof(double))
                {
                    Label label = new Label();
                    label.Text = field.Name;
                    label.Location = new Point(10, top + 3);
                    label.Width = 160;
                    window.Controls.Add(label);
                    TextBox text = new TextBox();
                    text.Text = field.GetValue(null).ToString();
                    text.Location = new Point(175, top);
                    text.Width = 95;
                    editors[i] = text;
                }
                else
                {
                    continue;
                }
                window.Controls.Add(editors[i]);
                top += 26;
            }

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(110, top + 10);
            window.Controls.Add(ok);
            window.AcceptButton = ok;
            window.ClientSize = new Size(285, top + 45);

            if (window.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (editors[i] is CheckBox)
                    {
                        fields[i].SetValue(null, ((CheckBox)editors[i]).Checked);
                    }
                    else if (editors[i] is TextBox)
                    {
                        int n;
                        double d;
                        if (fields[i].FieldType == typeof(int) && Int32.TryParse(editors[i].Text, out n))
                            fields[i].SetValue(null, n);
                        else if (fields[i].FieldType == typeof(double) && Double.TryParse(editors[i].Text, out d))
                            fields[i].SetValue(null, d);
                    }
                }
            }
            window.Dispose();
        }

        private static string FormatValue(object value)
        {
            if (value is string[])
                return String.Join(" ", (string[])value);
            return value.ToString();
        }
    }
}
