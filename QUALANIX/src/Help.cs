// QUALANIXApp.Help.cs

using System.Data.SqlClient;

namespace QUALANIX
{
    /// <summary>
    /// Disaplys a particular page of the application's help files.  Uses the RoboHelp API.
    /// </summary>
    public class Help
    {
        #region Constants

        // Context numbers of the online Help pages.
        public static int UseForDefault = 1;
        /// <summary>
        /// Input_Data reuses context number 1, the same value as UseForDefault, so asking for
        /// either one opens the same Help page. The remaining pages take the numbers 2 through 73
        /// in turn, one per field. These are public static fields rather than const, so callers
        /// read them at runtime and any code could reassign one.
        /// </summary>
        public static int Input_Data = 1;
        public static int Reports = 2;
        public static int Area_Report_Wizard = 3;
        public static int Provider_Report_Wizard = 4;
        public static int Helpful_Tools = 5;
        public static int About_the_Input_Data = 6;
        public static int Specifying_and_Viewing_Reports = 7;
        public static int Using_Different_Types_of_QI_Rates = 8;
        public static int Data_Security_and_Privacy = 9;
        public static int Data_Elements_and_Coding_Conventions = 10;
        public static int Questions_on_Input_Data = 11;
        public static int Check_File_Readability = 12;
        public static int Data_Mapping = 13;
        public static int Data_Mapping_Quick_Check = 14;
        public static int Check_for_Data_Errors = 15;
        public static int Data_Errors_Report = 16;
        public static int Crosswalk_Map_Input_Values_to_QI_Values = 17;
        public static int Load_Data_ = 18;
        public static int Data_Load_Report = 19;
        public static int Generate_Indicator_Flags = 20;
        public static int Save_Data_and_Mapping = 21;
        public static int Data_Load_Completed = 22;
        public static int View_Report = 23;
        public static int Quick_Report = 24;
        public static int Patient_Level_Report = 25;
        public static int Welcome_Area_Report_Wizard = 26;
        public static int Select_Indicators_Area_Report_Wizard = 27;
        public static int Select_Stratifiers_For_Use_With_Area_Indicators = 28;
        public static int Select_Date_Range_Area_Reports_ = 29;
        public static int Additional_Options_For_Data_Analysis = 30;
        public static int Generating_Report = 31;
        /// <summary>
        /// Numbers 26 to 31 and 32 to 39 form two parallel runs for the area and provider wizards.
        /// The provider run has two extra entries, for composite indicators and for hospitals.
        /// </summary>
        public static int Welcome_Provider_Report_Wizard = 32;
        public static int Select_Indicators_Provider_Report_Wizard = 33;
        public static int Select_Stratifiers_For_Use_With_Provider_Indicators = 34;
        public static int Select_Composite_Indicators_and_Weights_ = 35;
        public static int Select_Hospitals_Provider_Reports_Only_ = 36;
        public static int Select_Date_Range_Provider_Reports_ = 37;
        public static int Additional_Options_For_Data_Analysis_Provider_Report_Wizard = 38;
        public static int Generating_Report_Provider_Report_Wizard = 39;
        /// <summary>
        /// Show sends each value unchanged as the context number, so each field has to match the
        /// number that the Help content at global.helpURL gives that page.
        /// </summary>
        public static int Program_Options = 40;
        public static int Hospital_Table = 41;
        public static int Data_Mapper_Shortcuts = 42;
        public static int Case_Details_ = 43;
        public static int Predicted_Probability_ = 44;
        public static int Code_List = 45;
        public static int Pediatric_Quality_Indicators_PDIs_ = 46;
        public static int Acknowledgments = 47;
        public static int Overview_of_the_Quality_Indicators = 48;
        public static int Reference_Populations = 49;
        public static int Data_Included = 50;
        public static int Benchmarks = 51;
        public static int Using_the_QIs_for_Analysis = 52;
        public static int Other_Documentation = 53;
        public static int Rates_Calculated = 54;
        public static int Technical_Questions = 55;
        public static int About_the_Software = 56;
        public static int Main_Screen_and_Session_Log = 57;
        public static int Main_Screen = 58;
        public static int QI_Session_Log = 59;
        public static int Import_Data_Wizard = 60;
        public static int Welcome_to_the_Quality_Indicators_Wizard = 61;
        public static int Select_Input_File = 62;
        public static int Input_File_Format = 63;
        public static int Sampling_Wizard = 64;
        public static int Quality_Indicators_Sampling_Wizard = 65;
        public static int Select_Sampling_Parameters = 66;
        public static int Run_Sample = 67;
        public static int View_Sample = 68;
        public static int Reference = 69;
        public static int Quality_Indicators_Name_and_Definition = 70;
        public static int Inpatient_Quality_Indicators_IQIs_ = 71;
        public static int Patient_Safety_Indicators_PSIs_ = 72;
        public static int Prevention_Quality_Indicators_PQIs_ = 73;


        #endregion Constants

        /// <summary>
        /// Opens the Help page for context number pageNo. parent is a window handle, passed as an
        /// int, for the Help window to belong to. The menu calls this with UseForDefault and the
        /// main window's handle.
        /// </summary>
        public static void Show(int pageNo, int parent)
        {
            // A new RoboHelp API object is made on each call, and nothing is kept between calls.
            RoboHelpAPI.CRoboHelpAPI help = new RoboHelpAPI.CRoboHelpAPI();
            // The HELP_CONTEXT mode makes the call treat pageNo as a context number, which is why
            // callers pass one of the fields above. The Help location comes from the shared
            // global.helpURL.
            help.RH_ShowHelp(parent, global.helpURL, (int)RoboHelpAPI.RH_CONSTS.HELP_CONTEXT, pageNo);
        }
    }
}
