/*
 * Runs the program's operations in sequence from command-line arguments. RunCommandLine walks the
 * argument array left to right and matches each dash-prefixed command case-insensitively. It
 * checks that enough operands follow, then passes them to a private helper. Most helpers set
 * fields on the shared global options and start a wizard, report or dialog. Many then read success
 * back from the global WizardErrorOccurred and WizardCancelled flags. Some failures stop the loop
 * at once, while others only set the error flag and let later commands run. Conversion is a
 * separate string-to-string dictionary.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

#endregion
namespace QUALANIX
{
    public class Conversion : System.Collections.DictionaryBase
    {

        // Get access to a value based on the indexer. 
        // This class takes a string, for the key
        public string Item(string key)
        {
            // A missing key returns null rather than throwing, because the IDictionary indexer
            // over DictionaryBase's inner Hashtable yields null for absent keys and the cast
            // passes the null through.
            return (string)Dictionary[key];
        }

        // Get the keys.
        public System.Collections.ICollection Keys
        {
            get { return Dictionary.Keys; }
        }

        // Get the values.
        public System.Collections.ICollection Values
        {
            get { return Dictionary.Values; }
        }

        // Add a key-and-value pair.
        public void Add(string key, string value)
        {
            // A duplicate key throws ArgumentException and a null key throws ArgumentNullException
            // from the inner Hashtable, so callers must check Contains first when keys may repeat.
            Dictionary.Add(key, value);
        }

        // Return true if the collection contains an element  with the specified key.
        public bool Contains(string key)
        {
            return Dictionary.Contains(key);
        }
    }

    /// <summary>
    /// Created once with the raw argument array; RunCommandLine is its only public entry point and
    /// returns true when any command failed.
    /// </summary>
    public class CommandLineProcessor
    {
        /// <summary>
        /// Raw arguments as received; read only by index in RunCommandLine.
        /// </summary>
        string[] args;
        /// <summary>
        /// Result of the export dialog, written on the dialog thread in openExportData and read
        /// after Join in Export; null means no dialog result has been stored yet.
        /// </summary>
        DialogResult? Export_res;
        /// <summary>
        /// Switches the whole program into batch mode as soon as the processor exists, before any
        /// command runs.
        /// </summary>
        public CommandLineProcessor(string[] args)
        {
            global.BatchMode = true;
            this.args = args;
            
        }

        /// <summary>
        /// Returns true on any error, including a bare -HELP, and false only when every command was
        /// recognised and succeeded. The index j advances by the number of arguments each command
        /// consumes, so a command's operands are never read as commands. Any exception escaping the
        /// loop is shown and also reported as an error.
        /// </summary>
        public bool RunCommandLine()
        {
            try
            {
                // The usage text is logged on every run, before the arguments are examined, not
                // only when they are wrong.
                global.Logger.Log("Usage:");
                global.Logger.Log("  qualanix.exe command1 [command2] [command3...]");
                global.Logger.Log("Valid Commands are:");
                //Import filename.csv mapping_file.qim
                global.Logger.Log("   -IMPORT InputFilename MappingFilename.qim");
                //Export data icd flag pflag exp filename.csv
                global.Logger.Log("   -EXPORT ([data][,icd9s][,flags][,pflags][,exp][,comorbidities]) Filename.csv ");
                global.Logger.Log("   -PROVIDERREPORT providerfilename.csv ");
                global.Logger.Log("   -AREAREPORT areafilename.csv ");
                global.Logger.Log("   -DUMMYFILE Filename");
                global.Logger.Log("   -DATALOADREPORT reportfilename.rtf (NOTE: Rich Text Format)");
                global.Logger.Log("   -CHANGELOGFILE Filename");
                global.Logger.Log("   -PATIENTLEVELREPORT Module IndicatorNumber ([numerator or denominator]) Filename.csv");
                global.Logger.Log("The export may include data, icd9cm diagnosis and pr ocedure codes, indicator flags, expected rates and/or comorbidities.");
                global.Logger.Log("You may include any combination of these.  Do not include any spaces in your options\n.");
                global.Logger.Log("\nYou may include as many commands as you wish.  They will be executed sequentially.\n\n\n\n");

                // Echoes the received arguments, each followed by a space, so the log records
                // exactly what was parsed.
                string outString = "\nProgram invoked with command line options: ";
                foreach (string i in args) outString = outString + i + " ";
                global.Logger.Log(outString);

                int j = 0;
                // Sticky error flag: once set it is never cleared, so one failed command makes the
                // whole run report failure even if later commands succeed.
                bool err = false;
                while (j<args.Length)
                {
                    global.Logger.iAmAt("Command line main loop.  Err = " + err);

                    // A stray operand, such as a filename with no command before it, is logged,
                    // marked as an error and skipped one position so parsing continues.
                    if (!args[j].StartsWith("-"))
                    {
                        global.Logger.ShowError("Invalid option #" + j + ": " + args[j]);
                        err = true;
                        j += 1;
                    }
                    else if (args[j].ToUpper().Equals("-HELP"))
                    {
                        // -HELP consumes one argument and marks the run as failed; the usage text
                        // was already logged above.
                        j += 1;
                        err = true;
                    }
                    else if (args[j].ToUpper().Equals("-IMPORT"))
                    {
                        // Needs the command plus two operands, so for the args "-IMPORT a.csv" at
                        // j = 0 the length 2 is below 3 and the loop stops.
                        if (args.Length < (j + 3))
                        {
                            global.Logger.Log("You must specify both an input filename and a mapping file");
                            err = true;
                            break;
                        }

                        // An operand starting with a dash is treated as a missing filename; all
                        // three positions are skipped and later commands still run.
                        if (args[j + 1].StartsWith("-") || args[j + 2].StartsWith("-"))
                        {
                            global.Logger.Log("Invalid filenames.  File: " + args[j+1] + ", Mapping: " + args[j+2]);
                            err = true;
                            j += 3;
                        }
                        else
                        {
                            // A failed import ends the loop, so commands after it are not
                            // attempted.
                            if (!Import(args[j + 1], args[j + 2]))
                            {
                                global.Logger.iAmAt("Import returned false, so setting error");
                                err = true;
                                break;
                            }
                            global.Logger.iAmAt("Right after import loop.  Err = " + err);
                            j += 3;
                        }
                    }
                    else if (args[j].ToUpper().Equals("-PROVIDERREPORT"))
                    {
                        // The length check comes first so that args[j + 1] is only read when it
                        // exists; the || short-circuits.
                        if ((args.Length < (j + 2)) || args[j + 1].StartsWith("-"))
                        {
                            global.Logger.Log("You must specify a valid filename");
                            err = true;
                            break;
                        }
                        if (!ProviderReport(args[j + 1]))
                        {
                            err= true;
                            break;
                        }
                        j += 2;
                    }
                    else if (args[j].ToUpper().Equals("-AREAREPORT"))
                    {
                        if ((args.Length < (j + 2)) || args[j + 1].StartsWith("-"))
                        {
                            global.Logger.Log("You must specify a valid filename");
                            err = true;
                            break;
                        }
                        if (!AreaReport(args[j + 1]))
                        {
                            err = true;
                            break;
                        }
                        j += 2;
                    }

                    else if (args[j].ToUpper().Equals("-EXPORT"))
                    {
                        //-export data,flags filename.csv
                        if (args.Length < (j + 3))
                        {
                            // Unlike the other file commands, the export operands are not checked
                            // for a leading dash.
                            global.Logger.Log("You must specify export options and a filename ");
                            err = true;
                            break;

                        }

                        // Options are matched by substring within the single comma-joined operand,
                        // so order and separators do not matter. Because "pflag" contains "flag",
                        // an operand of "pflags" alone also turns on eflags, while "data,icd9s"
                        // sets only edata and eicd9s.
                        bool eflags = (args[j + 1].ToLower().IndexOf("flag") > -1);
                        bool epflags = (args[j + 1].ToLower().IndexOf("pflag") > -1);
                        bool eexp = (args[j + 1].ToLower().IndexOf("exp") > -1);
                        bool edata = (args[j + 1].ToLower().IndexOf("data") > -1);
                        bool ecomorb = (args[j + 1].ToLower().IndexOf("comorb") > -1);
                        bool eicd9s = (args[j + 1].ToLower().IndexOf("icd") > -1);

                        // No existence or dash check is done here; WSaveData receives the name as
                        // given.
                        string exportFilename = args[j + 2];

                        // A failed export marks the error but does not stop the loop.
                        if (!Export(exportFilename, edata, eicd9s, eflags, epflags,eexp, ecomorb))
                        {
                            err = true;
                        }
                        j += 3;
                    }
                    else if (args[j].ToUpper().Equals("-PATIENTLEVELREPORT"))
                    {
                        //-PATIENTLEVELREPORT PSI 90 (numerator or denominator) filename.csv
                        if (args.Length < (j + 5))
                        {
                            // Needs the command plus module, indicator number, selection and
                            // filename, five positions in all.
                            global.Logger.Log("You must specify module, indicator, report option and filename ");
                            err = true;
                            break;
                        }

                        // The module name is upper-cased before it is passed on, so "psi" and
                        // "PSI" behave the same.
                        string strModule = args[j + 1].ToUpper();

                        short indicatorNumber;                        
                        // The indicator must parse as a 16-bit integer; "90" works, while "PSI90"
                        // or 40000 fails and stops the loop.
                        if (! Int16.TryParse(args[j + 2], out indicatorNumber))
                        {
                            global.Logger.Log("Error reading indicator number option #2 '" + args[j + 2] + "'");
                            err = true;
                            j += 5;
                            break;
                        }
                        // Defaults to the denominator; only a third operand containing the
                        // lowercase text "num" selects the numerator, so "numerator" does but
                        // "NUMERATOR" does not.
                        QUALANIX.RecordSelect recordSelectOption= RecordSelect.Denominator;

                        if (args[j + 3].Contains("num"))
                        {
                            recordSelectOption = RecordSelect.Numerator;
                        }

                        string patFilename = args[j + 4];
                             
                        // A failed patient report marks the error but later commands still run.
                        if (!PatientReport(patFilename, strModule, indicatorNumber, recordSelectOption))
                        {
                            err = true;
                        }
                        j += 5;
                    }
                    else if (args[j].ToUpper().Equals("-DUMMYFILE"))
                    {
                        if (args.Length < (j+2) || args[j + 1].StartsWith("-"))
                        {
                            global.Logger.Log("You must specify dummy  filename ");
                            err = true;
                            break;
                        }
                        BatchDummyFile(args[j + 1]);
                        j += 2;
                    }
                    else if (args[j].ToUpper().Equals("-DATALOADREPORT"))
                    {
                        if (args.Length < j + 2 || args[j + 1].StartsWith("-"))
                        {
                            global.Logger.Log("You must specify filename ");
                            err = true;
                            break;
                        }
                        BatchDataLoadReport(args[j + 1]);
                        j += 2;
                    }
                    else if (args[j].ToUpper().Equals("-CHANGELOGFILE"))
                    {
                        if (args.Length < j + 2 || args[j + 1].StartsWith("-"))
                        {
                            global.Logger.Log("You must specify a log filename ");
                            err = true;
                            break;
                        }
                        ChangeLogFile(args[j + 1]);
                        j += 2;
                    }
                    else
                    {
                        // Unknown dash commands are logged as errors and skipped one position; for
                        // "-FOO x" the "x" is then reported as an invalid option on the next pass.
                        global.Logger.ShowError("I don't know this command: " + args[j]);
                        err = true;
                        j += 1;
                    }
                }

                global.Logger.Log("\n\n");
                global.Logger.iAmAt("Returning " + err + " from command line procesor");
                // True means at least one error or help request; the caller sees false only on a
                // clean run.
                return err;
            }
            catch (Exception exc)
            {
                // An exception from any helper lands here, abandons the remaining commands and
                // reports an error.
                global.Logger.ShowError(exc);
                return true;
            }

        }
        /// <summary>
        /// Shows the data-load report dialog modally with Next and Back hidden and Cancel
        /// relabelled Close; always returns true once the dialog closes.
        /// </summary>
        bool BatchDataLoadReport(string filename)
        {
            global.BatchMode = true;
            FileImportProcess.WDataLoadReport wDataLoadReport = new FileImportProcess.WDataLoadReport(filename);
            wDataLoadReport.CalledFromWizard = false;
            wDataLoadReport.Buttons.NextBtn.Visible = false;
            wDataLoadReport.Buttons.BackBtn.Visible = false;
            wDataLoadReport.Buttons.CancelBtn.Text = "Close";
            wDataLoadReport.ShowDialog();
            return true;
        }

        /// <summary>
        /// Checks the input file, then the mapping file, then that the two match, stopping at the
        /// first failure; only after all three pass is the batch load wizard started.
        /// </summary>
        bool Import(string filename, string mappingFilename)
        {
            global.Logger.Log("Batch importing file \"" + filename + "\" with mapping file \"" + mappingFilename + "\"");
            global.BatchMode = true;

            if (!File.Exists(filename))
            {
                global.Logger.Log("Error - Input file " + filename + " does not exist.");
                return false;
            }

            // The mapping is stored globally before it is validated, so a rejected mapping file
            // still replaces global.CurrentMapping.
            global.CurrentMapping = new Mapping(mappingFilename);

            if (!global.CurrentMapping.IsValid)
            {
                global.Logger.Log("Error - Mapping file " + mappingFilename + " is not valid.");
                return false;
            }

            if (!global.CurrentMapping.IsValidForFile(filename))
            {
                global.Logger.Log("Error - You cannot use this mapping file with this input file because they are different formats.");
                return false;
            }

            global.options.SelectedInputFilename= filename;


            // This flag and the selected filename above must be set before construction, since by
            // the time the constructor returns the wizard has already run.
            global.UseOptionsFileAndSkipScreens = true;
            // The wizard runs inside its constructor; the outcome is read back from the global flags
            // after construction.
            Wizard wizard = new Wizard(global.MainWindow, Wizard.BatchDataLoad);
            global.Logger.iAmAt("At end of CommandLineProcesor.Import.  Global.Err: " + global.WizardErrorOccurred.ToString() + ", Global.cancelled: " + global.WizardCancelled.ToString());
            // Success requires both flags to be clear; a cancelled wizard counts as a failure just
            // like an error.
            bool retVal = !global.WizardErrorOccurred && !global.WizardCancelled;
            global.Logger.iAmAt("Return value from import: " + retVal);
            return retVal;
        }
        /// <summary>
        /// Hands the output filename to the area-report wizard through global options and reads the
        /// outcome from the same global flags Import uses.
        /// </summary>
        bool AreaReport(string filename)
        {
            global.options.BatchFilename=filename;
            Wizard wizard = new Wizard(global.MainWindow, Wizard.BatchAreaReport);
            return (!global.WizardErrorOccurred && !global.WizardCancelled);
        }
        /// <summary>
        /// Same pattern as AreaReport, using the provider-report wizard mode.
        /// </summary>
        bool ProviderReport(string filename)
        {
            global.options.BatchFilename = filename;
            Wizard wizard = new Wizard(global.MainWindow, Wizard.BatchProviderReport);
            return (!global.WizardErrorOccurred && !global.WizardCancelled);
        }

        /// <summary>
        /// Builds the report in the PatientReporting constructor and turns both its
        /// BatchErrorOccurred flag and any thrown exception into a false result, so errors here do
        /// not reach RunCommandLine's catch.
        /// </summary>
        bool PatientReport(string filename, string module, int indicatorNumber, RecordSelect sel)
        {
            global.Logger.iAmAt("Batch Patient Report -- processing arguments");

            bool retVal = true;

            try
            {
                global.Logger.Log("Running the patient report for " + module + indicatorNumber + " " + sel);
                PatientReporting report = new PatientReporting(filename, module, indicatorNumber, sel);
                if (report.BatchErrorOccurred)
                {
                    retVal = false;
                }
            }
            catch (Exception exc)
            {
                global.Logger.ShowError("Error in command line processing of patient report", exc);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Copies the six choices into global options, then shows the save dialog on a separate
        /// thread and blocks until it closes. Only a Cancel result counts as failure; any other
        /// dialog result counts as success.
        /// </summary>
        bool Export(string filename, bool data, bool icd9s, bool flags, bool pflags, bool exp, bool comorb)
        {
            Export_res = null;
            //-export data,flags filename.csv
            global.Logger.Log("Exporting file " + filename + " (data,icd9s,flags,pflags,exp,comorb) = " + data.ToString() + ", " + icd9s.ToString() + ", " + flags.ToString() + ", " + pflags.ToString()+","+exp.ToString()+","+comorb.ToString());
           
            global.options.ExportComorbidities = comorb;
            global.options.ExportDischargeData = data;
            global.options.ExportExpectedRates = exp;
            global.options.ExportIndicatorFlags = flags;
            global.options.ExportPOAFlags = pflags;
            global.options.ExportProcsAndDiags = icd9s;

            Thread t = new Thread(() => {
                openExportData(filename);
                     });
            // Windows Forms dialogs need a single-threaded apartment, and the apartment state has
            // to be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Waits until the dialog thread has set Export_res and finished, which is cleared to
            // null first so that a result left over from an earlier export is not read.
            t.Join();
            if (Export_res == DialogResult.Cancel)
            {
                return false;
            }else
                return true;
            
        }
        void openExportData(string filename)
        {
            FileImportProcess.WSaveData wSaveData = new FileImportProcess.WSaveData(filename);
            wSaveData.Buttons.BackBtn.Visible = false;
            wSaveData.Buttons.NextBtn.Visible = false;
            // Owned by the main window; the result goes into the shared field for Export to read
            // after Join.
            Export_res= wSaveData.ShowDialog(global.MainWindow);
        }

        /// <summary>
        /// An existing file is left untouched and counts as success. Otherwise it writes one line
        /// stamped with the local time in the current culture's format. Any exception while
        /// creating or writing yields false.
        /// </summary>
        bool BatchDummyFile(string filename)
        {
            global.Logger.Log("Creating dummy file \"" + filename + "\"");
            if (File.Exists(filename))
                return true;
            try
            {
                StreamWriter sw = File.CreateText(filename);
                sw.Write("dummy file created by qualanix quality indicators on " + DateTime.Now.ToString());
                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes effect for the commands that follow it, since commands run in argument order.
        /// </summary>
        bool ChangeLogFile(string filename)
        {
            global.Logger.Log("Changing Log file from batch \"" + filename + "\"");
            global.Logger.ChangeLogFile(filename);
            return true;
        }



    }
}
