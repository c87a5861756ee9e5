/*
 * Exposes the provider-level report workflow as service endpoints. Every endpoint works on the
 * object returned by ProviderLevelReport.GetInstance() and returns its result unchanged. Setter
 * endpoints unpack named arrays or objects from the posted JSON, pass them on and return the
 * Boolean the business layer gives back. Several endpoints first record the call with
 * Target.Provider, a path built from the class and method names, and the parameters to store.
 * StartGeneration runs as a background job whose progress is polled through GetGenerationStatus
 * and which CancelGeneration can stop. GetReport pages through the report with an optional filter,
 * and the export endpoints take an optional file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUALANIX.Business;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace QUALANIX.API
{
    [QualanixService]
    public class ProviderLevelReportService
    {
        [QualanixAPI()]
        public object GetIndicators()
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            // The recording path comes from the running method rather than a literal, so here it
            // is "API/ProviderLevelReportService/GetIndicators" and it follows the method if it is
            // renamed.
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            // Only this call passes null parameters together with the extra true argument; the
            // other recorded endpoints omit the fourth argument.
            PLReport.RecordApis(Target.Provider, nameSpace, null, true);
            return PLReport.GetIndicators();
        }

        [QualanixAPI()]
        public object GetIndicatorsFilterList()
        {
            return ProviderLevelReport.GetInstance().GetIndicatorsFilterList();
        }

        [QualanixAPI()]
        public object GetHospitalsFilterList()
        {
            return ProviderLevelReport.GetInstance().GetHospitalsFilterList();
        }

        [QualanixAPI()]
        public Boolean SetSelectedIndicators(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            // GetValue without a comparison matches the key exactly, so "Indicators" and "Modules"
            // must be posted with this casing. An absent key yields null, and ToList then throws,
            // so both arrays are required.
            List<JToken> indicators = postParams.GetValue("Indicators").ToList();
            List<JToken> modules = postParams.GetValue("Modules").ToList();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            JObject parameters = postParams;
            // The whole posted body is recorded as it arrived, so recorded parameters mirror
            // exactly what the client sent.
            PLReport.RecordApis(Target.Provider, nameSpace, parameters);
            return PLReport.SetSelectedIndicators(indicators, modules);
        }


        [QualanixAPI()]
        public object GetHospitals()
        {
            return ProviderLevelReport.GetInstance().GetHospitals();
        }

        [QualanixAPI()]
        public Boolean SetSelectedHospitals(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            List<JToken> hospitals = postParams.GetValue("Hospitals").ToList();
            // showList is looked up ignoring case, so "ShowList" also matches, while "Hospitals"
            // must match exactly.
            JToken showList = postParams.GetValue("showList", StringComparison.OrdinalIgnoreCase);
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            // The recorded parameters here are a fixed object with an empty Hospitals list and
            // showList false, not the posted values. The real selection reaches only
            // SetSelectedHospitals.
            JObject parameters = JObject.Parse("{\"Hospitals\": [], \"showList\": false}");
            PLReport.RecordApis(Target.Provider, nameSpace, parameters);
            return PLReport.SetSelectedHospitals(hospitals, showList.Value<Boolean>());
        }



        [QualanixAPI()]
        public object GetQuarters()
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            PLReport.RecordApis(Target.Provider, nameSpace);
            return PLReport.GetQuarters();
        }

        [QualanixAPI()]
        public Boolean SetSelectedQuarters(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            // The quarters are read from the key "Years", not "Quarters".
            List<JToken> quarters = postParams.GetValue("Years").ToList();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            PLReport.RecordApis(Target.Provider, nameSpace, postParams);
            return PLReport.SetSelectedQuarters(quarters);
        }

        [QualanixAPI()]
        public Boolean SelectAllQuarters()
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            PLReport.RecordApis(Target.Provider, nameSpace);
            return PLReport.SelectAllQuarters();
        }


        [QualanixAPI()]
        public object GetStratifiers()
        {
            return ProviderLevelReport.GetInstance().GetStratifiers();
        }

        [QualanixAPI()]
        public object ShowFilterByHospital()
        {
            // Returns whatever IsPraimaryStratifier reports for the stratifier named "Hospital
            // ID"; nothing is recorded.
            return ProviderLevelReport.GetInstance().IsPraimaryStratifier("Hospital ID");
        }

        [QualanixAPI()]
        public Boolean SetSelectedStratifiers(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            List<JToken> stratifiers = postParams.GetValue("SelectedStratifiers").ToList();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            JObject parameters = postParams;
            PLReport.RecordApis(Target.Provider, nameSpace, parameters);
            return PLReport.SetSelectedStratifiers(stratifiers);
        }



        [QualanixAPI()]
        public object GetCompositeMeasures()
        {
            return ProviderLevelReport.GetInstance().GetCompositeMeasures();
        }

        [QualanixAPI()]
        public Boolean SetCompositeMeasures(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            List<JToken> composites = postParams.GetValue("Composites").ToList();
            // Composites is required, but Modules is optional: when it is absent, null rather than
            // an empty list is passed to SetCompositeMeasures.
            JToken modules = postParams.GetValue("Modules");
            List<JToken> selectedModules = null;
            if (modules != null)
                selectedModules = modules.ToList();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            JObject parameters = postParams;
            PLReport.RecordApis(Target.Provider, nameSpace, parameters);
            return PLReport.SetCompositeMeasures(composites, selectedModules);
        }

        [QualanixAPI()]
        public object GetOptions()
        {
            return ProviderLevelReport.GetInstance().GetOptions();
        }

        [QualanixAPI()]
        public Boolean SetOptions(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            // Newtonsoft leaves nested objects and arrays inside the dictionary as JToken values
            // and gives whole numbers as Int64, so SetOptions receives those types.
            Dictionary<String, Object> options = postParams["Options"].ToObject<Dictionary<String, Object>>();
            String nameSpace = "API/" + GetType().Name + "/" + MethodBase.GetCurrentMethod().Name;
            JObject parameters = postParams;
            PLReport.RecordApis(Target.Provider, nameSpace, parameters);
            return PLReport.SetOptions(options);
        }



        /// <summary>
        /// The background attribute names GetGenerationStatus as the progress endpoint for this
        /// job, which ties the two methods together by that string.
        /// </summary>
        [QualanixAPI()]
        [QualanixAIPBackground(ProgressAPI="GetGenerationStatus")]
        public Boolean StartGeneration()
        {
            return ProviderLevelReport.GetInstance().StartGeneration();
        }

        /// <summary>
        /// The attribute maps the status object's percComplete field to progress and its error
        /// field to the error flag, so those field names must stay in step with
        /// GetGenerationStatus.
        /// </summary>
        [QualanixAPI(SkipRecording=true)]
        [QualanixAPIProgressStatus(ProgressPercent = "percComplete", hasError = "error")]
        public object GetGenerationStatus()
        {
            return ProviderLevelReport.GetInstance().GetGenerationStatus();
        }

        [QualanixAPI()]
        public Boolean CancelGeneration()
        { 
            return ProviderLevelReport.GetInstance().CancelGeneration();
        }

        [QualanixAPI()]
        public object GetReport(JObject postParams)
        {
            // The body must carry a "ProviderLevelReport" object holding RowsPerPage and
            // CurrentPage; Filter is optional.
            Dictionary<String, Object> config = postParams["ProviderLevelReport"].ToObject< Dictionary<String, Object> >();
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            ReportFilter filterParams;
            if (config.Keys.Contains("Filter"))
            {
                // The outer conversion leaves the nested Filter as a JToken, so it is cast back
                // and converted a second time. When a filter is given, its Type key is required.
                Dictionary<String, Object> filter = ((JToken)config["Filter"]).ToObject<Dictionary<String, Object>>();
                filterParams = new ReportFilter {
                    Type = (String)filter["Type"]
                };
                if (filter.Keys.Contains("Module"))
                {
                    filterParams.Module = (String)filter["Module"];
                }
                if (filter.Keys.Contains("IndicatorNumber"))
                {
                    // Whole JSON numbers arrive boxed as Int64, and unboxing straight to Int32
                    // would throw, so each value is unboxed to Int64 first and then narrowed.
                    filterParams.IndicatorNumber = (Int32)(Int64)filter["IndicatorNumber"];
                }
                if (filter.Keys.Contains("HospitalID"))
                {
                    filterParams.HospitalID = (String)filter["HospitalID"];
                }
                if (filter.Keys.Contains("stratNo"))
                {
                    filterParams.stratNo = (Int32)(Int64)filter["stratNo"];
                }
            }
            else
            {
                // Without a Filter, Type "none" is sent, and Module, HospitalID, IndicatorNumber
                // and stratNo keep their defaults of null or 0.
                filterParams = new ReportFilter
                {
                    Type = "none"
                };
            }

            // For example, {"ProviderLevelReport":{"RowsPerPage":25,"CurrentPage":2}} calls
            // GetReport(25, 2, filter) with Type "none".
            return PLReport.GetReport((Int32)(Int64)config["RowsPerPage"], (Int32)(Int64)config["CurrentPage"],filterParams);
        }

        [QualanixAPI()]
        public Boolean IsCompositeAvailable()
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            return PLReport.IsCompositeAvailable();
        }

        [QualanixAPI()]
        public object GetCompositeReport()
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            return PLReport.GetCompositeReport();
        }

        [QualanixAPI()]
        public object ExportReport(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            if (postParams != null)
            {
                // FileFullName is matched ignoring case. With no body or no such key, the call
                // falls through to ExportReport("").
                JToken targetFolder = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if(targetFolder != null){
                    return PLReport.ExportReport(targetFolder.Value<String>());
                }
                
            }
            return PLReport.ExportReport("");
        }

        [QualanixAPI()]
        public object ExportCompositeReport(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            if (postParams != null)
            {
                JToken targetFolder = postParams.GetValue("FileFullName", StringComparison.OrdinalIgnoreCase);
                if (targetFolder != null)
                {
                    return PLReport.ExportCompositeReport(targetFolder.Value<String>());
                }

            }
            return PLReport.ExportCompositeReport("");
        }

        [QualanixAPI()]
        public object CreateTemplate(JObject postParams)
        {
            ProviderLevelReport PLReport = ProviderLevelReport.GetInstance();
            if (postParams != null)
            {
                // Only tempName decides whether the posted values are used. A missing description
                // becomes "", while a missing path stays null and a missing isOverwrite becomes
                // false.
                String name = postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("tempName", StringComparison.OrdinalIgnoreCase).Value<String>(): null;
                String description = postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("tempDesc", StringComparison.OrdinalIgnoreCase).Value<String>() : "";
                String path = postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("fPath", StringComparison.OrdinalIgnoreCase).Value<String>() : null;
                Boolean overload = postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("isOverwrite", StringComparison.OrdinalIgnoreCase).Value<Boolean>() : false;
                if (null != name){
                    return PLReport.CreateTemplate(Target.Provider, name, description, path, overload);
                }
            }
            // When there is no body or no tempName, every value is null or false, including
            // description, which is null here rather than "".
            return PLReport.CreateTemplate(Target.Provider, null, null, null, false); 
        }


    }

}
