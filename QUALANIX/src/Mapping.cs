/*
 * Loads, checks, applies and writes a mapping file that ties the columns of an input file (by
 * position or by heading) to dataset columns, and crosswalks input values to numeric dataset value
 * ids. ReadMappingFromFile parses the text into settings plus two private lists, cols and vals.
 * IsValidForFile then checks the result against a chosen input file.
 * MatchColumnMappingWithColumnsInDatabase and MergeValuesMapInWithDatabase push those lists into
 * the stage_columns and stage_values tables. SaveMapping goes the other way, writing the tables'
 * current state in the format the reader expects. GetMapping and SetMapping read and replace the
 * column mapping in stage_columns over their own connection, without using the parsed lists.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Data;

namespace QUALANIX
{
    /// <summary>
    /// Holds one parsed mapping. Its settings are public fields filled by ReadMappingFromFile, and
    /// its column and crosswalk entries stay private until they are written to the database.
    /// </summary>
    public class Mapping
    {
        /// <summary>
        /// Set only by the file-reading constructor, from the result of ReadMappingFromFile.
        /// NumCols and IsValidForFile refuse to work while it is false.
        /// </summary>
        public bool IsValid;
        public bool firstRowIsColumnHeadings = true;
        /// <summary>
        /// ReadMappingFromFile never changes Use3MGrouper. SaveMapping turns it into the GROUPER
        /// line it writes.
        /// </summary>
        public bool quoteDelimitedStrings = false, Use3MGrouper=true;
        public string AccessTableName;
        public string ExcelSheetName;
        public FileType FileType;
        public string Filename;
        public MappingType MappingType;

        /// <summary>
        /// Set only from a QIMVERSION line. If the file has no such line it stays null, and
        /// IsValidForFile rejects the mapping because null does not equal currentQIMVersion.
        /// </summary>
        public string qimversion;

        // the mapping file must be of this version
        public const string currentQIMVersion = "3.1";

        /// <summary>
        /// ColEntry items, one per "input -&gt; target" line. Both lists are null until
        /// ReadMappingFromFile runs, which is why NumCols checks IsValid before touching cols.
        /// </summary>
        ArrayList cols;
        /// <summary>
        /// ValEntry items, one per crosswalk line "column : input -&gt; value" whose target value
        /// passed the range check.
        /// </summary>
        ArrayList vals;

        private const string MAPPINGTYPEVAR = "MAPPINGTYPE";
        private const string FILETYPEVAR = "FILETYPE";
        private const string QIMVERSIONVAR = "QIMVERSION";
        private const string COLUMNHEADINGSVAR = "COLUMNHEADINGS";
        private const string EXCELSHEETVAR = "EXCELSHEET";
        private const string ACCESSTABLEVAR = "ACCESSTABLE";
        private const string QUOTEDSTRINGSVAR = "QUOTEDSTRINGS";
        private const string GROUPERVAR = "GROUPER";
        /// <summary>
        /// This key has no case in the ReadMappingFromFile switch, so a BIRTHWEIGHT OPTION line
        /// falls to the default branch and is logged as unrecognized.
        /// </summary>
        private const string BIRTHWEIGHTVAR = "BIRTHWEIGHT OPTION";

        private const string MAPPINGTYPEBYPOSITION = "BY POSITION";
        private const string MAPPINGTYPEBYNAME = "BY NAME";

        private const string FILETYPECSV = "CSV";
        private const string FILETYPEEXECL = "EXCEL";
        private const string FILETYPEACCESS = "MSACCESS";

        private const string GROUPER3M = "INTERNAL 3M GROUPER";
        private const string GROUPERFILE = "APRDRG FROM FILE";

        /**********************************************************************
         * read from file
         **********************************************************************/
        public Mapping(string filename)
        {
            // A missing file leaves IsValid false and nothing parsed. An exception thrown while
            // opening or reading an existing file goes to the caller.
            Logger.Log("Reading mapping file " + filename);
            Filename = filename;
            IsValid = false;
            if (!File.Exists(filename))
                return;
            IsValid = ReadMappingFromFile();
           
        }

        /// <summary>
        /// Builds an empty, invalid mapping whose lists are null. SaveMapping can still use it,
        /// because SaveMapping reads only the settings fields and the database.
        /// </summary>
        public Mapping()
        {
            IsValid = false;

        }

        public int NumCols()
        {
            // -1 tells a caller the mapping did not load, as distinct from a count of zero.
            if (!IsValid) return -1;
            return cols.Count;
        }



        /// <summary>
        /// Returns true if any staged column heading contains a colon. ReadMappingFromFile treats
        /// any "-&gt;" line with a colon before the arrow as a crosswalk entry. A BY NAME column
        /// line for such a heading, as SaveMapping writes it, would therefore read back as a
        /// crosswalk entry and not as a column. On a SqlException the error is shown and false is
        /// returned.
        /// </summary>
        public bool ColumnsContainUnmappableCharacters(SqlConnection conn)
        {
            bool returnVal = false;
            try
            {
                SqlCommand sel = new SqlCommand(
                    "select column_heading from stage_columns where column_heading like '%:%'", conn);
                SqlDataReader r = sel.ExecuteReader();
                // Read returns true on the first matching row, so one match is enough and the rest
                // are not fetched.
                returnVal = r.Read();
                r.Close();
            }
            catch (SqlException e)
            {
                Logger.ShowError("Checking columns", e);
            }
            return returnVal;
        }


        public static FileType GetFileType(string filename)
        {
            // A trailing backslash means a folder and not a file, so it counts as an error, the
            // same as null or empty.
            if (filename == null || filename.Equals("") || filename.EndsWith("\\"))
                return FileType.Error;
            // EndsWith here is case-sensitive, so "DATA.XLS" does not match. Any name that is not
            // an Excel or Access extension, including an upper-case one, falls through to CSV.
            if (filename.EndsWith(".xls") || filename.EndsWith(".xlsx"))
                return FileType.Excel;
            if (filename.EndsWith(".mdb") || filename.EndsWith(".accdb"))
                return FileType.MSAccess;
            return FileType.CommaSeparatedText;
        }

        public bool IsValidForFile(string filename)
        {
            if (!IsValid) return false;
            FileType fileType = GetFileType(filename);
            // A BY POSITION mapping is refused for an Access file, which has only named columns to
            // match against.
            if ((MappingType == MappingType.ByPosition) && (fileType == FileType.MSAccess)) return false;
            // The version must match exactly as text. For example, "3.0", "3.10" and a missing
            // version (null) are all rejected against "3.1".
            if (qimversion != currentQIMVersion)
            {
                Logger.ShowError("Rejecting mapping file version " + qimversion + " is older than "+currentQIMVersion+" in file "+Filename);
                return false;
            }
            return true;
        }

        public string GetInputFileTable()
        {
            // CSV input has no table or sheet, so the method returns null for it.
            if (FileType == FileType.MSAccess) return AccessTableName;
            if (FileType == FileType.Excel) return ExcelSheetName;
            return null;
        }


        /// <summary>
        /// Reads a mapping from file and validates
        /// </summary>
        /// <returns>true if valid</returns>
        public bool ReadMappingFromFile()
        {
            // Puts every setting back to its default first, so settings the file leaves out do not
            // keep values from an earlier read on the same object.
            firstRowIsColumnHeadings = true;
            quoteDelimitedStrings = false;
            AccessTableName = null;
            ExcelSheetName = null;
            FileType = FileType.CommaSeparatedText;	// default is CSV
            MappingType = MappingType.ByPosition;     // default mapping is BY POSITION


            StreamReader r = new StreamReader(Filename);
            vals = new ArrayList();
            cols = new ArrayList();
            string line;

            // A line is a config line if it has "=", a column or crosswalk line if it has "->",
            // and an error otherwise. Lines are handled in file order, so MAPPINGTYPE must come
            // before the column lines, because each column line is parsed using the MappingType in
            // force when it is reached.
            while ((line = r.ReadLine()) != null)
            {

                // remove a comment
                if (line.IndexOf("#") > -1)
                    line = line.Substring(0, line.IndexOf("#"));
                // Everything after the first "#" is removed, so no setting, heading or value can
                // contain "#". Blank and comment-only lines are skipped.
                line = line.Trim();
                if (line.Equals("")) continue;

                // The "=" test comes first, so a line that has both "=" and "->" is treated as a
                // setting.
                if (line.IndexOf("=") > -1)
                {
                    // this is a config
                    string var = line.Substring(0, line.IndexOf("=")).Trim().ToUpper();
                    // Only the variable name is upper-cased. The value keeps its case, so sheet
                    // and table names are stored as written, while Y/N and type words are
                    // upper-cased where they are compared.
                    string val = line.Substring(line.IndexOf("=") + 1).Trim();

                    switch (var)
                    {
                        case FILETYPEVAR:
                            // this.fileType - CSV, EXCEL, or MSACCESS
                            switch (val.ToUpper())
                            {
                                case FILETYPEEXECL:
                                    FileType = FileType.Excel;
                                    break;
                                case FILETYPEACCESS:
                                    FileType = FileType.MSAccess;
                                    break;
                                case FILETYPECSV:
                                    FileType = FileType.CommaSeparatedText;
                                    break;
                                // An unknown file type is reported, and FileType keeps the value
                                // it already had (CSV by default, or an earlier FILETYPE line).
                                default:
                                    Logger.ShowError("Unknown file type: " + val);
                                    break;
                            }
                            break;
                        case QIMVERSIONVAR:
                            qimversion = val;
                            break;
                        case COLUMNHEADINGSVAR:
                            //firstRowIsHeadings - Y or N
                            firstRowIsColumnHeadings = (val.ToUpper().Equals("Y"));
                            break;
                        case EXCELSHEETVAR:
                            ExcelSheetName = val;
                            break;
                        case QUOTEDSTRINGSVAR:
                            quoteDelimitedStrings = (val.ToUpper().Equals("Y"));
                            break;
                        case ACCESSTABLEVAR:
                            AccessTableName = val;
                            break;
                        case MAPPINGTYPEVAR:
                            // map by position BY POSITION, or map by name BY NAME
                            MappingType = (val.ToUpper().Equals(MAPPINGTYPEBYNAME))
                                              ? MappingType.ByName
                                              : MappingType.ByPosition;
                            break;
                        case GROUPERVAR:
                            // GROUPER is recognised only to show this warning whatever its value.
                            // SaveMapping always writes a GROUPER line, so reading back a saved
                            // file shows the warning.
                            Logger.ShowWarning("Mapping file specifies that the 3M APR-DRG grouper should be used, but this version of WinQI does not support the 3M APR-DRG grouper.");
                            break;
                        default:
                            Logger.ShowError("Unrecognized variable in mapping file ignored: " + line);
                            break;
                    }
                    continue;
                }

                if (line.IndexOf("->") <= -1)
                {
                    Logger.ShowError("Unrecognized line in mapping file ignored: " + line);
                    continue;
                }

                // everything has a ->, so split to before & after
                string preString = line.Substring(0, line.IndexOf("->"));
                string postString = line.Substring(line.IndexOf("->") + 2);

                // A colon before the arrow marks a crosswalk entry. The split is at the first
                // colon, so "SEX : F" gives target column SEX and input value F.
                if (preString.IndexOf(":") > -1)
                {
                    // this is a val
                    ValEntry v = new ValEntry();
                    v.targetColumn = preString.Substring(0, preString.IndexOf(":")).Trim();
                    v.inputValue = preString.Substring(preString.IndexOf(":") + 1).Trim();
                    v.targetValue = postString.Trim();
                    // An empty input value becomes null, meaning this entry maps the column's
                    // missing (NULL) value. MergeValuesMapInWithDatabase matches it against NULL
                    // rows.
                    if (v.inputValue.Equals("")) v.inputValue = null;

                    int targetValue;
                    // Accepted targets are whole numbers from -1 to 255, plus 1099. For example, 2
                    // and -1 are kept, while -2, 300 and "A" are reported and dropped. SaveMapping
                    // labels -1 as exclude, 0 as missing and 1099 as retain value.
                    if (!int.TryParse(v.targetValue, out targetValue))
                        Logger.ShowError("Invalid mapping file crosswalk entry: " + v.inputValue + " -> " + v.targetValue + ". Target value must be a number.");
                    else if (targetValue < -1)
                        Logger.ShowError("Invalid mapping file crosswalk: " + v.inputValue + " -> " + v.targetValue + ". Target value must be -1 or higher.  Perhaps this is an old mapping file?");
                    else if (targetValue > 255 && targetValue != 1099)
                        Logger.ShowError("Invalid mapping file crosswalk entry: " + v.inputValue + " -> " + v.targetValue + ". Target value cannot exceed 255.  Perhaps this is an old mapping file?");
                    else vals.Add(v);
                }
                else
                {
                    // this is a col
                    ColEntry c = new ColEntry();
                    string s = preString.Trim();
                    // The mode in force at this point decides the parse. The same line "3 -> AGE"
                    // gives input column "3" under BY NAME, or position 3 under BY POSITION.
                    if (MappingType == MappingType.ByName)
                        c.inputColumn = s;
                    else
                    {
                        try
                        {
                            c.inputColPosition = Int32.Parse(s);
                        }
                        catch
                        {
                            // A position that is not an integer drops just this line, and parsing
                            // goes on with the next one.
                            Logger.ShowError("Error with mapping file; could not parse number: " + s);
                            continue;
                        }
                    }
                    c.targetColumn = postString.Trim();
                    // An empty target or the exact text "Not Used" (case-sensitive) marks the
                    // input column as unused. The entry is still stored, but
                    // MatchColumnMappingWithColumnsInDatabase skips it.
                    if (c.targetColumn.Equals("") || c.targetColumn.Equals("Not Used"))
                        c.targetColumn = null;
                    cols.Add(c);
                }
            }
            r.Close();
            // Only column lines count here: a file with settings and crosswalk entries but no
            // column lines is invalid.
            if (cols.Count == 0)
            {
                Logger.ShowError("No columns in mapping file ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// this only displays the mapping
        /// </summary>
        public void DebugShowMapping(ArrayList vals, ArrayList cols)
        {
            string s = "";
            foreach (ValEntry v in vals)
                s += "VALUE Col: " + v.targetColumn + ", Input: " + v.inputValue + ", Target: " + v.targetValue + "\n";

            foreach (ColEntry c in cols)
                s += "COLUMN # " + c.inputColPosition + ", Input: " + c.inputColumn + ", Target: " + c.targetColumn + "\n";
            MessageBox.Show(s);
        }

        /// <summary>
        /// matches columns in the mapping with the columns in the database
        /// </summary>
        public bool MatchColumnMappingWithColumnsInDatabase(SqlConnection conn)
        {

            Logger.Log("Running column mapper on a mapping defined " + MappingType);
            try
            {
                // Clears every target first, so staged columns that the mapping does not mention
                // end up unmapped and no earlier match survives.
                SqlCommand upd = new SqlCommand("UPDATE stage_columns SET target_column = null", conn);
                upd.ExecuteNonQuery();
                // The join on dataset_columns yields rows only when @target is a real dataset
                // column. An unknown target therefore updates nothing and is reported below as an
                // unmatched column.
                string statement = "UPDATE stage_columns SET target_column = dscols.target_column " +
                            " FROM stage_columns " +
                            " JOIN dataset_columns dscols ON dscols.target_column = @target ";
                SqlParameter targetParm = new SqlParameter("@target", SqlDbType.VarChar, 50);
                SqlParameter inputParm;

                // The WHERE clause and the second parameter depend on the mode: by heading (text,
                // up to 100) or by column number (smallint). One command is then reused for every
                // entry.
                if (MappingType==QUALANIX.MappingType.ByName)
                {
                    statement += "WHERE column_heading = @heading";
                    inputParm = new SqlParameter("@heading", SqlDbType.VarChar, 100);
                }
                else
                {
                    statement += "WHERE column_number = @colnum";
                    inputParm = new SqlParameter("@colnum", SqlDbType.SmallInt);
                }
                if (debug.showEveryQuery)
                    Logger.Log("Query = " + statement);
                upd = new SqlCommand(statement, conn);
                upd.Parameters.Add(targetParm);
                upd.Parameters.Add(inputParm); // column heading -or- number

                foreach (ColEntry e in cols)
                {
                    // Unused columns (null target) are skipped and stay null from the clearing
                    // step.
                    if (e.targetColumn == null) continue; // then it's a "do not use"
                    if (debug.showMappingDetails)
                        Logger.Log("Matching column " + e.inputColPosition + ":" + e.inputColumn + " -> " + e.targetColumn);
                    if (MappingType==QUALANIX.MappingType.ByName)
                        inputParm.Value = e.inputColumn;
                    else
                        inputParm.Value = e.inputColPosition;
                    if (e.targetColumn != null)
                        targetParm.Value = e.targetColumn;
                    else
                        targetParm.Value = DBNull.Value;
                    // The count is the number of staged rows that were set. Zero is only reported
                    // and the loop goes on.
                    int i = upd.ExecuteNonQuery();
                    if (i == 0)
                        Logger.ShowError("Error - could not match column " + inputParm.Value + " to " + targetParm.Value);
                    // More than one row means the heading or number is not unique in
                    // stage_columns. The method stops with false, and updates already made are not
                    // undone.
                    if (i > 1)
                    {
                        Logger.ShowError("Error " + i + " columns named " + inputParm.Value + " for " + targetParm.Value);
                        Logger.Log("Program cannot use this mapping file.");
                        return false;
                    }
                }
                return true;
            }
            catch (SqlException e)
            {
                Logger.ShowError(e);
                return false;
            }
        }

        /// <summary>
        /// Writes each crosswalk entry into stage_values. It updates the row for that column and
        /// input value if one exists, and otherwise inserts a new row with num_occurrences 0. It
        /// returns false if any target value fails to convert or a SqlException occurs, but entries
        /// already written stay written.
        /// </summary>
        public bool MergeValuesMapInWithDatabase(SqlConnection conn)
        {

            bool returnVal = true;

            try
            {

                SqlCommand updCmd;
                int count = 0;
                int count2 = 0;
                // SQL's "=" never matches NULL, so both sides are wrapped in ISNULL with the same
                // placeholder text. This lets an entry with a null input value match the staged
                // NULL value row.
                updCmd = new SqlCommand(
                        " UPDATE stage_values " +
                        " SET dataset_value_id = @dataset_value_id" +
                        " WHERE target_column = @target_column " +
                       " AND ISNULL(value, '-qinull-') = ISNULL(@value, '-qinull-')", conn);
                SqlParameter targetColumnParm = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
                SqlParameter valueParm = new SqlParameter("@value", SqlDbType.VarChar, 100);
                SqlParameter datasetValueIdParm = new SqlParameter("@dataset_value_id", SqlDbType.SmallInt);
                updCmd.Parameters.Add(targetColumnParm);
                updCmd.Parameters.Add(valueParm);
                updCmd.Parameters.Add(datasetValueIdParm);

                SqlCommand insCmd = new SqlCommand(
                        " INSERT INTO stage_values (target_column, value, num_occurrences, dataset_value_id) " +
                        " VALUES (@target_column, @value, 0, @dataset_value_id)", conn);
                SqlParameter targetColumnParm2 = new SqlParameter("@target_column", SqlDbType.VarChar, 50);
                SqlParameter valueParm2 = new SqlParameter("@value", SqlDbType.VarChar, 100);
                SqlParameter datasetValueIdParm2 = new SqlParameter("@dataset_value_id", SqlDbType.SmallInt);
                // The parameters are added in a different order from the SQL text. They are bound
                // by name, so the order does not matter.
                insCmd.Parameters.Add(datasetValueIdParm2);
                insCmd.Parameters.Add(targetColumnParm2);
                insCmd.Parameters.Add(valueParm2);


                foreach (ValEntry v in vals)
                {
                    targetColumnParm.Value = v.targetColumn;
                    // Null and empty input values are both sent as DBNull, matching the NULL row
                    // of that column.
                    if (v.inputValue == null || v.inputValue.Equals(""))
                        valueParm.Value = DBNull.Value; 
                    else
                        valueParm.Value = v.inputValue;
                    try
                    {
                        // The read already limited values to -1..255 or 1099, which all fit a
                        // smallint. The catch handles text that still fails to parse: the entry is
                        // skipped, and the method will return false.
                        datasetValueIdParm.Value = Convert.ToInt16(v.targetValue);
                    }
                    catch (FormatException fe)
                    {
                        Logger.ShowError("Parsing target column \"" + v.targetColumn + "\", Input: \"" + v.inputValue +
                                         "\", value id \"" + v.targetValue + "\"", fe);
                        returnVal = false;
                        continue;
                    }
                    // An update can match several rows but counts once. Only when no row matches
                    // is the insert run, reusing the values just bound to the update.
                    if (updCmd.ExecuteNonQuery() > 0)
                        count++;
                    else
                    {
                        count2++;
                        targetColumnParm2.Value = targetColumnParm.Value;
                        valueParm2.Value = valueParm.Value;
                        datasetValueIdParm2.Value = Convert.ToInt16(v.targetValue);
                        insCmd.ExecuteNonQuery();
                    }
                }
                Logger.Log("The saved crosswalk matched " + count + " values and inserted " + count2);
                return returnVal;
            }
            catch (SqlException e)
            {
                Logger.ShowError("Error saving mapping " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// saves the mapping in the database into a file,
        /// including the columns (targets and input)
        /// and values in the cross-walk
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="conn"></param>
        public void SaveMapping(string fn, SqlConnection conn)
        {
            // sanity check
            if (conn.State != ConnectionState.Open)
                conn.Open();

            // append is false, so an existing file is overwritten.
            StreamWriter r = new StreamWriter(fn, false);
            r.WriteLine("# Quality Indicators Mapping file");
            r.WriteLine("#");
            r.WriteLine("# Generated on " + DateTime.Now.ToString());
            r.WriteLine("#");
            r.WriteLine("# QUALITY INDICATORS VERSION " + global.ReleaseVersion);
            // The current version is always written, so a saved file passes the version check in
            // IsValidForFile.
            r.WriteLine("QIMVERSION = " + currentQIMVersion);
            r.Write("FILETYPE = ");
            // Each file type writes only its own settings. Access gets ACCESSTABLE but no
            // COLUMNHEADINGS. For the default case, the line after the "#" comment has neither "="
            // nor "->", so reading it back reports it as an unrecognized line.
            switch (FileType)
            {
                case FileType.Excel:
                    r.WriteLine(FILETYPEEXECL);
                    r.WriteLine("COLUMNHEADINGS = " + ((firstRowIsColumnHeadings) ? "Y" : "N"));
                    if (ExcelSheetName!=null)
                        r.WriteLine("EXCELSHEET = " + ExcelSheetName);
                    break;
                case FileType.CommaSeparatedText:
                    r.WriteLine(FILETYPECSV);
                    r.WriteLine("COLUMNHEADINGS = " + ((firstRowIsColumnHeadings) ? "Y" : "N"));
                    r.WriteLine("QUOTEDSTRINGS = " + ((quoteDelimitedStrings) ? "Y" : "N"));
                    break;
                case FileType.MSAccess:
                    r.WriteLine(FILETYPEACCESS);
                    r.WriteLine("ACCESSTABLE = " + AccessTableName);
                    break;
                default:
                    r.WriteLine("# FILETYPE = (MSACCESS, EXCEL, CSV)");
                    r.WriteLine("Error - I do not know what type of file this is");
                    break;
            }
            // MAPPINGTYPE is written before the column lines because the reader needs it set
            // before it parses them.
            r.Write("MAPPINGTYPE = ");
            r.WriteLine(MappingType == MappingType.ByName ? MAPPINGTYPEBYNAME : MAPPINGTYPEBYPOSITION);

            r.Write("GROUPER = ");
            r.WriteLine(Use3MGrouper ? GROUPER3M : GROUPERFILE);
            r.WriteLine("");
            r.WriteLine("");
            r.WriteLine("######################");
            r.WriteLine("# Variable Mapping");
            r.WriteLine("######################");
            r.WriteLine("");
            r.WriteLine("# Input Column -> Dataset Column");
            r.WriteLine("");
            SqlCommand selcol = new SqlCommand("SELECT column_number, column_heading, target_column " +
                                                                " FROM stage_columns order by column_number", conn);
            SqlDataReader rdr = selcol.ExecuteReader();
            // Inputs are padded for alignment: 30 characters for headings, 3 for column numbers.
            int len = (MappingType == MappingType.ByName) ? 30 : 3;
            while (rdr.Read())
            {
                // A NULL target is written as "Not Used", which the reader turns back into an
                // unused column.
                string target = (rdr.IsDBNull(2)) ? "Not Used" : rdr.GetString(2);
                int colnum = rdr.GetInt16(0);
                string colhead = (rdr.IsDBNull(1)) ? "" : rdr.GetString(1);
                string inputDesc = (MappingType == MappingType.ByName)
                                       ? colhead
                                       : colnum.ToString();
                string comment = "";
                // In BY POSITION mode with headings, the heading follows as a "#" comment for
                // readability. The reader strips it.
                if ((MappingType == MappingType.ByPosition) && firstRowIsColumnHeadings)
                    comment = "  #  " + colhead;
                r.WriteLine(inputDesc.PadRight(len, ' ') + " -> " + target.PadRight(30, ' ')+comment);
                    
            }
            rdr.Close();
            r.WriteLine("");
            r.WriteLine("");
            r.WriteLine("######################");
            r.WriteLine("# Crosswalk ");
            r.WriteLine("######################");
            r.WriteLine("");
            r.WriteLine("# Dataset column : Input Value -> Dataset Value");
            // The join on target_column keeps only values of columns that are currently mapped.
            // Rows are grouped by column and ordered by dataset value id.
            SqlCommand selval = 
                new SqlCommand(
                    " SELECT v.target_column, sc.column_heading, " +   
                    " v.value, v.dataset_value_id " +
                    " FROM stage_columns sc " +
                    " JOIN stage_values v ON sc.target_column = v.target_column " + 
                    " ORDER BY v.target_column, v.dataset_value_id", conn);
            rdr = selval.ExecuteReader();
            while (rdr.Read())
            {
                string colval = "";
                string comment = "";
                string inVal;
                string targetColumnName = rdr.GetString(0);
                int dsVal = rdr.GetInt16(3);
                // A NULL value is written with an empty input. For example, it gives "SEX :  ->
                // 0", which the reader turns back into a null input value.
                if (rdr.IsDBNull(2))
                    inVal = "";
                else
                    inVal = rdr.GetString(2);

                colval = targetColumnName + " : " + inVal + " -> " + dsVal;

                // Only the special ids get a label: -1, 0 and 1099. All other ids are written
                // without a comment.
                switch (dsVal)
                {
                    case -1:
                        comment += "# Exclude from dataset";
                        break;
                    case 0:
                        comment += "# Map to missing";
                        break;
                    case 1099:
                        comment += "# Retain Value";
                        break;

                }
                // The entry is left-aligned in 30 characters, and the "#" comment follows. For
                // example, "AGE : 999 -> 0" is padded and then followed by "# Map to missing".
                r.WriteLine("{0,-30}{1}", colval, comment);
            }
            rdr.Close();
            r.Close();
        }

        /// <summary>
        /// The data mapping as it stands in the database: "InputVars" lists the input columns
        /// (column_number, column_heading and the target_column they are mapped to, or null),
        /// "QIVars" the dataset columns they can be mapped to (target_column, is_required).
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> GetMapping()
        {
            var inputVars = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            var qiVars = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            SqlConnection conn = null;
            try
            {
                // Uses its own connection from the stored connection string, not a caller's
                // connection. It closes that connection in finally.
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();
                SqlCommand sel = new SqlCommand("SELECT column_number, column_heading, target_column FROM stage_columns ORDER BY column_number", conn);
                SqlDataReader rdr = sel.ExecuteReader();
                while (rdr.Read())
                {
                    // Each staged column becomes a dictionary. The heading and target are null
                    // when the database value is NULL.
                    inputVars.Add(new System.Collections.Generic.Dictionary<string, object> {
                        { "column_number", Convert.ToInt32(rdr.GetValue(0)) },
                        { "column_heading", rdr.IsDBNull(1) ? null : rdr.GetValue(1).ToString() },
                        { "target_column", rdr.IsDBNull(2) ? null : rdr.GetValue(2).ToString() } });
                }
                rdr.Close();
                sel = new SqlCommand("SELECT target_column, is_required FROM dataset_columns ORDER BY sort_order", conn);
                rdr = sel.ExecuteReader();
                while (rdr.Read())
                {
                    qiVars.Add(new System.Collections.Generic.Dictionary<string, object> {
                        { "target_column", rdr.GetValue(0).ToString() },
                        { "is_required", !rdr.IsDBNull(1) && rdr.GetValue(1).ToString().Trim().ToUpper() == "Y" } });
                }
                rdr.Close();
            }
            catch (SqlException e)
            {
                // After a SqlException the lists hold whatever was read before the failure,
                // possibly nothing, and are still returned.
                Logger.ShowError("Reading the data mapping", e);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            return new System.Collections.Generic.Dictionary<string, object> { { "InputVars", inputVars }, { "QIVars", qiVars } };
        }

        /// <summary>
        /// Saves a data mapping in the form GetMapping gives it: each input column (by
        /// column_number) gets the given target_column, or none when it is empty or not a dataset
        /// column. Columns left out of the list end up with no target.
        /// </summary>
        public bool SetMapping(System.Collections.Generic.List<Newtonsoft.Json.Linq.JToken> inputVars)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                conn.Open();
                // Clears every target first, so columns missing from inputVars, or skipped below,
                // end up with no target.
                SqlCommand upd = new SqlCommand("UPDATE stage_columns SET target_column = null", conn);
                upd.ExecuteNonQuery();
                // The subquery returns NULL when @target is not a dataset column. That column is
                // then set to NULL and not to the unknown name.
                upd = new SqlCommand("UPDATE stage_columns SET target_column = " +
                    " (SELECT dscols.target_column FROM dataset_columns dscols WHERE dscols.target_column = @target) " +
                    " WHERE column_number = @colnum", conn);
                SqlParameter targetParm = upd.Parameters.Add("@target", SqlDbType.VarChar, 50);
                SqlParameter colnumParm = upd.Parameters.Add("@colnum", SqlDbType.SmallInt);
                foreach (Newtonsoft.Json.Linq.JToken v in inputVars)
                {
                    Newtonsoft.Json.Linq.JToken colnum = v["column_number"];
                    string target = v["target_column"] == null ? null : v["target_column"].ToString();
                    // An entry without a column_number, or with an empty target, is skipped. Its
                    // column keeps the NULL from the clearing step.
                    if (colnum == null || colnum.Type == Newtonsoft.Json.Linq.JTokenType.Null || String.IsNullOrEmpty(target))
                        continue;
                    // A column_number that cannot convert to a short throws, and the catch returns
                    // false. Columns already updated by then keep their new targets.
                    colnumParm.Value = colnum.ToObject<short>();
                    targetParm.Value = target;
                    if (debug.showMappingDetails)
                        Logger.Log("Matching column " + colnumParm.Value + " -> " + target);
                    upd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.ShowError("Saving the data mapping", e);
                return false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        #region Nested type: ColEntry

        /// <summary>
        /// One column line. BY NAME fills inputColumn; BY POSITION fills inputColPosition, which
        /// stays -1 otherwise. A null targetColumn means the input column is not used.
        /// </summary>
        private class ColEntry
        {
            public string inputColumn;
            public int inputColPosition = -1;
            public string targetColumn;
        }

        #endregion

        #region Nested type: ValEntry

        /// <summary>
        /// One crosswalk line. A null inputValue stands for the column's NULL value. targetValue
        /// stays as text: it is range-checked during the read and converted to a smallint again
        /// during the merge.
        /// </summary>
        private class ValEntry
        {
            public string inputValue;
            public string targetColumn;
            public string targetValue;
        }

        #endregion

    }
}
