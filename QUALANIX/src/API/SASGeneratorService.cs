/*
 * Passes SAS generator configuration, file and folder requests from the posted JSON to the object
 * returned by SASGenerator.GetInstance() and returns its results unchanged. Keys are matched
 * ignoring case. Absent values become null or an empty string depending on the endpoint. Only
 * OpenFolder and GetSASConfigFiles check for a null body; the other endpoints that take a body
 * read from it directly, so they need one to be posted.
 */
using System;

using QUALANIX.Business;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class SASGeneratorService
    {
        [QualanixAPI]
        public object GenerateFiles(JObject postParams)
        {
            SASGenerator SASGenerator = SASGenerator.GetInstance();
            // Value<JObject>() hands back the posted config object itself; a missing "config"
            // sends null to GenerateFiles.
            JObject config = postParams.GetValue("config", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("config", StringComparison.OrdinalIgnoreCase).Value<JObject>() : null;

            return SASGenerator.GenerateFiles(config);
        }

        [QualanixAPI]
        public object LoadSASConfig(JObject postParams)
        {
            SASGenerator sasGenerator = SASGenerator.GetInstance();
            // A missing filePath becomes "" here and in DeleteLogFile, but null in OpenFolder.
            String filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<String>() : "";

            return sasGenerator.LoadSASConfig(filePath);
        }

        [QualanixAPI]
        public object GetSASConfig()
        {
            return SASGenerator.GetInstance().GetSASConfig();
        }

        [QualanixAPI]
        public object UpdateSASConfig(JObject postParams)
        {
            SASGenerator SASGenerator = SASGenerator.GetInstance();
            // This is read the same way as in GenerateFiles, so an absent config reaches
            // UpdateSASConfig as null.
            JObject config = postParams.GetValue("config", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("config", StringComparison.OrdinalIgnoreCase).Value<JObject>() : null;

            return SASGenerator.UpdateSASConfig(config);
        }

        [QualanixAPI(SkipRecording = true)]
        public object OpenFolder(JObject postParams)
        {
            SASGenerator sasGenerator = SASGenerator.GetInstance();
            String filePath = null;
            String targetFolder = null;
            // Without a body, or without either key, that value stays null. targetFolder is passed
            // first and filePath second.
            if (postParams != null)
            { 
                targetFolder = postParams.GetValue("targetFolder", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("targetFolder", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
                filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
            }

            return sasGenerator.OpenFolder(targetFolder, filePath);
        }

        [QualanixAPI]
        public object DeleteLogFile(JObject postParams)
        {
            SASGenerator sasGenerator = SASGenerator.GetInstance();
            String filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
            return sasGenerator.DeleteLogFile(filePath);
        }

        /// <summary>
        /// HasUsersetup takes no input and, like the other SkipRecording endpoints here, simply
        /// forwards the generator's answer.
        /// </summary>
        [QualanixAPI(SkipRecording = true)]
        public object HasUsersetup()
        {
            return SASGenerator.GetInstance().HasUsersetup();
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetFolderList(JObject postParams)
        {
            SASGenerator sasGenerator = SASGenerator.GetInstance();

            // A missing targetFolder is sent as "", not null, so GetFolderList always receives a
            // string.
            String targetFolder = postParams.GetValue("targetFolder", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("targetFolder", StringComparison.OrdinalIgnoreCase).Value<String>() : "";

            return sasGenerator.GetFolderList(targetFolder);
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetStratifiers(JObject postParams)
        {
            SASGenerator SASGenerator = SASGenerator.GetInstance();

            // type and module are read independently, so GetStratifiers may receive null for
            // either one or for both.
            String type = postParams.GetValue("type", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("type", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
            String module = postParams.GetValue("module", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("module", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
            return SASGenerator.GetStratifiers(type, module);
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetSASConfigFiles(JObject postParams)
        {
            SASGenerator SASGenerator = SASGenerator.GetInstance();
            String filter = "";
            String sortType = "";
            Int32 page = 1;
            // With no body, the call is GetSASConfigFiles("", "", 1). A body of {"Page":3} gives
            // ("", "", 3), because keys are matched ignoring case and the missing filter and
            // sortType default to "".
            if (postParams != null)
            {
                filter = postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filter", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
                sortType = postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
                page = postParams.GetValue("page", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("page", StringComparison.OrdinalIgnoreCase).Value<Int32>() : 1;
            }
            return SASGenerator.GetSASConfigFiles(filter, sortType, page);
        }

    }
}
