using System;
using QUALANIX.Models;

namespace QUALANIX.Business
{
    /// <summary>
    /// Reads the shared message list global.logMsg. A caller takes logMsgCount() before a step and
    /// afterwards asks whether the step added an error. Entries of type "Error" (ShowError) and
    /// "MessageBox" (messages meant for the user) count as errors.
    /// </summary>
    public class LogMsgHandler
    {
        public LogMsgHandler()
        {
        }

        public int logMsgCount()
        {
            return @global.logMsg.Count;
        }

        /// <summary>
        /// True when an error was logged at or after index startCount. With includeMessageBox set
        /// to false only "Error" entries count.
        /// </summary>
        public bool isErrorLog(int startCount, bool includeMessageBox = true)
        {
            for (int i = Math.Max(startCount, 0); i < @global.logMsg.Count; i++)
            {
                if (IsError(@global.logMsg[i], includeMessageBox))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when any message was logged since the count was taken.
        /// </summary>
        public bool isLogUpdate(int startCount)
        {
            return @global.logMsg.Count > startCount;
        }

        /// <summary>
        /// Text of the newest error in the list, or "" when there is none.
        /// </summary>
        public string GetLastErrorMsg()
        {
            for (int i = @global.logMsg.Count - 1; i >= 0; i--)
            {
                if (IsError(@global.logMsg[i], true))
                    return @global.logMsg[i].logTxt;
            }
            return "";
        }

        private static bool IsError(LogMsg msg, bool includeMessageBox)
        {
            return msg.logType == "Error" || (includeMessageBox && msg.logType == "MessageBox");
        }
    }
}
