using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QUALANIX.Business
{
    /// <summary>
    /// Data mapper shortcuts (automatch_columns: input column heading to QI variable), read and
    /// saved through the WAutomatchTable screen.
    /// </summary>
    public class MapShortCut
    {
        private static MapShortCut mapShortCut;
        private static object _lock = new object();
        private static LogMsgHandler logHandler;

        public static MapShortCut GetInstance()
        {
            lock (_lock)
            {
                if (mapShortCut == null)
                {
                    logHandler = new LogMsgHandler();
                    mapShortCut = new MapShortCut();
                }
            }
            return mapShortCut;
        }

        /// <summary>
        /// The QI variable names and the saved (heading, variable) pairs, as
        /// WAutomatchTable.GetAutomatchData gives them: {Item1: [names], Item2: [{Item1, Item2}]}.
        /// </summary>
        public object GetAutoMatchData()
        {
            WAutomatchTable table = new WAutomatchTable();
            object data = table.GetAutomatchData();
            table.Dispose();
            return data;
        }

        /// <summary>
        /// Adds or updates each pair ({Item1: heading, Item2: QI variable}) and saves them.
        /// </summary>
        public object SaveAutoMatchData(List<JToken> pairs)
        {
            int logCount = logHandler.logMsgCount();
            WAutomatchTable table = new WAutomatchTable();
            foreach (JToken pair in pairs)
            {
                string source = pair["Item1"] == null ? null : pair["Item1"].ToString();
                string target = pair["Item2"] == null ? null : pair["Item2"].ToString();
                table.AddMapping(source, target, false);
            }
            table.CompleteScreen();
            table.Dispose();
            if (logHandler.isErrorLog(logCount))
            {
                return new { OK = false, Message = global.logMsg[global.logMsg.Count - 1].logTxt };
            }
            return new { OK = true, Message = "" };
        }
    }
}
