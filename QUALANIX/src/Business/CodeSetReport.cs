/*
 * Serves one code set a page at a time, caching the whole loaded set in a single shared instance.
 * GetCodeSetReport reloads through WCodeset only when nothing is cached or the requested set name
 * differs, ignoring case, from the cached one. GetCodeSetRange then slices out the requested page
 * of up to 500 codes. Both steps run under _lock, the same lock GetInstance uses, so the cached
 * model and its name change together.
 */
using QUALANIX.Models;
using System;
using System.Linq;

namespace QUALANIX.Business
{
    public class CodeSetReport
    {
        private static CodeSetReport _codesetreport;
        private static object _lock = new object();
        private static LogMsgHandler logHandler;
        private CodeSetModel _codeSetModel;
        private string _currentSet = "";
        private int baseCount = 500;

        public static CodeSetReport GetInstance()
        {
            lock (_lock)
            {
                if (_codesetreport == null)
                {
                    logHandler = new LogMsgHandler();
                    _codesetreport = new CodeSetReport();
                }
            }
            return _codesetreport;
        }

        public object GetCodeSetReport(string setType, string setName, int page)
        {
            lock (_lock)
            {
                // setType is not part of the cache key, so a request for the same name with a
                // different type reuses the cached set.
                if (_codeSetModel == null || string.Compare(_currentSet, setName, System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // The message count taken before WCodeset is built is passed to
                    // logHandler.isErrorLog afterwards. When that reports an error, the cache is
                    // cleared and the text of the last global.logMsg entry is returned with false.
                    int logMsgLastIndex = logHandler.logMsgCount();
                    WCodeset wCodeset = new WCodeset(setType, setName);
                    if (logHandler.isErrorLog(logMsgLastIndex))
                    {
                        _codeSetModel = null;
                        _currentSet = "";
                        return new object[] { false, global.logMsg[global.logMsg.Count - 1].logTxt };
                    }
                    _currentSet = setName;
                    _codeSetModel = wCodeset.getCodeSetList();
                }
                CodeSetModel codeSetRange = GetCodeSetRange(page);

                if (codeSetRange == null)
                {
                    return new object[] { false, "No codes are found." };
                }
                return new object[] { true, codeSetRange };
            }
        }

        private CodeSetModel GetCodeSetRange(int page)
        {
            if (_codeSetModel == null)
            {
                return null;
            }
            CodeSetModel model = new CodeSetModel();
            model.codeSetTitle = _codeSetModel.codeSetTitle;
            model.codeSetInUse = _codeSetModel.codeSetInUse;
            // Ceiling division: 1200 codes give 1200 / 500 = 2 with remainder 200, so 3 pages; an
            // empty list gives 0 pages.
            model.totalPages = _codeSetModel.codeinfoList.Count % baseCount == 0 ? _codeSetModel.codeinfoList.Count / baseCount : _codeSetModel.codeinfoList.Count / baseCount + 1;
            model.currentPage = page;
            model.totalCodes = _codeSetModel.codeinfoList.Count;
            // page is expected to run from 1 to totalPages. With 1200 codes, page 1 takes indices
            // 0–499, page 2 takes the full middle block 500–999, and page 3, the last, takes the
            // remaining 200 from index 1000. A set of 500 or fewer codes returns the cached list
            // object itself on page 1.
            if (page == 1)
            {
                if (_codeSetModel.codeinfoList.Count <= baseCount)
                {
                    model.codeinfoList = _codeSetModel.codeinfoList;
                }
                else
                {
                    model.codeinfoList = _codeSetModel.codeinfoList.GetRange(0, baseCount);
                }
            }
            else if (page == model.totalPages)
            {
                model.codeinfoList = _codeSetModel.codeinfoList.GetRange(baseCount * (page - 1), _codeSetModel.codeinfoList.Count - baseCount * (page - 1));
            }
            else
            {
                model.codeinfoList = _codeSetModel.codeinfoList.GetRange(baseCount * (page - 1), baseCount);
            }
            return model;
        }
    }
}
