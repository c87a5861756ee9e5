/*
 * Exposes the import file options held by a WSelectFileOptions screen object through one shared
 * instance. GetOptions copies the screen's checkbox states into an OptionsModel, and the Set
 * methods write caller choices back into them. GetDefaultOptions swaps in a fresh screen object,
 * and SaveOptions completes the screen and may start readability validation. SelectMappingFile
 * switches the options to mapping-file mode. Reads and writes all go through the same field, so
 * any setting made after GetDefaultOptions lands on the new object.
 */
using QUALANIX.FileImportProcess;
using QUALANIX.Models;
using System.Linq;


namespace QUALANIX.Business
{

    public class SelectFileOptions 
    {

        #region Private and Protected Members

        /// <summary>
        /// The shared instance is created on the first GetInstance call, and the private
        /// constructor keeps other code from making more.
        /// </summary>
        private static SelectFileOptions selectFileOptions; 

        /// <summary>
        /// This screen object's controls store every option, and GetDefaultOptions replaces it.
        /// </summary>
        QUALANIX.FileImportProcess.WSelectFileOptions wSelectFileOptions;

        #endregion


        public static SelectFileOptions GetInstance()
        {
            if (selectFileOptions == null)
            {
                selectFileOptions = new SelectFileOptions();
            }

            return selectFileOptions;
        }

        private SelectFileOptions()
        {
            wSelectFileOptions = new WSelectFileOptions();
        }

        #region Public Interface

        public OptionsModel GetOptions()
        {
            OptionsModel optionModel = new OptionsModel();
            // Comma-separated text has no tables, so the table fields below are left empty for it.
            bool isCSV = wSelectFileOptions.MyFileType == FileType.CommaSeparatedText;

           // Any exception while reading the controls is turned into an error model instead of a
           // partly filled one.
           try
            {
                optionModel.FirstRowContainsNames = wSelectFileOptions.FirstRowContainsNames.Checked;
                optionModel.ValuesAreEnclosedInQuotes = wSelectFileOptions.QuoteDelimited.Checked;
                optionModel.UseBuildInAPRDEG = wSelectFileOptions.APRDRG_3m.Checked;
                optionModel.LoadAPRDRGFromFile = wSelectFileOptions.APRDRGFile.Checked;
                optionModel.UnknownFormatOption = wSelectFileOptions.UnknownFormatOption.Checked;
                optionModel.UseMappingFile = wSelectFileOptions.UseMappingFile.Checked;
                optionModel.SkipMappingScreens = wSelectFileOptions.SkipMappingScreens.Checked;
                optionModel.selectedFileTable = (isCSV) ? "" :  wSelectFileOptions.GetSelectedTable();
                optionModel.SelectedFileTables= (isCSV) ? null : wSelectFileOptions.TableSelector.Items.Cast<string>().ToList();
                optionModel.MappingFilename = wSelectFileOptions.MappingFile.Text;
               
                optionModel.ResultCode = EResultCode.OK;
                optionModel.ShowAPRDRGOptions = global.AprEnabled;
            }
            catch (System.Exception e1)
            {

                string msg = "<br/><p>You need to have the following Microsoft component installed on your machine before proceeding: 'Microsoft Access Database Engine 2010 Redistributable'. This component is required in order to import a data file in MS Excel or MS Access format. Please check with your IT representative for installing the component.</p><p>Please note that you should install the 32-bit version of the component if you have the 32-bit version of the WinQI software; and the 64-bit version for the 64-bit version of the WinQI software.</p><p>Please resume the Import process after the required component is installed.</p><br/>";
                LogMsgHandler logMgr = new LogMsgHandler();
                // The install message is shown only when the last logged error mentions an
                // unregistered provider, matched case-insensitively. For example, a last error
                // containing "Provider is not registered" matches. For CSV files the raw exception
                // message is used instead.
                string Dispmsg = (logMgr.GetLastErrorMsg() != "" && logMgr.GetLastErrorMsg().IndexOf("provider is not registered", System.StringComparison.OrdinalIgnoreCase) >=0) ? msg : e1.Message;

                return new OptionsModel()
                {
                    Message = (isCSV) ? e1.Message : Dispmsg ,
                    ResultCode = EResultCode.Error
                };
            }

            return optionModel;
          
        }

        public OptionsModel GetDefaultOptions()
        {
            // A fresh screen object brings the options back at their defaults, and later Set and
            // Save calls act on it.
            wSelectFileOptions = new WSelectFileOptions();
            return GetOptions();
        }

        public bool SaveOptions()
        {
            wSelectFileOptions.CompleteScreen();
            // When options files are set to skip screens, readability validation starts right
            // after the screen is completed.
            if (global.UseOptionsFileAndSkipScreens)
            { 
                ImportReadabilityProcess.Instance.StartFileReadabilityValidation(false);  
            }

            return true;
        }


        public BaseModel SetOptions(bool firstRowContainsNames, bool valuesAreEnclosedInQuotes, 
            bool useBuildInAPRDEG, bool loadAPRDRGFromFile, bool unknownFormatOption, bool useMappingFile, bool skipMappingScreens, string selectedFileTable)
        {
            
            wSelectFileOptions.FirstRowContainsNames.Checked = firstRowContainsNames;
            wSelectFileOptions.QuoteDelimited.Checked = valuesAreEnclosedInQuotes;
            wSelectFileOptions.APRDRG_3m.Checked = useBuildInAPRDEG;
            wSelectFileOptions.APRDRGFile.Checked = loadAPRDRGFromFile;
            wSelectFileOptions.UnknownFormatOption.Checked = unknownFormatOption;
            wSelectFileOptions.UseMappingFile.Checked = useMappingFile;
            // Skipping mapping screens is forced off when the format is unknown. For example,
            // unknownFormatOption true with skipMappingScreens true stores false.
            wSelectFileOptions.SkipMappingScreens.Checked = (unknownFormatOption) ? false : skipMappingScreens;
            wSelectFileOptions.SelectTable(selectedFileTable);


            return new BaseModel(EResultCode.OK, "");
            
        }

        public BaseModel SetAutoOptions(bool useMappingFile, bool skipMappingScreens)
        {
            // Only the two mapping flags change, and all other options keep their current values.
            wSelectFileOptions.UseMappingFile.Checked = useMappingFile;
            wSelectFileOptions.SkipMappingScreens.Checked = skipMappingScreens;
            return new BaseModel(EResultCode.OK, "");

        }

        #endregion

        /// <summary>
        /// Selecting a mapping file clears the unknown-format option and turns on mapping-file use
        /// before the file is checked. Both settings stay in place even if the check fails.
        /// </summary>
        internal SelectMappingFileModel SelectMappingFile(string fileName)
        {
            SelectMappingFileModel selectMappingFileModel = new SelectMappingFileModel();

            wSelectFileOptions.UnknownFormatOption.Checked = false;
            wSelectFileOptions.UseMappingFile.Checked = true;

            if (wSelectFileOptions.WinQIx_SetMappingFile(fileName))
            {
                selectMappingFileModel.ResultCode = EResultCode.OK;
            }
            else
            {
                // On failure, the screen's mapping info text becomes the error message.
                selectMappingFileModel.Message = wSelectFileOptions.DisplayMappingInfo.Text;
                selectMappingFileModel.ResultCode = EResultCode.Error;

            }
            return selectMappingFileModel;


        }

    }

}
