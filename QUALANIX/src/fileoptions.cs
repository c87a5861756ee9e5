/*
 * Holds the settings for reading an input file in static fields shared across the program, and
 * converts between a text mapping file and the stage_columns and stage_values tables. ReadMapping
 * parses the mapping file into column and value entries and sets the options from its key = value
 * lines. It then empties both tables and refills them. SaveMapping works the other way: it writes
 * the current options, then reads both tables back into the same line format. WriteFileFromQuery
 * writes any query result as comma-joined lines under a header. Because all state is static, each
 * call reads or overwrites whatever the previous call left.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace QUALANIX
{
	/// <summary>
	/// Stores options for handling unusual input files
	/// </summary>
	public class FileOptions
	{
		/// <summary>
		/// Set from the filename extension by SetFileType or from the FILETYPE line by ReadMapping;
		/// both the column insert in ReadMapping and the output of SaveMapping branch on it.
		/// </summary>
		public static FileType fileType;
		public static string filename = null;

		/// <summary>
		/// These defaults match the values ReadMapping resets to before parsing, so a mapping file
		/// that omits a key leaves the default in place.
		/// </summary>
		public static bool firstRowIsColumnHeadings = true;
		public static bool quoteDelimitedStrings = false;
		public static string AccessTableName = null;
		public static string ExcelSheetName = null;

		public static bool FileIsReadable = true;
		public static bool DataMappingIsPredefined = false;

		public static bool UseMappingAndSkipToLoad = false;

		public static string WorkingDirectory = @"C:\QUALANIX_TestFiles";
		public static string MappingFilename = null;

		/// <summary>
		/// The extension test ignores case, and any other name falls through to CommaSeparatedText,
		/// e.g. "data.txt" or "book.xlsx"; a null filename leaves fileType unchanged.
		/// </summary>
		public static void SetFileType()
		{
			if(filename==null) return;
			if(filename.ToLower().EndsWith(".mdb"))
			{
				fileType=FileType.MSAccess;
				return;
			}
			if(filename.ToLower().EndsWith(".xls"))
			{
				fileType=FileType.Excel;
				return;
			}
			fileType=FileType.CommaSeparatedText;
		}

		/// <summary>
		/// One "inputCol -&gt; targetCol" line; a null targetColumn marks an input column that is
		/// not used.
		/// </summary>
		private class ColEntry
		{
			public string inputColumn;
			public string targetColumn;
		}

		/// <summary>
		/// One "targetCol : inputVal -&gt; targetVal" line; a null inputValue marks the default
		/// entry for that column.
		/// </summary>
		private class ValEntry
		{
			public string targetColumn;
			public string inputValue;
			public string targetValue;
		}

		/// <summary>
		/// The options are reset first, the whole file is read before the database is touched, and
		/// the tables are cleared only if at least one column line was found.
		/// </summary>
		public static void  ReadMapping(string fn, SqlConnection conn)
		{
			StreamReader inf;
			firstRowIsColumnHeadings = true;
			quoteDelimitedStrings = false;
			AccessTableName = null;
			ExcelSheetName = null;
			fileType = FileType.CommaSeparatedText;

			string line;
			// First, load it into memory
			inf = new StreamReader(fn);
			ArrayList valEntries = new ArrayList();
			ArrayList colEntries = new ArrayList();
			while((line = inf.ReadLine())!=null)
			{				
				// Ignore comments
				if(line.IndexOf("#")>-1)
				{
					// trim off comment at end
					line = line.Substring(0,line.IndexOf("#"));
				}
				// After the cut at "#", a line such as "FILETYPE = EXCEL # note" becomes "FILETYPE
				// = EXCEL", and comment-only or blank lines are skipped.
				line = line.Trim();
				if(line.Equals(""))
					continue;
				// "=" is tested before "->", so a line holding both is read as a setting; it
				// splits at the first "=", keys ignore case, and unknown keys are dropped without
				// a message.
				if(line.IndexOf("=")>-1)
				{
					string beforeEquals= line.Substring(0,line.IndexOf("=")).Trim();
					string afterEquals = line.Substring(line.IndexOf("=")+1).Trim();
					switch(beforeEquals.ToUpper())
					{
						case "FILETYPE":
							switch(afterEquals.ToUpper())
							{
								case "EXCEL": fileType = FileType.Excel; break;
								case "MSACCESS": fileType = FileType.MSAccess; break;
								case "CSV": fileType = FileType.CommaSeparatedText; break;
								default: @global.Logger.ShowError("Unknown file type: "+afterEquals); break;
							}
							break;
						// The version line is accepted and its value discarded.
						case "QIMVERSION": break;
						// Only "Y" in any case turns this on; any other value, including "yes",
						// turns it off.
						case "COLUMNHEADINGS": firstRowIsColumnHeadings = afterEquals.ToUpper().Equals("Y"); break;
						case "EXCELSHEET": ExcelSheetName = afterEquals; break;
						case "QUOTEDSTRINGS": quoteDelimitedStrings = afterEquals.ToUpper().Equals("Y"); break;
						case "ACCESSTABLE": AccessTableName = afterEquals; break;
					}
				}
				else if(line.IndexOf("->")>-1)
				{
					string beforeArrow = line.Substring(0,line.IndexOf("->"));
					string afterArrow = line.Substring(line.IndexOf("->")+2);
					// Splits at the first "->" and then the first ":"; "AGE : 99 -> -1" gives
					// column "AGE", input "99", target "-1", while "AGE : -> -1" gives a null
					// input.
					if(beforeArrow.IndexOf(":")>-1)
					{
						// This is a value mapping -- targetCol : inputVal  -> targetVal
						ValEntry v = new ValEntry();
						v.targetColumn = beforeArrow.Substring(0,beforeArrow.IndexOf(":")).Trim();  
						v.inputValue = beforeArrow.Substring(beforeArrow.IndexOf(":")+1).Trim();
						v.targetValue = afterArrow.Trim();
						if(v.inputValue.Equals(""))	
						{
							v.inputValue = null;  // this is a "default" value
						}
						valEntries.Add(v);
					} 
					else
					{
						// This is a column -- inputCol -> targetCol
						// It will be used to initialize the STAGE_COLUMNS table
						ColEntry c = new ColEntry();
						c.inputColumn = beforeArrow.Trim();
						c.targetColumn = afterArrow.Trim();
						// The "Not Used" match is case-sensitive and is the text SaveMapping
						// writes for a NULL target, so a saved file reads back with null targets.
						if(c.targetColumn.Equals("") || c.targetColumn.Equals("Not Used"))
						{
							// This is not in use -- so it goes right to the SKIP column
							c.targetColumn = null;
						}
						colEntries.Add(c);
					}
				}
				else
				{
					@global.Logger.ShowError("Unrecognized line in mapping file ignored: "+line);
				}
			}
			inf.Close();

			string newLine="";
			foreach(ValEntry v in valEntries)
				newLine+= "VALUE Col: "+v.targetColumn+", Input: "+v.inputValue+", Target: "+v.targetValue+"\n";
			foreach(ColEntry c in colEntries)
				newLine+= "COLUMN Input: "+c.inputColumn+", Target: "+c.targetColumn+"\n";

			// Returning here leaves the stage tables as they were, although the options parsed
			// above stay set.
			if(colEntries.Count==0)
			{
				@global.Logger.ShowError("No columns in mapping file ");
				return;
			}


			// Next, clear the database and save the results into the tables

			if(conn.State != ConnectionState.Open) conn.Open();

			// Both tables are emptied before inserting, so the file replaces their content rather
			// than adding to it.
			SqlCommand cmd = new SqlCommand("DELETE stage_values",conn);
			cmd.ExecuteNonQuery();
			cmd = new SqlCommand("DELETE stage_columns",conn);
			cmd.ExecuteNonQuery();

			String stmt;
			stmt = " INSERT INTO stage_columns "+
				" (column_number, column_heading, target_column)"+
				" VALUES(@column_number, @column_heading, @target_column)";
			cmd = new SqlCommand(stmt,conn);
			SqlParameter pColNum = new SqlParameter("@column_number",SqlDbType.Int);
			SqlParameter pColHead = new SqlParameter("@column_heading",SqlDbType.NVarChar,100);
			SqlParameter pColDest = new SqlParameter("@target_column",SqlDbType.NVarChar,30);
			cmd.Parameters.Add(pColNum);
			cmd.Parameters.Add(pColHead);
			cmd.Parameters.Add(pColDest);
			int colnum=0;
			foreach(ColEntry c in colEntries)
			{
				colnum++;
				// For Access the input column is a field name, stored as the heading, and its
				// position among the column lines (1, 2, 3...) becomes the number.
				if(FileOptions.fileType==FileType.MSAccess)
				{
					// There is no column order in this case, so use a running number
					pColDest.Value = c.targetColumn;
					pColNum.Value = colnum;  // Do not use DBNull
					pColHead.Value = c.inputColumn; 
				}
				else
				{
					// Write in order
					if(c.targetColumn!=null)
						pColDest.Value = c.targetColumn;
					else
						pColDest.Value = DBNull.Value;
					// Here the input column must be a number within Int16 range, e.g. "3 -> AGE"
					// stores column 3; other text makes Convert.ToInt16 throw and stops the load
					// partway.
					pColNum.Value = Convert.ToInt16(c.inputColumn);
					pColHead.Value = "n/a";
				}
				cmd.ExecuteNonQuery();
			}
			stmt = " INSERT INTO stage_values "+
				" (target_column, value, dataset_value_id)"+
				" VALUES (@target_column, @value, @dataset_value_id) ";
			cmd =new SqlCommand(stmt,conn);
			cmd.Parameters.Clear();
			SqlParameter pTargCol = new SqlParameter("@target_column",SqlDbType.NVarChar,50);
			SqlParameter pInpVal = new SqlParameter("@value",SqlDbType.NVarChar,100);
			SqlParameter pTargVal = new SqlParameter("@dataset_value_id",SqlDbType.Int);
			cmd.Parameters.Add(pTargCol);
			cmd.Parameters.Add(pInpVal);
			cmd.Parameters.Add(pTargVal);
			foreach(ValEntry v in valEntries)
			{
				pTargCol.Value = v.targetColumn;
				// The default entry is stored with a NULL value.
				if(v.inputValue==null || v.inputValue.Equals(""))
				{
					pInpVal.Value = System.DBNull.Value;
				}
				else
				{
					pInpVal.Value = v.inputValue;
				}
				// The target must parse as an Int16, e.g. "-1"; otherwise Convert.ToInt16 throws
				// after earlier rows were already inserted.
				pTargVal.Value = Convert.ToInt16(v.targetValue);
				cmd.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// The options come from the static fields, not the database, so they must be set before
		/// calling; any existing file is overwritten.
		/// </summary>
		public static void  SaveMapping(string fn, SqlConnection conn)
		{
			if(conn.State != ConnectionState.Open) conn.Open();
			StreamWriter outf = new StreamWriter(fn,false);
			outf.WriteLine("# Quality Indicators Mapping file");
			outf.WriteLine("#");
			outf.WriteLine("# Generated on "+System.DateTime.Now.ToString());
			outf.WriteLine("#");
			outf.WriteLine("QIMVERSION = 1.0");
			outf.Write("FILETYPE = ");
	
			// Each type writes only the keys ReadMapping reads for it; the default case writes a
			// line with neither "=" nor "->", which ReadMapping reports as unrecognized.
			switch(fileType)
			{
				case FileType.Excel:
					outf.WriteLine("EXCEL");
					outf.WriteLine("COLUMNHEADINGS = "+(firstRowIsColumnHeadings ? "Y" : "N"));
					if(ExcelSheetName!=null)
						outf.WriteLine("EXCELSHEET = "+ExcelSheetName);
					break;
				case FileType.CommaSeparatedText:
					outf.WriteLine("CSV");
					outf.WriteLine("COLUMNHEADINGS = "+(firstRowIsColumnHeadings ? "Y" : "N"));
					outf.WriteLine("QUOTEDSTRINGS = "+(quoteDelimitedStrings ? "Y" : "N"));
					break;
				case FileType.MSAccess:
					outf.WriteLine("MSACCESS");
					outf.WriteLine("ACCESSTABLE = "+AccessTableName);
					break;
				default:
					outf.WriteLine("# FILETYPE = (MSACCESS, EXCEL, CSV)");
					outf.WriteLine("Error - I do not know what type of file this is");
					break;
			}

			outf.WriteLine("");
			outf.WriteLine("");
			outf.WriteLine("######################");
			outf.WriteLine("# Variable Mapping");
			outf.WriteLine("######################");
			outf.WriteLine("");
			outf.WriteLine("# Input Column -> Dataset Column");
			outf.WriteLine("");
			String stmt = "SELECT column_number, column_heading, target_column "+
				" FROM stage_columns order by column_number";
			SqlCommand cmd = new SqlCommand(stmt,conn);
			SqlDataReader r = cmd.ExecuteReader();
			String targCol;
			while(r.Read())
			{
				// A NULL target is written as "Not Used", which ReadMapping turns back into null.
				if(r.IsDBNull(2))
				{
					targCol = "Not Used";
				}
				else
				{
					targCol = r.GetString(2);
				}


				// Excel and CSV write the column number; with headings, the heading is added after
				// the line padded to 40 characters as a "#" comment, which ReadMapping strips.
				// Access writes the heading as the input column name.
				if(fileType==FileType.Excel || fileType == FileType.CommaSeparatedText)
				{
					if(firstRowIsColumnHeadings==false)
					{
						outf.WriteLine(r.GetSqlInt16(0)+" -> "+targCol);
					}
					else
					{
						outf.WriteLine(" {0,-40}{1}",r.GetSqlInt16(0)+" -> "+targCol,
							" # "+(r.IsDBNull(1) ? "none" : r.GetString(1)));
					}
				}
				else
				{
					outf.WriteLine(r.GetString(1)+" -> "+targCol);
				}
			}
			r.Close();

			outf.WriteLine("");
			outf.WriteLine("");
			outf.WriteLine("######################");
			outf.WriteLine("# Crosswalk ");
			outf.WriteLine("######################");
			outf.WriteLine("");
			outf.WriteLine("# Dataset column : Input Value -> Dataset Value");
			// With this inner join, value rows whose target_column matches no stage_columns row
			// are not written, and a value line is written once for each matching column row.
			stmt = " SELECT v.target_column, sc.column_heading, "+
				" v.value, v.dataset_value_id "+
				" FROM stage_columns sc "+
				" JOIN stage_values v ON sc.target_column = v.target_column "+
				" ORDER BY v.target_column, v.dataset_value_id";
			cmd = new SqlCommand(stmt,conn);
			r = cmd.ExecuteReader();
			string line; string comment; 
			string inVal;
			string targCol2;
			int targVal;
			while(r.Read())
			{
				line="";
				comment="";
				targCol2 = r.GetString(0);
				targVal = r.GetInt16(3);
				// A NULL value leaves nothing between ":" and "->", which ReadMapping reads back
				// as the default entry.
				if(r.IsDBNull(2))
				{
					inVal = "";
				}
				else
				{
					inVal = r.GetString(2);
				}
				line = targCol2+" : "+inVal+" -> "+targVal;
				// Do Not store the Constants -- (exclude, ignore, default value)
				// instead, follow convention as below
				switch(targVal)
				{
					case -1: 
						comment+="# Map to missing";
						break;

					case -2: 
						comment+="# Retain Value";
						break;

					case -3: 
						comment+="# Exclude from dataset";
						break;
				}

				outf.WriteLine("{0,-30}{1}",line,comment);
			}
			r.Close();
			outf.Close();
		}

		/// <summary>
		/// Returns true only when at least one row was written; with zero rows the file still holds
		/// the header line. The connection is closed in the finally block on every exit, and
		/// exceptions other than the two caught ones propagate after it runs.
		/// </summary>
		public static bool WriteFileFromQuery(SqlConnection conn, string query, string header, string filename)
		{
			StreamWriter outf = null;
			SqlCommand cmd = null;
			SqlDataReader r = null;
			try
			{
				if(conn.State!=ConnectionState.Open) conn.Open();
				outf = new StreamWriter(filename,false);
				outf.WriteLine(header);
				cmd = new SqlCommand(query,conn);
				r = cmd.ExecuteReader();
				long rcount =0; int i;
				string line;
				while(r.Read())
				{
					line="";
					// Fields are joined by commas with NULL as an empty field, e.g. (5, NULL, "x")
					// gives "5,,x".
					if(!r.IsDBNull(0))
					{
						line+=r[0].ToString();
					}
					for(i =1; i< r.FieldCount;i++)
					{
						if(r.IsDBNull(i))
						{
							line+=",";
						}
						else
						{
							line+=","+ r[i].ToString();
						}		
					}
					outf.WriteLine(line);
					rcount++;
				}
				// Closing here flushes the file before the result is logged, and clearing outf
				// keeps the finally block from closing it again.
				if(outf!=null) outf.Close(); outf=null;
				if(rcount==0) 
				{
					@global.Logger.Log("No rows to write to file "+filename);
					return false;
				}
				else
				{
					@global.Logger.Log("Saved "+rcount+" records to '"+filename+"'");
					return true;
				}
			}
			catch(SqlException sqlE)
			{
				// The closes here are repeated in the finally block, where the state and null
				// checks keep them harmless.
				@global.Logger.Log("Failed to save file.  (see log)");
				if(conn!=null && conn.State == ConnectionState.Open) 
					conn.Close();
				if(outf!=null) 
					outf.Close();
				@global.Logger.ShowError(sqlE);
				return false;
			}
			catch(System.IO.IOException eIO)
			{
				@global.Logger.ShowError(eIO);
				return false;
			}
			finally
			{
				if(conn!=null && conn.State == ConnectionState.Open) 
					conn.Close();
				if(outf!=null) 
					outf.Close();
			}
		}
	}
}
