/*
 * Builds an automation script from a template of recorded API calls and the user's choices.
 * RunGenerate creates the script folder if needed and has generateObject read automation.qualanix
 * beside the executing assembly. It then wraps the kept calls with a description and release
 * version and saves them as a .qualanix file, unless that name already exists. generateObject
 * edits the parameters of known calls in place, matched by URL through modifyDicionary, and drops
 * calls for report types the user did not pick. UpdateIndicators narrows the module and indicator
 * lists of the provider and area calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QUALANIX.Business;
using QUALANIX.FileImportProcess;
using QUALANIX.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QUALANIX.Business
{
    /// <summary>
    /// apiServices is filled by generateObject and is not cleared here, so calls added by an
    /// earlier RunGenerate on the same instance stay in it.
    /// </summary>
    public class GenerateAutomation
    {
        /// <summary>
        /// Define all api call 
        /// </summary>
        private Dictionary<String, String> modifyDicionary { get; set; }
        /// <summary>
        /// Provider Level Apis
        /// </summary>
        private List<String> providerApis { get; set; }
        /// <summary>
        /// Area Level Apis
        /// </summary>
        private List<String> areaApis { get; set; }
        /// <summary>
        /// RawData Apis
        /// </summary>
        private List<String> rawDataApis { get; set; }
        /// <summary>
        /// Patient Level Export Apis
        /// </summary>
        private List<String> patientApis { get; set; }
        /// <summary>
        /// ApiCalls
        /// </summary>
        List<Object> apiServices { get; set; } = new List<Object>();
        private ClientApiCall _apicall = new ClientApiCall();
        /// <summary>
        /// Constructor
        /// </summary>
        public GenerateAutomation()
        {
            // Keys are the case names handled in generateObject's switch. Values are the template
            // URLs, compared case-insensitively, whose parameters get patched.
            modifyDicionary = new Dictionary<String, String>();
            modifyDicionary.Add("InputFile", "api/SelectInputFileService/SelectFile");
            modifyDicionary.Add("MappingFile", "api/SelectFileOptionsService/SelectMappingFile");
            modifyDicionary.Add("SetSelectedModule", "api/GenerateIndicatorsService/SetSelectedModule");
            modifyDicionary.Add("ProviderIndicator", "api/ProviderLevelReportService/SetSelectedIndicators");
            modifyDicionary.Add("ExportProvider", "api/ProviderLevelReportService/ExportReport");
            modifyDicionary.Add("AreaIndicator", "api/AreaLevelReportService/SetSelectedIndicators");
            modifyDicionary.Add("ExportArea", "api/AreaLevelReportService/ExportReport");
            modifyDicionary.Add("ExportRawData", "api/ExportFuncServices/ExportData");
            modifyDicionary.Add("ExportAllPatient", "api/PatientLevelReportService/ExportAllPatientReports");

            // When provider reports are not selected, any template call whose URL is in this list
            // is left out of the script. areaApis, rawDataApis and patientApis play the same role
            // for their own choices.
            providerApis = new List<string>();
            providerApis.Add("api/ProviderLevelReportService/GetIndicators");
            providerApis.Add("api/ProviderLevelReportService/SetSelectedIndicators");
            providerApis.Add("api/ProviderLevelReportService/SetCompositeMeasures");
            providerApis.Add("api/ProviderLevelReportService/SetSelectedStratifiers");
            providerApis.Add("api/ProviderLevelReportService/SetSelectedHospitals");
            providerApis.Add("api/ProviderLevelReportService/GetQuarters");
            providerApis.Add("api/ProviderLevelReportService/SelectAllQuarters");
            providerApis.Add("api/ProviderLevelReportService/SetOptions");
            providerApis.Add("api/ProviderLevelReportService/StartGeneration");
            providerApis.Add("api/ProviderLevelReportService/GetGenerationStatus");
            providerApis.Add("api/ProviderLevelReportService/ExportReport");

            areaApis = new List<string>();
            areaApis.Add("api/AreaLevelReportService/GetIndicators");
            areaApis.Add("api/AreaLevelReportService/SetSelectedIndicators");
            areaApis.Add("api/AreaLevelReportService/GetQuarters");
            areaApis.Add("api/AreaLevelReportService/SelectAllQuarters");
            areaApis.Add("api/AreaLevelReportService/SetSelectedStratifiers");
            areaApis.Add("api/AreaLevelReportService/SetOptions");
            areaApis.Add("api/AreaLevelReportService/StartGeneration");
            areaApis.Add("api/AreaLevelReportService/GetGenerationStatus");
            areaApis.Add("api/AreaLevelReportService/ExportReport");

            rawDataApis = new List<string>();
            rawDataApis.Add("api/ExportFuncServices/ExportData");
            rawDataApis.Add("api/ExportFuncServices/GetExportDataStatus");

            patientApis = new List<string>();
            patientApis.Add("api/PatientLevelReportService/ExportAllPatientReports");
        }
        public Object RunGenerate(Dictionary<String, Object> options)
        {
            // The script folder under the user's application data is created on demand, so the
            // save below has a target.
            if (!Directory.Exists(Path.Combine(@global.UserAppDataFiles, @global.autoScriptDir)))
            {
                Directory.CreateDirectory(Path.Combine(@global.UserAppDataFiles, @global.autoScriptDir));
            }
            // The title is used as given with the .qualanix extension; only the combined file name
            // is trimmed, so leading spaces in the title are dropped and inner spaces are kept.
            String fileName = (String)options["fileTitle"] + ".qualanix";
            String selectedFileName = Path.Combine(Path.Combine(@global.UserAppDataFiles, @global.autoScriptDir), fileName.Trim());
            String fileDescription = (String)options["fileDescription"];
            // Runs before the existence check, so the template is read and apiServices filled even
            // when the name is then rejected.
            generateObject(options);
            // The saved document holds the filtered calls, a fixed automation type and creator,
            // the user's description and the current release version.
            var setup = new
            {
                automation = "basic",
                createdBy = "System Generated",
                automationDesc = fileDescription,
                version = @global.ReleaseVersion,
                apiServices = apiServices
            };
            // An existing script of that name is never overwritten; the caller gets success false
            // and a message instead.
            if (File.Exists(selectedFileName))
            {
                return new { success = false, message = "The name of automation script file is already exist! Please rename your scritp file name and try again." };
            }
            // The result of RecordAPICalls.SaveToFile is handed back to the caller unchanged.
            return RecordAPICalls.SaveToFile(setup, selectedFileName);
        }
        private void generateObject(Dictionary<String, Object> options)
        {
            // Each option is cast from the dictionary, so a missing key throws
            // KeyNotFoundException and a value of another type throws InvalidCastException. The
            // patientModules, paitentTypes and ShowExclusion keys are read only later, and only
            // when SelectPatient is true.
            string selectFile = (String)options["InputFile"];
            string selectMapFile = (String)options["MappingFile"];
            Boolean SelectPSI = (Boolean)options["SelectPSI"];
            Boolean SelectPDI = (Boolean)options["SelectPDI"];
            Boolean SelectIQI = (Boolean)options["SelectIQI"];
            Boolean SelectPQI = (Boolean)options["SelectPQI"];
            Boolean SelectProvider = (Boolean)options["SelectProvider"];
            Boolean SelectArea = (Boolean)options["SelectArea"];
            Boolean SelectRawData = (Boolean)options["SelectRawData"];
            Boolean SelectPatient = (Boolean)options["SelectPatient"];
            string selectedFolder = (String)options["SelectedFolder"];

            // The template is always read from automation.qualanix beside the executing assembly,
            // never from the user's script folder, so every generated script starts from the same
            // call list.
            String strValue = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "automation.qualanix"));
            JObject apis = String.IsNullOrEmpty(strValue) ? null : JObject.Parse(strValue);
            // The apiServices array is looked up ignoring case; its entries are the calls that may
            // be copied into the new script.
            JArray apiCalls = apis.GetValue("apiServices", StringComparison.OrdinalIgnoreCase).Value<JArray>();

            foreach (JToken call in apiCalls.Children())
            {
                // Property names are matched exactly, so any of apiurl, apiparam and apidescript
                // may be absent and its value then stays null.
                var properties = call.Children<JProperty>();
                //the name of the property is always the same
                var apiurl = properties.FirstOrDefault(x => x.Name == "apiurl");
                var apiurlValue = apiurl != null ? apiurl.Value : null;
                var apiparam = properties.FirstOrDefault(x => x.Name == "apiparam");
                var apiparamValue = apiparam != null ? apiparam.Value : null;
                // _param is the parameter object inside the call itself, so writing to it changes
                // the call that is later added to apiServices.
                JObject _param = apiparamValue == null ? null : apiparamValue.Value<JObject>();
                var apidescript = properties.FirstOrDefault(x => x.Name == "apidescript");
                var apidescriptValue = apidescript != null ? apidescript.Value : null;

                if (apiurlValue != null)
                {
                    // The URL is compared case-insensitively with each entry. The first match
                    // decides the patch, and the break after the switch ends the search. A
                    // matching call without parameters is left untouched.
                    foreach (var item in modifyDicionary)
                    {
                        if (apiurlValue.Value<string>().Equals(item.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            if (_param == null)
                            {
                                break;
                            }
                            else
                            {
                                // InputFile and MappingFile both write selectFile, each with its
                                // own path. SetSelectedModule copies all four module flags as
                                // given.
                                switch (item.Key)
                                {
                                    case "InputFile":
                                        _param["selectFile"] = selectFile;
                                        break;
                                    case "MappingFile":
                                        _param["selectFile"] = selectMapFile;
                                        break;
                                    case "SetSelectedModule":
                                        _param["IQIModuleSelected"] = SelectIQI;
                                        _param["PSIModuleSelected"] = SelectPSI;
                                        _param["PDIModuleSelected"] = SelectPDI;
                                        _param["PQIModuleSelected"] = SelectPQI;
                                        break;
                                    case "ProviderIndicator":
                                        // Indicators are narrowed only when provider reports are
                                        // chosen; otherwise the provider calls are dropped by the
                                        // filter below.
                                        if (SelectProvider)
                                        {
                                            _param = UpdateIndicators(SelectIQI, SelectPSI, SelectPDI, SelectPQI, _param);
                                        }
                                        break;
                                    case "ExportProvider":
                                        // Export targets are fixed file names in the chosen
                                        // folder; for example, folder out gives
                                        // out\provider_report.csv.
                                        _param["FileFullName"] = Path.Combine(selectedFolder, "provider_report.csv");
                                        break;
                                    case "AreaIndicator":
                                        if (SelectArea)
                                        {
                                            _param = UpdateIndicators(SelectIQI, SelectPSI, SelectPDI, SelectPQI, _param);
                                        }
                                        break;
                                    case "ExportArea":
                                        _param["FileFullName"] = Path.Combine(selectedFolder, "area_report.csv");
                                        break;
                                    case "ExportRawData":
                                        // Raw data export keeps its file name inside the nested
                                        // Options object, not at the top level of the parameters.
                                        JObject options_param = _param["Options"].Value<JObject>();
                                        if (options_param == null) { break; }
                                        options_param["FileFullName"] = Path.Combine(selectedFolder, "discharge_data.csv");
                                        break;
                                     case "ExportAllPatient":
                                        // The zip path is always set. The module list, report type
                                        // and exclusion flag are replaced only when patient
                                        // reports are selected.
                                        _param["fileName"] = Path.Combine(selectedFolder, "patientLevelReports.zip");
                                        if (SelectPatient)
                                        {
                                            _param["modules"] = (String)options["patientModules"];
                                            _param["type"] = (String)options["paitentTypes"];
                                            _param["withExclusions"] = (Boolean)options["ShowExclusion"];
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        }
                    }
                }
                // Filtering runs after patching, and a skipped call is never added. Provider
                // section headers are recognised by their exact description text, ignoring case,
                // and provider calls by URL.
                if (!SelectProvider)
                {
                    if (apidescriptValue != null && apidescriptValue.Value<string>().Equals("--- Provider Level Report ---", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (providerApis.Contains(apiurlValue.Value<string>(), StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                if (!SelectArea)
                {
                    if (apidescriptValue != null && apidescriptValue.Value<string>().Equals("--- Area Level Report ---", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (areaApis.Contains(apiurlValue.Value<string>(), StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                // Raw data and patient calls have no header check and are dropped by URL alone.
                if (!SelectRawData)
                {
                    if (rawDataApis.Contains(apiurlValue.Value<string>(), StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                if (!SelectPatient)
                {
                    if (patientApis.Contains(apiurlValue.Value<string>(), StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                // Only calls that passed every filter reach this point, and they are kept in
                // template order.
                apiServices.Add(call);
            }
        }
        /// <summary>
        /// Works on the same JObject it returns. If all four modules are selected, nothing changes.
        /// Otherwise the unselected names are removed from Modules, and matching Indicators entries
        /// are marked unselected but kept. NQI follows the PDI choice.
        /// </summary>
        JObject UpdateIndicators(Boolean SelectIQI, Boolean SelectPSI, Boolean SelectPDI, Boolean SelectPQI, JObject _param)
        {
            if (!SelectIQI || !SelectPSI || !SelectPDI || !SelectPQI)
            {
                // The loop runs from the end so RemoveAt does not shift entries not yet visited.
                // For example, with PSI not selected, Modules IQI, PSI, PQI is walked at index 2
                // (PQI kept), then 1 (PSI removed), then 0 (IQI kept), leaving IQI, PQI.
                for (int index3 = _param["Modules"].Value<JArray>().Count - 1; index3 >= 0; index3--)
                {
                    if (!SelectIQI && _param["Modules"].Value<JArray>()[index3].Value<String>() == "IQI")
                    {
                        _param["Modules"].Value<JArray>().RemoveAt(index3);
                        continue;
                    }
                    if (!SelectPSI && _param["Modules"].Value<JArray>()[index3].Value<String>() == "PSI")
                    {
                        _param["Modules"].Value<JArray>().RemoveAt(index3);
                        continue;
                    }
                    if (!SelectPQI && _param["Modules"].Value<JArray>()[index3].Value<String>() == "PQI")
                    {
                        _param["Modules"].Value<JArray>().RemoveAt(index3);
                        continue;
                    }
                    if (!SelectPDI && _param["Modules"].Value<JArray>()[index3].Value<String>() == "PDI")
                    {
                        _param["Modules"].Value<JArray>().RemoveAt(index3);
                        continue;
                    }
                    if (!SelectPDI && _param["Modules"].Value<JArray>()[index3].Value<String>() == "NQI")
                    {
                        _param["Modules"].Value<JArray>().RemoveAt(index3);
                        continue;
                    }
                }

                // Indicator entries stay in the list; only isSelected is set to false for the
                // modules left out, and other entries keep their current value.
                foreach (JToken indicator in _param["Indicators"].Value<JArray>())
                {
                    JObject obj = indicator.Value<JObject>();
                    if (!SelectIQI && (String)obj["module"] == "IQI")
                    {
                        obj["isSelected"] = false;
                    }
                    if (!SelectPQI && (String)obj["module"] == "PQI")
                    {
                        obj["isSelected"] = false;
                    }
                    if (!SelectPSI && (String)obj["module"] == "PSI")
                    {
                        obj["isSelected"] = false;
                    }
                    if (!SelectPDI && (String)obj["module"] == "PDI")
                    {
                        obj["isSelected"] = false;
                    }
                    if (!SelectPDI && (String)obj["module"] == "NQI")
                    {
                        obj["isSelected"] = false;
                    }
                }
            }
            return _param;
        }
    }
}
