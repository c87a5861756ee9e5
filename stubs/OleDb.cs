// Stand-in for System.Data.OleDb (Mono's throws NotImplementedException; Jet/ACE are Windows-only): only
// the members QUALANIX calls. Excel files are read through ExcelDataReader, Access files through mdbtools.
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbException : DbException
    {
        public OleDbException(string message) : base(message)
        {
        }

        public OleDbException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// "Data Source=file" with "Extended Properties=Excel ...;HDR=YES|NO" (or an Excel file name) opens
    /// a workbook whose sheets are tables named "Sheet$"; any other file is opened as an Access file.
    /// The Provider is ignored.
    /// </summary>
    public class OleDbConnection : IDisposable
    {
        private List<string> tableNames;
        private ExcelBook book;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            State = ConnectionState.Closed;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get; private set; }

        internal string FileName { get; private set; }

        internal bool IsExcel { get; private set; }

        internal bool HeaderRow { get; private set; }

        public void Open()
        {
            Dictionary<string, string> keys = ParsePairs(ConnectionString);
            string file;
            if (!keys.TryGetValue("data source", out file) || file.Trim().Length == 0)
            {
                throw new OleDbException("The connection string names no Data Source.");
            }
            FileName = file.Trim();
            if (Path.DirectorySeparatorChar == '/')
            {
                FileName = FileName.Replace('\\', '/');
            }
            string extended;
            keys.TryGetValue("extended properties", out extended);
            extended = extended ?? "";
            string ext = Path.GetExtension(FileName).ToLowerInvariant();
            // A file is also taken as Excel by its extension alone; the Jet and ACE providers open
            // it as a workbook only when the Extended Properties name an Excel format.
            IsExcel = extended.IndexOf("excel", StringComparison.OrdinalIgnoreCase) >= 0
                || ext == ".xls" || ext == ".xlsx" || ext == ".xlsm" || ext == ".xlsb";
            string hdr;
            HeaderRow = !ParsePairs(extended).TryGetValue("hdr", out hdr) || !hdr.Trim().Equals("NO", StringComparison.OrdinalIgnoreCase);
            if (!File.Exists(FileName))
            {
                throw new OleDbException("Could not find file '" + FileName + "'.");
            }
            if (IsExcel)
            {
                book = new ExcelBook(FileName);
                tableNames = book.TableNames();
            }
            else
            {
                tableNames = new List<string>();
                foreach (string line in MdbTools.Run("mdb-tables", "-1", FileName).Split('\n'))
                {
                    if (line.Trim().Length > 0)
                    {
                        tableNames.Add(line.TrimEnd('\r'));
                    }
                }
            }
            State = ConnectionState.Open;
        }

        public void Close()
        {
            book = null;
            tableNames = null;
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// For OleDbSchemaGuid.Tables: one row per sheet or table (TABLE_NAME, TABLE_TYPE "TABLE").
        /// Restrictions are {catalog, schema, table name, table type}; null entries match all.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            CheckOpen();
            // Only the Tables schema is answered; the OLE DB provider also answers others, such as
            // OleDbSchemaGuid.Columns.
            if (schema != OleDbSchemaGuid.Tables)
            {
                throw new ArgumentException("Only OleDbSchemaGuid.Tables is supported.");
            }
            DataTable table = new DataTable("Tables");
            table.Columns.Add("TABLE_CATALOG", typeof(string));
            table.Columns.Add("TABLE_SCHEMA", typeof(string));
            table.Columns.Add("TABLE_NAME", typeof(string));
            table.Columns.Add("TABLE_TYPE", typeof(string));
            foreach (string name in tableNames)
            {
                // Catalog and schema restrictions, entries 0 and 1, are not checked here, while
                // the provider filters on them as well.
                if (restrictions != null && restrictions.Length > 2 && restrictions[2] is string && !name.Equals((string)restrictions[2], StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (restrictions != null && restrictions.Length > 3 && restrictions[3] is string && !"TABLE".Equals((string)restrictions[3], StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Every name is reported as TABLE in only four columns; the Jet and ACE providers
                // return further columns such as TABLE_GUID, DESCRIPTION, DATE_CREATED and
                // DATE_MODIFIED, and give views and system tables other types.
                table.Rows.Add(DBNull.Value, DBNull.Value, name, "TABLE");
            }
            return table;
        }

        internal void CheckOpen()
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
        }

        /// <summary>The table's real name, matched without regard to case (and, for Excel, quotes and '$').</summary>
        internal string FindTable(string name)
        {
            string wanted = IsExcel ? ExcelBook.SheetName(name) : name;
            foreach (string table in tableNames)
            {
                if ((IsExcel ? ExcelBook.SheetName(table) : table).Equals(wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return table;
                }
            }
            throw new OleDbException("The database engine could not find the object '" + name + "'. Make sure the object exists and that you spell its name and the path name correctly.");
        }

        internal ExcelBook Book
        {
            get { return book; }
        }

        /// <summary>Splits "a=1;b=\"x;y\"" into lower-case keys and values; a part without '=' is skipped.</summary>
        internal static Dictionary<string, string> ParsePairs(string text)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            StringBuilder part = new StringBuilder();
            char quote = '\0';
            foreach (char c in (text ?? "") + ";")
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    else
                    {
                        part.Append(c);
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == ';')
                {
                    string s = part.ToString();
                    int eq = s.IndexOf('=');
                    if (eq > 0)
                    {
                        pairs[s.Substring(0, eq).Trim().ToLowerInvariant()] = s.Substring(eq + 1).Trim();
                    }
                    part.Length = 0;
                }
                else
                {
                    part.Append(c);
                }
            }
            return pairs;
        }
    }

    /// <summary>Runs "SELECT * FROM [table]" and "SELECT count(*) FROM [table]".</summary>
    public class OleDbCommand : IDisposable
    {
        private static readonly Regex Select = new Regex(@"^\s*select\s+(\*|count\s*\(\s*\*\s*\))\s+from\s+(?:\[((?:[^\]]|\]\])*)\]|([^\s;]+))\s*;?\s*$",
            RegexOptions.IgnoreCase);

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbDataReader ExecuteReader()
        {
            bool count;
            string table = Parse(out count);
            if (count)
            {
                return new OleDbDataReader(new[] { "Expr1000" }, new[] { "DBTYPE_I4" }, Single(CountRows(table)));
            }
            if (Connection.IsExcel)
            {
                ExcelTable sheet = Connection.Book.Table(table, Connection.HeaderRow);
                return new OleDbDataReader(sheet.Names, sheet.Types, sheet.Rows.GetEnumerator());
            }
            IEnumerator<object[]> rows = MdbTools.Export(Connection.FileName, table).GetEnumerator();
            if (!rows.MoveNext())
            {
                throw new OleDbException("mdb-export gave no header for table '" + table + "'.");
            }
            string[] names = new string[rows.Current.Length];
            string[] types = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = rows.Current[i].ToString();
                // Every Access column is text, and each value a string or DBNull; the ACE provider
                // returns each column in its own type, such as Int32, Double or DateTime, with the
                // matching DBTYPE name.
                types[i] = "DBTYPE_WVARCHAR";
            }
            return new OleDbDataReader(names, types, rows);
        }

        /// <summary>The count for count(*) (an int), else the first value of the first row (null if none).</summary>
        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        public void Dispose()
        {
        }

        private string Parse(out bool count)
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }
            Connection.CheckOpen();
            Match m = Select.Match(CommandText ?? "");
            if (!m.Success)
            {
                throw new OleDbException("Only SELECT * and SELECT count(*) FROM [table] are supported: " + CommandText);
            }
            count = m.Groups[1].Value != "*";
            string name = m.Groups[2].Success ? m.Groups[2].Value.Replace("]]", "]") : m.Groups[3].Value;
            return Connection.FindTable(name);
        }

        private int CountRows(string table)
        {
            if (Connection.IsExcel)
            {
                return Connection.Book.Table(table, Connection.HeaderRow).Rows.Count;
            }
            return int.Parse(MdbTools.Run("mdb-count", Connection.FileName, table).Trim(), CultureInfo.InvariantCulture);
        }

        private static IEnumerator<object[]> Single(object value)
        {
            yield return new[] { value };
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly string[] names;
        private readonly string[] types;
        private IEnumerator<object[]> rows;
        private object[] current;

        internal OleDbDataReader(string[] names, string[] types, IEnumerator<object[]> rows)
        {
            this.names = names;
            this.types = types;
            this.rows = rows;
        }

        public int FieldCount
        {
            get { return names.Length; }
        }

        public bool IsClosed
        {
            get { return rows == null; }
        }

        public object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public bool Read()
        {
            if (rows == null)
            {
                throw new InvalidOperationException("The reader is closed.");
            }
            current = rows.MoveNext() ? rows.Current : null;
            return current != null;
        }

        public object GetValue(int ordinal)
        {
            if (current == null)
            {
                throw new InvalidOperationException("No current row.");
            }
            if (ordinal < 0 || ordinal >= names.Length)
            {
                throw new IndexOutOfRangeException("Column " + ordinal);
            }
            return ordinal < current.Length && current[ordinal] != null ? current[ordinal] : DBNull.Value;
        }

        public bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public string GetName(int ordinal)
        {
            return names[ordinal];
        }

        public int GetOrdinal(string name)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        /// <summary>The OLE DB type name, e.g. DBTYPE_WVARCHAR, DBTYPE_R8, DBTYPE_DATE.</summary>
        public string GetDataTypeName(int ordinal)
        {
            return types[ordinal];
        }

        public void Close()
        {
            if (rows != null)
            {
                rows.Dispose();
                rows = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    internal class ExcelTable
    {
        public string[] Names;
        public string[] Types;
        public List<object[]> Rows;
    }

    /// <summary>A workbook read whole through ExcelDataReader, typed as Jet does with IMEX=1.</summary>
    internal class ExcelBook
    {
        private readonly List<string> sheets = new List<string>();
        private readonly List<List<object[]>> cells = new List<List<object[]>>();

        public ExcelBook(string fileName)
        {
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (ExcelDataReader.IExcelDataReader reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        List<object[]> rows = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = reader.GetValue(i);
                            }
                            rows.Add(row);
                        }
                        while (rows.Count > 0 && Array.TrueForAll(rows[rows.Count - 1], v => v == null || v.ToString().Length == 0))
                        {
                            rows.RemoveAt(rows.Count - 1);
                        }
                        sheets.Add(reader.Name);
                        cells.Add(rows);
                    }
                    while (reader.NextResult());
                }
            }
            catch (IOException e)
            {
                throw new OleDbException(e.Message, e);
            }
            catch (Exception e)
            {
                throw new OleDbException("External table is not in the expected format. " + e.Message, e);
            }
        }

        /// <summary>Sheet names as Jet lists them: "Sheet1$", quoted when not a plain name ('My Sheet$').</summary>
        public List<string> TableNames()
        {
            List<string> names = new List<string>();
            foreach (string sheet in sheets)
            {
                names.Add(Regex.IsMatch(sheet, @"^\w+$") ? sheet + "$" : "'" + sheet + "$'");
            }
            return names;
        }

        public static string SheetName(string tableName)
        {
            string name = tableName.Trim();
            if (name.Length > 1 && name.StartsWith("'") && name.EndsWith("'"))
            {
                name = name.Substring(1, name.Length - 2);
            }
            return name.EndsWith("$") ? name.Substring(0, name.Length - 1) : name;
        }

        /// <summary>
        /// The sheet as a table. With a header row the first row names the columns (F1, F2... otherwise).
        /// A column whose values are all numbers, dates or booleans keeps that type; any other column is
        /// text, with its numbers and dates turned into text.
        /// </summary>
        public ExcelTable Table(string tableName, bool headerRow)
        {
            List<object[]> rows = cells[sheets.FindIndex(s => s.Equals(SheetName(tableName), StringComparison.OrdinalIgnoreCase))];
            int width = 0;
            foreach (object[] row in rows)
            {
                width = Math.Max(width, row.Length);
            }
            ExcelTable table = new ExcelTable();
            table.Names = new string[width];
            table.Types = new string[width];
            table.Rows = new List<object[]>();
            for (int r = headerRow ? 1 : 0; r < rows.Count; r++)
            {
                object[] row = new object[width];
                Array.Copy(rows[r], row, rows[r].Length);
                table.Rows.Add(row);
            }
            for (int c = 0; c < width; c++)
            {
                object head = headerRow && rows.Count > 0 && c < rows[0].Length ? rows[0][c] : null;
                table.Names[c] = head != null && head.ToString().Length > 0 ? head.ToString() : "F" + (c + 1);
                string type = null;
                // Every row is scanned; Jet looks only at the first TypeGuessRows rows, eight by
                // default, when it guesses a column's type, and with IMEX=1 turns a mixed column
                // into text.
                foreach (object[] row in table.Rows)
                {
                    if (row[c] == null)
                    {
                        continue;
                    }
                    if (row[c] is double || row[c] is int || row[c] is long || row[c] is decimal || row[c] is float)
                    {
                        row[c] = Convert.ToDouble(row[c], CultureInfo.InvariantCulture);
                    }
                    string t = TypeName(row[c]);
                    type = type == null || type == t ? t : "DBTYPE_WVARCHAR";
                }
                table.Types[c] = type ?? "DBTYPE_WVARCHAR";
                if (table.Types[c] == "DBTYPE_WVARCHAR")
                {
                    foreach (object[] row in table.Rows)
                    {
                        row[c] = row[c] == null ? null : Text(row[c]);
                    }
                }
            }
            return table;
        }

        private static string TypeName(object value)
        {
            if (value is double)
            {
                return "DBTYPE_R8";
            }
            if (value is DateTime)
            {
                return "DBTYPE_DATE";
            }
            if (value is bool)
            {
                return "DBTYPE_BOOL";
            }
            return "DBTYPE_WVARCHAR";
        }

        private static string Text(object value)
        {
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "M/d/yyyy" : "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Runs Debian's mdbtools (mdb-tables, mdb-export, mdb-count) as processes.</summary>
    internal static class MdbTools
    {
        public static string Run(string tool, params string[] args)
        {
            StringBuilder errors;
            using (Process p = Start(tool, out errors, args))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new OleDbException(tool + " failed (" + p.ExitCode + "): " + Text(errors, output));
                }
                return output;
            }
        }

        /// <summary>
        /// The table as CSV records from mdb-export: the header first, then each row. A quoted value
        /// is text; an empty unquoted value is NULL.
        /// </summary>
        public static IEnumerable<object[]> Export(string file, string table)
        {
            StringBuilder errors;
            // With binary data stripped, OLE object and other binary fields carry no data, where
            // the ACE provider returns them as byte[]; dates and times arrive as text in the
            // formats given here.
            Process p = Start("mdb-export", out errors, "-D", "%m/%d/%Y", "-T", "%m/%d/%Y %H:%M:%S", "-b", "strip", file, table);
            try
            {
                foreach (object[] record in Records(p.StandardOutput))
                {
                    yield return record;
                }
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new OleDbException("mdb-export failed (" + p.ExitCode + "): " + Text(errors, ""));
                }
            }
            finally
            {
                if (!p.HasExited)
                {
                    p.Kill();
                }
                p.Dispose();
            }
        }

        public static IEnumerable<object[]> Records(TextReader reader)
        {
            List<object> record = new List<object>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool inQuotes = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                char ch = (char)c;
                if (inQuotes)
                {
                    if (ch != '"')
                    {
                        field.Append(ch);
                    }
                    else if (reader.Peek() == '"')
                    {
                        field.Append((char)reader.Read());
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else if (ch == '"')
                {
                    inQuotes = true;
                    quoted = true;
                }
                else if (ch == ',' || ch == '\n')
                {
                    record.Add(quoted || field.Length > 0 ? (object)field.ToString() : DBNull.Value);
                    field.Length = 0;
                    quoted = false;
                    if (ch == '\n')
                    {
                        yield return record.ToArray();
                        record.Clear();
                    }
                }
                else if (ch != '\r')
                {
                    field.Append(ch);
                }
            }
            if (record.Count > 0 || field.Length > 0 || quoted)
            {
                record.Add(quoted || field.Length > 0 ? (object)field.ToString() : DBNull.Value);
                yield return record.ToArray();
            }
        }

        private static Process Start(string tool, out StringBuilder errors, params string[] args)
        {
            StringBuilder line = new StringBuilder();
            foreach (string arg in args)
            {
                line.Append(line.Length > 0 ? " " : "").Append('"').Append(arg.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
            }
            ProcessStartInfo info = new ProcessStartInfo(tool, line.ToString());
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            info.CreateNoWindow = true;
            Process p = new Process();
            p.StartInfo = info;
            StringBuilder collected = new StringBuilder();
            p.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    lock (collected)
                    {
                        collected.AppendLine(e.Data);
                    }
                }
            };
            errors = collected;
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                p.Dispose();
                throw new OleDbException("Cannot run " + tool + " (Debian package mdbtools): " + e.Message, e);
            }
            p.BeginErrorReadLine();
            return p;
        }

        private static string Text(StringBuilder errors, string output)
        {
            string text;
            lock (errors)
            {
                text = errors.ToString();
            }
            return (text.Trim().Length > 0 ? text : output).Trim();
        }
    }
}
