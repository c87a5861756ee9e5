/*
 * Connects client requests to the shared SelectFileOptions instance, which holds the file reading
 * options, the mapping flags and the selected mapping file. SetOptions reads each flag from the
 * posted options object. It may switch the mapping file first, then applies all flags in one
 * SetOptions call. SelectMappingFile turns a missing or empty name into an empty string before
 * passing it on.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using Newtonsoft.Json.Linq;
using System;
using QUALANIX.WebInterface.WebAttribute;

namespace QUALANIX.API
{
    [QualanixService]
    class SelectFileOptionsService
    {

        [QualanixAPI]
        public OptionsModel GetOptions()
        {
            return SelectFileOptions.GetInstance().GetOptions();
        }

        [QualanixAPI]
        public OptionsModel GetDefaultOptions()
        {
            return SelectFileOptions.GetInstance().GetDefaultOptions();
        }

        /// <summary>
        /// Nothing is read from the request, so this saves whatever state earlier calls left on the
        /// same shared instance.
        /// </summary>
        [QualanixAPI]
        public Boolean SaveOptions()
        {
            Boolean saveStatus = SelectFileOptions.GetInstance().SaveOptions();
            return saveStatus;
        }

        [QualanixAPI]
        public BaseModel SetOptions(JObject postParams)
        {
            // The posted body wraps the flags in an options property, and keys are matched
            // ignoring case. Every flag and SelectedFileTable below is read with no null check, so
            // each key is expected in that object.
            postParams = postParams.GetValue("options", StringComparison.OrdinalIgnoreCase).Value<JObject>();
            Boolean FirstRow = postParams.GetValue("FirstRowContainsNames", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean ValuesAreEnclosedInQuotes = postParams.GetValue("ValuesAreEnclosedInQuotes", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean UseBuildInAPRDEG = postParams.GetValue("UseBuildInAPRDEG", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean LoadAPRDRGFromFile = postParams.GetValue("LoadAPRDRGFromFile", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean UnknownFormatOption = postParams.GetValue("UnknownFormatOption", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean UseMappingFile = postParams.GetValue("UseMappingFile", StringComparison.OrdinalIgnoreCase).Value<Boolean>();
            Boolean SkipMappingScreens = postParams.GetValue("SkipMappingScreens", StringComparison.OrdinalIgnoreCase).Value<Boolean>();

            String SelectedFileTable = postParams.GetValue("SelectedFileTable", StringComparison.OrdinalIgnoreCase).Value<String>();
            // A missing key, a JSON null and an empty string all become null here, which leaves
            // the mapping file unchanged below.
            String mappingFilename = (postParams.GetValue("MappingFilename", StringComparison.OrdinalIgnoreCase) != null 
                && postParams.GetValue("MappingFilename", StringComparison.OrdinalIgnoreCase).Value<String>() != null
                && postParams.GetValue("MappingFilename", StringComparison.OrdinalIgnoreCase).Value<String>() != "")
                ? postParams.GetValue("MappingFilename", StringComparison.OrdinalIgnoreCase).Value<String>() 
                : null;

            SelectFileOptions options = SelectFileOptions.GetInstance();

            // The mapping file is reselected only when mapping is enabled and the name differs,
            // ignoring case, from the one already in global.options, so resending the same name
            // does not reload it.
            if(mappingFilename != null
                && UseMappingFile
                && !mappingFilename.Equals(global.options.MappingFilename, StringComparison.OrdinalIgnoreCase))
            {
                options.SelectMappingFile(mappingFilename);
            }
            // The mapping file switch above runs before the flags are applied, so SetOptions runs
            // on an instance that already has the new file selected.
            return options.SetOptions(FirstRow, ValuesAreEnclosedInQuotes, UseBuildInAPRDEG, LoadAPRDRGFromFile, UnknownFormatOption, UseMappingFile,SkipMappingScreens, SelectedFileTable);
        }

        [QualanixAPI]
        public BaseModel SetAutoOptions(Boolean UseMappingFile, Boolean SkipMappingScreens)
        {
            return SelectFileOptions.GetInstance().SetAutoOptions(UseMappingFile, SkipMappingScreens);
        }

        [QualanixAPI]
        public SelectMappingFileModel SelectMappingFile(JObject postParams)
        {
            // Default of empty file name to reset
            // the mapping filename to none.
            string _selectFile = "";

            SelectFileOptions options = SelectFileOptions.GetInstance();
            // A null body, a missing selectFile key, a JSON null or an empty string all keep the
            // empty name. For example, {selectFile: ""} resets the mapping file just as an empty
            // request does.
            if (postParams != null)
            {
                JToken value = postParams.GetValue("selectFile", StringComparison.OrdinalIgnoreCase);

                if (value != null)
                {
                    string selectedFile = value.Value<string>();

                    if (selectedFile != null
                        && selectedFile != "")
                    {
                        _selectFile = selectedFile;
                    }
                }
            }

            return options.SelectMappingFile(_selectFile);
        }
    }
}
