/*
 * Forwards input file page actions to a SelectInputFile created fresh for each request, so this
 * class keeps no state between calls. SelectFile reads the selectFile key ignoring case. It passes
 * an empty string when the body, the key or its value is missing or empty.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using System;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class SelectInputFileService
    {
        [QualanixAPI]
        public object loadPage() {
            SelectInputFile input = new SelectInputFile();
            return input.loadPage();
        }

        [QualanixAPI]
        public object BrowserBtn_Click()
        {
            SelectInputFile input = new SelectInputFile();
            return input.BrowserBtn_Click();
        }

        [QualanixAPI]
        public object SelectFile(JObject postParams)
        {
            string SelectFileName = "";

            SelectInputFile input = new SelectInputFile();
            // A body of {} and a body of {selectFile: null} both reach SelectFile with an empty
            // name.
            if (postParams != null)
            {
                JToken value = postParams.GetValue("selectFile", StringComparison.OrdinalIgnoreCase);

                if (value != null)
                {
                    string selectedFile = value.Value<string>();
                                         
                    if (selectedFile != null
                        && selectedFile != "")
                    {
                        SelectFileName = selectedFile;
                    }                    
                }
            }

            return input.SelectFile(SelectFileName);
        }
    }
}
