/*
 * Checks that the application can load its landing page, then runs the API calls listed in an
 * automation file through one ClientApiCall instance. isInitialize prints any startup failure to
 * the console and returns false. startAutomation passes the stored file location to
 * RunApisFromFile.
 */
using QUALANIX.Models;
using QUALANIX.WinQI.Common;
using System;

namespace QUALANIX.Business
{
    public class RunAutomation
    {
        private static RunAutomation automation;
        private string autofileLoc = "";
        private ClientApiCall _apicall = new ClientApiCall();
        public RunAutomation(string fileLoc)
        {
            this.autofileLoc = fileLoc;
        }
        /// <summary>
        /// The file location is used only when the first instance is created. Later calls return
        /// that instance unchanged, so a new location has to be set with resetAutoFileLoc.
        /// </summary>
        public static RunAutomation GetInstance(string fileLoc)
        {
            if (automation == null)
            {
                automation = new RunAutomation(fileLoc);
            }
            return automation;
        }

        public bool isInitialize()
        {
            Console.WriteLine("Initializing...");
            // Each call replaces global.Logger with a new LogWindow.
            global.Logger = new LogWindow();

            var res = _apicall.ExecuteApiCall("api/LandingService/loadPage", null);
            var _restype = res.GetType();
            // Success is read by reflection from a boolean result property on the returned object;
            // if that property is missing, the call counts as failed.
            var isSuccess = _restype.GetProperty("result") != null ? (bool)_restype.GetProperty("result").GetValue(res, null) : false;
            if (!isSuccess)
            {
                string result = (_restype.GetProperty("resultData") != null) ? (string)_restype.GetProperty("resultData").GetValue(res, null) : "";
                // Only the "InitalDB" answer leads to the database check; any other failure text
                // is printed and ends startup.
                if (result.Equals("InitalDB", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("Application is missing default DB configuration...checking your local configuration...");
                    string dbversion = global.options.CheckDBVersion(global.ExtractStringFromSS(global.dbSecureConnString));

                    // An empty string from CheckDBVersion leads to one retry of loadPage. Any
                    // other returned text is printed as a wrong database configuration, and false
                    // is returned.
                    if (dbversion == "")
                    {
                        Console.WriteLine("Setting up DB configuration...and reload the application...");
                        res = _apicall.ExecuteApiCall("api/LandingService/loadPage", null);
                        _restype = res.GetType();
                        isSuccess = _restype.GetProperty("result") != null ? (bool)_restype.GetProperty("result").GetValue(res, null) : false;
                        if (!isSuccess)
                        {
                            result = (_restype.GetProperty("resultData") != null) ? (string)_restype.GetProperty("resultData").GetValue(res, null) : "";
                            logerror(result);
                            return isSuccess;
                        }
                    } else
                    {
                        logerror(string.Format("Wrong database configuration: {0}",dbversion));
                        return isSuccess;
                    }
                        
                }
                else
                    {
                        logerror(result);
                        return isSuccess;
                    }

            }
            return isSuccess;
        }

        public ReturnCode startAutomation()
        {
            return _apicall.RunApisFromFile(autofileLoc);
        }

        public void resetAutoFileLoc(string fileLoc)
        {
            this.autofileLoc = fileLoc;
        }

        private void logerror(string _error)
        {
            Console.WriteLine("Startup error:");
            Console.WriteLine("\n"+_error+"\n");
        }
    }

    

}
