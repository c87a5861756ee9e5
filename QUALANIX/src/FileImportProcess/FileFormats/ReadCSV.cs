using System;
using System.Linq;
using System.Text;
using QUALANIX.FileImportProcess.FileFormats;
using System.Windows.Forms;
using System.IO;

namespace QUALANIX.FileImportProcess.FileFormats
{
    public class ReadCSV : CFileReader
    {
        private string line;
        private string[] vals;
        /// <summary>
        /// Values past numvals in vals are stale from earlier lines and must not be read.
        /// </summary>
        private int numvals = 0;                // This records the number of MEANINGFUL (but possibly empty) values found
        private bool quotedText = false;
        /// <summary>
        /// Counts down once per warning; at zero, further too-many-columns lines are truncated
        /// silently.
        /// </summary>
        private int numberOfTimesToShowErrorMessage = 25; // Don't show the error message for too many columns more than this number of times

        public ReadCSV(string filename, Mapping mapping, FileReaderScreen screen) : base(filename, mapping, screen)
        {
            // One buffer is reused for every line, so ProcessRow receives the same array each time
            // with only numvals entries valid.
            vals = new string[global.MAXCOLS];
            quotedText = mapping.quoteDelimitedStrings;
            screen.SkipFirstRow = mapping.firstRowIsColumnHeadings;
        }

        /// <summary>
        /// This loops through the contents of line and tries to find all the values, and stop when either it hits the max
        /// columns allowed or it hits the end of the content.
        /// </summary>
        /// <returns></returns>
        private bool GetValsFromLine()
        {

            bool inQuotes = false;
            StringBuilder sb = new StringBuilder();
            numvals = 0;
            int numNonEmptyValues = 0;

            // Keeps vals[0] from holding the previous line's first value before this line's values
            // are stored.
            vals[0] = "";

            char separator = global.options.TextSeparator;

            foreach (char c in line)
            {
                // A separator inside quotes is kept as data, so "a,b" stays one value when quoting
                // is on.
                if (!inQuotes && c == separator)
                {
                    vals[numvals] = FinalizeRawValue(sb);
                    numvals++;
                    // FinalizeRawValue returns null for blank, "." and "null", so only real values
                    // count.
                    if (vals[numvals - 1] != null) numNonEmptyValues++;

                    // When the cap is reached the rest of the line is dropped, including the text
                    // after the last separator.
                    if (numvals == global.MAXCOLS)
                    {
                        screen.someRowsWereTruncated = true;
                        if (numberOfTimesToShowErrorMessage > 0)
                        {
                            global.AddWarning("Too many values on line #" + rowsRead + ". Skipping rest of line.");
                            global.Logger.ShowError("Too many values on line #" + rowsRead + ". Skipping rest of line.");
                            numberOfTimesToShowErrorMessage--;
                            if (numberOfTimesToShowErrorMessage == 0)
                            {
                                global.AddWarning("Additional messages will not be displayed");   
                                global.Logger.ShowError("Additional messages will not be displayed");   
                            }
                        }
                        break;  // break out of the foreach loop and look for the next line of text
                    }

                    sb.Length = 0;
                }
                else if (c == '"' && this.quotedText)
                {
                    // Quote characters are toggles and are never appended, so a doubled quote
                    // inside a value is lost rather than escaped.
                    inQuotes = !inQuotes;
                }
                else
                {
                    sb.Append(c);
                }
            }

            // Stores the last value after the final separator; with MAXCOLS already reached it is
            // skipped. An empty line still yields one null value.
            if (numvals < global.MAXCOLS)
            {
                vals[numvals] = FinalizeRawValue(sb);
                if (vals[numvals] != null) numNonEmptyValues++;
                numvals++;
            }

            // False means every value was empty, and the caller counts the row as empty instead of
            // processing it.
            return numNonEmptyValues > 0;

        }

        /// <summary>
        /// This takes the place of RemoveExtraQuotes because in the new approach, we don't want to look back
        /// or keep track of how long a quote is.
        /// Remove leading and trailing quotation marks and return actual data
        /// If the value (without quotes) is an empty string or a single period, return null.
        /// </summary>
        /// <param name="sb"></param>
        /// <returns></returns>
        private string FinalizeRawValue(StringBuilder sb)
        {
            string s = sb.ToString().Trim();

            int len = s.Length;
            // Both cases, and the literal "null" below, map to null so they count as missing
            // rather than as text.
            if (len == 0 || (len == 1 && s[0] == '.')) return null;  // Empty string or a period - assume it's an empty value
            if (len == 4 && s[0] == 'n' && s[1] == 'u'  && s[2] == 'l' && s[3] == 'l') return null;

            return s;
        }

        /// <summary>
        /// Just open the file, read the first row and return names
        /// </summary>
        /// <returns></returns>
        public override string[] ReadColumnNamesFromFile()
        {
            try
            {
                global.Logger.Log("Reading column names from the first row in the file");
                using (StreamReader sr = new StreamReader(global.options.SelectedInputFilename))
                {
                    // Only the first line is read; the whole file is not scanned here.
                    line = sr.ReadLine();
                }

                if (line == null)
                {
                    throw new FileImportException("The file is empty or unreadable. Please select a different file.");
                }

                GetValsFromLine();
                global.Logger.Log("Read " + numvals + " values from first row.");

                return GetValsStringArray();
            }
            catch(FileImportException)
            {
                // Already carries a message for the user, so it is passed on unwrapped.
                throw;
            }
            catch (Exception e)
            {
                throw new FileImportException("Unexpected error reading column names from input file. Please select another file.", e);
            }
        }

        /// <summary>
        /// Copy the values found on the current line to a string[]
        /// !++ YOU MUST CALL GetValsFromLine before using this to get the list of parameters and number of params you want to convert to an array full
        /// </summary>
        /// <returns></returns>
        private string[] GetValsStringArray()
        {
            string[] arr = new string[numvals];
            for (int i = 0; i < numvals; i++) 
            {
                arr[i] = vals[i];
            }
            return arr;
        }

        
        /// <summary>
        /// This opens the file, then reads one line at a time, and calls the reader object to process the line of the value passed.

        /// </summary>
        /// <returns></returns>
        public override bool LoopThroughFile()
        {
            long bytesRead = 0;

            global.Logger.Log("Reading Text File " + (global.options.TextSeparator == ',' ? "(CSV)" : "(tab delimited)"));

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(File.OpenRead(global.options.SelectedInputFilename));

                // Obtain file size, which is max progress bar value:
                fileSizeInBytes = sr.BaseStream.Length;
                screen.StartProcessingFile(fileSizeInBytes / 1024);

                global.Logger.Log("File is " + fileSizeInBytes + " characters.");

                // A maxRowsToRead of 0 means no limit; cancel is checked before each line is read.
                while (!CancelPressed && (line = sr.ReadLine()) != null && (screen.maxRowsToRead == 0 || rowsRead < screen.maxRowsToRead))
                {
                    rowsRead++;
                    // Assumes a two-character line ending, so the count drifts from the byte size
                    // for LF-only files or multibyte text.
                    bytesRead += line.Length + 2; // Line + CR/NL

                    UpdateReadProgress(rowsRead, bytesRead, fileSizeInBytes);

                    if (GetValsFromLine())
                    {
                        screen.ProcessRow(rowsRead, vals, numvals);
                    }
                    else
                    {
                        // If row was empty (no real values or all empty values)
                        screen.emptyRowsRead++;
                    }
                }

                sr.Close();
                sr = null;

                global.Logger.Log("Read " + bytesRead + " characters from file, total of " + rowsRead + " rows");
                if (screen.emptyRowsRead > 0) global.Logger.Log("Skipped " + screen.emptyRowsRead + " empty rows.");

                screen.SetFileProgressKb(bytesRead);
                screen.SetRecordsReadSoFar(rowsRead);
                screen.UpdateStatsDisplay(rowsRead);

                screen.FinishWithFile();

				// A file that held only a blank read yields zero rows and blocks the next step.
				if (rowsRead == 0)
				{
					global.AddError("Could not read any rows from the input file.  Please go back and select a different file.");
					screen.Buttons.DisableNext("Could not read any rows from the input file.  Please go back and select a different file.");
					return false;
				}
				else
				{
					return true;
				}
            }
            catch (FileImportException)
            {
                throw;
            }
            catch (IOException ioe)
            {
                throw new FileImportException("Error reading input file. Please select another file.", ioe);
            }
            catch (Exception e)
            {
                throw new InternalWinQIImportException("Unexpected error reading input file. Please select another file.", e);
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }


        protected virtual void UpdateReadProgress(int rowsRead, long bytesRead, long fileSizeInBytes)
        {
            // We don't call this every time, because it sometimes updates quite slowly
            if (rowsRead % 100 == 1)
            {

                // We don't call this twice as often, because it sometimes updates quite slowly
                if (rowsRead % 300 == 1)
                {
                    screen.Spin();
                    screen.UpdateStatsDisplay(rowsRead);
                }
                screen.SetFileProgressKb(bytesRead);
                screen.SetRecordsRead(rowsRead);
            }
        }

    }
}
