using System;
using QUALANIX.Models;
using QUALANIX.RrfToHtml;

namespace QUALANIX
{
    /// <summary>
    /// Static access to the session log for code that has no LogWindow at hand. Every call goes to
    /// the current log window, global.Logger.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Before the log window exists (the web server starts first), the message goes to standard error.
        /// </summary>
        public static void Log(string message)
        {
            if (global.Logger == null)
                Console.Error.WriteLine(message);
            else
                global.Logger.Log(message);
        }

        public static void ShowError(string message)
        {
            global.Logger.ShowError(message);
        }

        public static void ShowError(string message, Exception e)
        {
            global.Logger.ShowError(message, e);
        }

        public static void ShowError(Exception e)
        {
            global.Logger.ShowError(e);
        }

        public static void ShowWarning(string message)
        {
            global.Logger.ShowWarning(message);
        }

        /// <summary>
        /// Returns the session log as HTML from character strIndex on, so a caller that already
        /// holds the first strIndex characters gets only what was added since. An index outside
        /// the log returns the whole log.
        /// </summary>
        public static object GetLoggerHtml(int strIndex)
        {
            string html = RtfConverter.ConvertRtfToHtml(global.Logger.returnRTFStr());
            if (strIndex > 0 && strIndex <= html.Length)
                return html.Substring(strIndex);
            return html;
        }

        /// <summary>
        /// Saves the session log as an RTF file. A failure is reported through the result.
        /// </summary>
        public static object SaveSessionLog(string fileName)
        {
            BaseModel result = new BaseModel();
            result.ClearResults();
            int count = @global.logMsg.Count;
            global.Logger.SaveRTF(fileName);
            // SaveRTF reports a failure only as a MessageBox entry in the message list.
            if (@global.logMsg.Count > count && @global.logMsg[@global.logMsg.Count - 1].logType == "MessageBox")
            {
                @global.AddError(@global.logMsg[@global.logMsg.Count - 1].logTxt);
            }
            result.ProcessResults();
            return result;
        }
    }
}
