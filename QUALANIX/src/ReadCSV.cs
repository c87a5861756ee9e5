/*
 * Reads a delimited text file row by row and passes each row's fields to the reader screen.
 * GetValsFromLine splits the current line into the shared vals buffer, honouring double quotes
 * when the mapping asks for it, and turns empty, "." and "NULL" fields into null.
 * ReadColumnNamesFromFile uses it for the heading row and LoopThroughFile for every row. Progress,
 * counts and errors go through the screen and the global logger, and failures disable the Next
 * button instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace QUALANIX
{
	public class ReadCSV :CFileReader
	{
		/// <summary>
		/// line, vals and numvals are shared state: the callers set line, GetValsFromLine fills
		/// vals and numvals, and vals is reused for every row.
		/// </summary>
		private string line;
		private string [] vals;
		private int numvals;
		private bool quotedText;
		/// <summary>
		/// Limits the too-many-values warnings to 25 for the whole file.
		/// </summary>
		private int numberOfTimesToShowErrorMessage = 25;
		public ReadCSV(string filename, Mapping mapping, FileReaderScreen screen) : base(filename, mapping, screen)
		{
			// Fixed at MAXCOLS; GetValsFromLine stops filling at that many values.
			vals = new string[@global.MAXCOLS];
            quotedText = mapping.quoteDelimitedStrings;
			screen.SkipFirstRow = mapping.firstRowIsColumnHeadings;
		}
		
		/// <summary>
		/// Example with a comma separator and quoting on: a,"b,c", gives "a", "b,c" and "" (then
		/// null), with numvals 3, and returns true. Quote characters are dropped, not stored.
		/// Returns false when every field is null.
		/// </summary>
		private bool GetValsFromLine() {
			bool quoted=false;
			numvals=0;
			vals[0]="";
			char sep = @global.options.TextSeparator;

			foreach (char ch in line) {
				if (!quoted && ch == sep ) {
					vals[numvals]=vals[numvals].Trim();
					numvals++;
					// The line is cut here, and numvals stays at MAXCOLS.
					if (numvals >= @global.MAXCOLS) {
						screen.someRowsWereTruncated = true;
						if (numberOfTimesToShowErrorMessage <= 0) break;
						@global.AddWarning("Too many values on line #"+rowsRead+". Skipping rest of line.");
						@global.Logger.ShowError("Too many values on line #"+rowsRead+". Skipping rest of line.");
						if (--numberOfTimesToShowErrorMessage == 0) {
							@global.AddWarning("Additional messages will not be displayed");
							@global.Logger.ShowError("Additional messages will not be displayed");
						}
						break;
					}
					vals[numvals]="";
				} else if (ch=='"' && quotedText) {
					quoted = !quoted;
				} else {
					vals[numvals]+=ch;
				}
			}
			// Counts the last field, which has no separator after it; skipped when the line was
			// cut.
			if (numvals < @global.MAXCOLS) numvals++;
			int numsignificant=0;
			for (int i=0;i<numvals;i++) {
				if (vals[i] !=null ) {
					// The "NULL" match ignores case.
					if ( "".Equals(vals[i]) || ".".Equals(vals[i]) || vals[i].ToUpper().Equals("NULL")) {
						vals[i]=null;
					}
				}
				if (vals[i] != null) numsignificant++;

			}
			return numsignificant>0;
		}		
			
		//returns the column names from the first row of the file
		public override string[] ReadColumnNamesFromFile() {
			// Opens the file on its own and reads only the first line.
			StreamReader f = null;
			try
			{
				@global.Logger.Log("Reading column names from the first row in the file");
				f = new StreamReader(@global.options.SelectedInputFilename);
				line = f.ReadLine();
				if (line ==null) {
					@global.AddError("The file is empty or unreadable.  Please select a different file.");
					@global.Logger.Log("The file is empty");
					screen.Buttons.DisableNext("The file is empty or unreadable.  Please select a different file.");
					return null;
				}
				// Empty heading cells come back as null.
				GetValsFromLine();
				@global.Logger.Log("Read "+numvals+" values from first row.");
				return GetValsStringArray();
			}
			catch (System.IO.IOException ex)
			{ //can't throw exceptions from this thread
				@global.Logger.ShowError("IO Error reading input file", ex);
				screen.ShowError(""+ex.Message );
				screen.Buttons.DisableNext("Error reading input file.\nPlease select another file.");
				return null;
			}
			catch (Exception ex) 
			{
				@global.AddError("Other error reading input file,"+ex);
				@global.Logger.ShowError("Other error reading input file", ex);
				screen.ShowError(""+ex.Message );
				screen.Buttons.DisableNext("Error reading input file.\nPlease select another file.");
				return null;
			}
			finally { 
				if (f!= null) f.Close();
			}
		}

		/// <summary>
		/// Copies the values so the caller isn't affected when vals is reused.
		/// </summary>
		private string[] GetValsStringArray() {
			string [] list = new string[numvals];
			for (int i=0;i<numvals;i++) {
				list[i] = vals[i];
			}
			return list;
		}

		//loops through file, outputs rows to database
		public override bool LoopThroughFile()
		{
			long numBytes=0;
			@global.Logger.Log("Reading Text File "+((@global.options.TextSeparator == ',')? "(CSV)" : "(tab delimited)"));
			StreamReader sr=null;
			try
			{
				sr = new StreamReader(File.OpenRead(@global.options.SelectedInputFilename));
                fileSizeInBytes = sr.BaseStream.Length;
                screen.SetFileSize(fileSizeInBytes / 1024);
                @global.Logger.Log("File is "+fileSizeInBytes+" characters.");
				// maxRowsToRead of 0 means no limit; cancel is checked before each line is read.
				while (!CancelPressed && (line= sr.ReadLine()) != null && (screen.maxRowsToRead==0 || rowsRead<screen.maxRowsToRead )) {
					rowsRead++;
					// Adds 2 per line for the line break, so numBytes approximates the file size
					// when lines end in CR LF.
					numBytes += line.Length + 2;
					UpdateReadProgress(rowsRead, numBytes, fileSizeInBytes);
					
					// Rows with no significant value still count toward rowsRead.
					if (GetValsFromLine() ) {
						screen.ProcessRow(rowsRead, vals, numvals);
					} else {
						screen.emptyRowsRead++;
					}
				}
				sr.Close();
				sr=null;
				
				@global.Logger.Log("Read "+numBytes+" characters from file, total of "+rowsRead+" rows");
				if (screen.emptyRowsRead>0) {
					@global.Logger.Log("Skipped "+screen.emptyRowsRead+" empty rows.");
				}
				screen.SetFileProgressKb(numBytes);
				screen.SetRecordsReadSoFar(rowsRead);			
				screen.UpdateStatsDisplay(rowsRead);
				screen.FinishWithFile();
				if (rowsRead==0) {
					@global.AddError("Could not read any rows from the input file.  Please go back and select a different file.");
					screen.Buttons.DisableNext("Could not read any rows from the input file.  Please go back and select a different file.");
					return false;
				}
				return true;
			}
			catch (System.IO.IOException ex)
			{ //can't throw exceptions from this thread
				// Only I/O errors are caught here; other exceptions propagate.
				@global.AddError("Error reading input file", ex);
				@global.Logger.ShowError("Error reading input file", ex);
				screen.Buttons.DisableNext("Error reading input file.\nPlease select another file.");
				return false;
			}
			finally { if (sr!= null) sr.Close(); }
		}

		/// <summary>
		/// Progress and row count update on rows 1, 101, 201 and so on; the spinner and stats
		/// update on rows 1, 301, 601 and so on, so row 301 does both.
		/// </summary>
		protected virtual void UpdateReadProgress(int rowsRead, long bytesRead, long fileSizeInBytes) {
			if (rowsRead % 100 == 1) {
                if (rowsRead % 300 == 1) {
					screen.Spin();
					screen.UpdateStatsDisplay(rowsRead);
				}
				// display file % read in progress bar on left .  Display rowcount.
				screen.SetFileProgressKb(bytesRead);
				screen.SetRecordsRead(rowsRead);
			}
		}
	}
}
