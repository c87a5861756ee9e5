// Stand-in for Microsoft.Office.Interop.Excel (Excel, a host program not present here): only the
// members QUALANIX calls. Workbooks are built and saved as .xlsx files through ClosedXML.
using System;
using System.Collections.Generic;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    public enum XlVAlign
    {
        xlVAlignBottom = -4107,
        xlVAlignCenter = -4108,
        xlVAlignTop = -4160
    }

    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();

        public Application()
        {
            DisplayAlerts = true;
        }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        public bool DisplayAlerts { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// The version of ClosedXML, which does the work here (it is no Excel version).
        /// </summary>
        public string Version
        {
            get { return typeof(XLWorkbook).Assembly.GetName().Version.ToString(); }
        }

        public void Quit()
        {
            // Open workbooks are closed without saving and without any prompt, whatever
            // DisplayAlerts says; Excel, with DisplayAlerts true, asks about unsaved workbooks
            // before it quits.
            foreach (Workbook workbook in workbooks.Open.ToArray())
            {
                workbook.Close();
            }
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Open = new List<Workbook>();

        public Workbook Add(object Template = null)
        {
            // Template is ignored: each new workbook has one empty sheet named Sheet1, while Excel
            // can base a workbook on a template file and creates as many sheets as its options
            // set.
            Workbook workbook = new Workbook(this);
            Open.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        private XLWorkbook book;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            book = new XLWorkbook();
            ActiveSheet = new Worksheet(book.AddWorksheet("Sheet1"));
        }

        public Worksheet ActiveSheet { get; private set; }

        /// <summary>
        /// Saves as .xlsx (the only format written); the other arguments are accepted and unused.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null,
            object Local = null)
        {
            if (book == null)
            {
                throw new InvalidOperationException("The workbook is closed.");
            }
            book.SaveAs((string)Filename);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // Only SaveChanges true together with a file name saves here, and in every other case
            // changes are dropped without asking; Excel, with SaveChanges omitted and alerts on,
            // asks the user instead.
            if (book != null && SaveChanges is bool && (bool)SaveChanges && Filename is string)
            {
                SaveAs(Filename);
            }
            if (book != null)
            {
                book.Dispose();
                book = null;
            }
            owner.Open.Remove(this);
        }
    }

    public class Worksheet
    {
        private const int MaxRows = 1048576;
        private const int MaxColumns = 16384;

        internal readonly IXLWorksheet Sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
            Range = new RangeAccessor(this);
        }

        /// <summary>worksheet.Range[cell1, cell2]: the range spanning two cells or addresses.</summary>
        public RangeAccessor Range { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns); }
        }

        public Range Columns
        {
            // Columns is the whole-sheet range here, so Columns["A:A"] selects a column as in
            // Excel, but a lone number such as Columns[2] is read as row 2 with column 0, not as
            // Excel's second column.
            get { return Cells; }
        }

        /// <summary>The block from A1 to the last cell with a value (A1 when the sheet is empty).</summary>
        public Range UsedRange
        {
            get
            {
                IXLCell last = Sheet.LastCellUsed();
                if (last == null)
                {
                    return new Range(this, 1, 1, 1, 1);
                }
                // Excel's UsedRange begins at the first used cell and also counts formatted cells,
                // rather than always beginning at A1.
                return new Range(this, 1, 1, last.Address.RowNumber, Sheet.LastColumnUsed().ColumnNumber());
            }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return Range[Cell1, Cell2];
        }
    }

    public class RangeAccessor
    {
        private readonly Worksheet sheet;

        internal RangeAccessor(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range first = ToRange(Cell1);
                if (Cell2 == null || Cell2 is Missing)
                {
                    return first;
                }
                Range second = ToRange(Cell2);
                return new Range(sheet, Math.Min(first.Row1, second.Row1), Math.Min(first.Col1, second.Col1),
                    Math.Max(first.Row2, second.Row2), Math.Max(first.Col2, second.Col2));
            }
        }

        private Range ToRange(object cell)
        {
            Range range = cell as Range;
            if (range != null)
            {
                return range;
            }
            if (cell is string)
            {
                return sheet.Cells.Address((string)cell);
            }
            throw new ArgumentException("A range is given by a Range or an address such as \"A1:D1\".");
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        internal readonly int Row1, Col1, Row2, Col2;

        internal Range(Worksheet sheet, int row1, int col1, int row2, int col2)
        {
            this.sheet = sheet;
            Row1 = row1;
            Col1 = col1;
            Row2 = row2;
            Col2 = col2;
        }

        /// <summary>
        /// [row, column] is one cell counted from this range's top left; ["A1:D1"] or ["A:A"] an
        /// address counted the same way. Setting it sets the value of that cell or block.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (RowIndex is string && (ColumnIndex == null || ColumnIndex is Missing))
                {
                    return Address((string)RowIndex);
                }
                int row = Convert.ToInt32(RowIndex);
                int col = Convert.ToInt32(ColumnIndex);
                return new Range(sheet, Row1 + row - 1, Col1 + col - 1, Row1 + row - 1, Col1 + col - 1);
            }
            set
            {
                Range target = this[RowIndex, ColumnIndex];
                target.Value2 = value;
            }
        }

        public Range Cells
        {
            get { return this; }
        }

        /// <summary>The value of the top-left cell; setting takes a value for every cell or an object[,] block.</summary>
        public object Value2
        {
            get { return XL.Cell(1, 1).Value; }
            set
            {
                object[,] block = value as object[,];
                for (int r = Row1; r <= Row2; r++)
                {
                    for (int c = Col1; c <= Col2; c++)
                    {
                        if (block == null)
                        {
                            SetCell(sheet.Sheet.Cell(r, c), value);
                        }
                        else if (r - Row1 < block.GetLength(0) && c - Col1 < block.GetLength(1))
                        {
                            // Cells beyond the block's size keep their values here, whereas Excel
                            // fills them with #N/A.
                            SetCell(sheet.Sheet.Cell(r, c), block[r - Row1, c - Col1]);
                        }
                    }
                }
            }
        }

        public object ColumnWidth
        {
            get { return sheet.Sheet.Column(Col1).Width; }
            set
            {
                for (int c = Col1; c <= Col2; c++)
                {
                    sheet.Sheet.Column(c).Width = Convert.ToDouble(value);
                }
            }
        }

        public object HorizontalAlignment
        {
            // The getter returns ClosedXML's alignment value, not an XlHAlign number as Excel
            // does; in the setter any value other than center or right, such as Excel's general
            // alignment, becomes left.
            get { return XL.Style.Alignment.Horizontal; }
            set
            {
                switch ((XlHAlign)value)
                {
                    case XlHAlign.xlHAlignCenter:
                        XL.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        break;
                    case XlHAlign.xlHAlignRight:
                        XL.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                        break;
                    default:
                        XL.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                        break;
                }
            }
        }

        public object VerticalAlignment
        {
            get { return XL.Style.Alignment.Vertical; }
            set
            {
                switch ((XlVAlign)value)
                {
                    case XlVAlign.xlVAlignTop:
                        XL.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                        break;
                    case XlVAlign.xlVAlignBottom:
                        XL.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                        break;
                    default:
                        XL.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                        break;
                }
            }
        }

        public object WrapText
        {
            get { return XL.Style.Alignment.WrapText; }
            set { XL.Style.Alignment.WrapText = Convert.ToBoolean(value); }
        }

        /// <summary>Merges the range into one cell, or each of its rows when Across is true.</summary>
        public object Merge(object Across = null)
        {
            if (Across is bool && (bool)Across)
            {
                for (int r = Row1; r <= Row2; r++)
                {
                    sheet.Sheet.Range(r, Col1, r, Col2).Merge();
                }
            }
            else
            {
                XL.Merge();
            }
            return null;
        }

        private IXLRange XL
        {
            get { return sheet.Sheet.Range(Row1, Col1, Row2, Col2); }
        }

        /// <summary>An A1-style address ("B2", "A1:D1", "A:A", "3:3") counted from this range's top left.</summary>
        internal Range Address(string address)
        {
            string[] parts = address.Replace("$", "").Split(':');
            int r1, c1, r2, c2;
            ParseCell(parts[0], out r1, out c1, true);
            ParseCell(parts[parts.Length - 1], out r2, out c2, false);
            return new Range(sheet, Row1 + r1 - 1, Col1 + c1 - 1, Row1 + r2 - 1, Col1 + c2 - 1);
        }

        private void ParseCell(string text, out int row, out int col, bool first)
        {
            int i = 0;
            col = 0;
            while (i < text.Length && char.IsLetter(text[i]))
            {
                col = col * 26 + (char.ToUpperInvariant(text[i]) - 'A' + 1);
                i++;
            }
            row = i < text.Length ? int.Parse(text.Substring(i)) : 0;
            if (col == 0 && row == 0)
            {
                throw new ArgumentException("Not a cell address: " + text);
            }
            if (col == 0)
            {
                col = first ? 1 : Col2 - Col1 + 1;
            }
            if (row == 0)
            {
                row = first ? 1 : Row2 - Row1 + 1;
            }
        }

        private static void SetCell(IXLCell cell, object value)
        {
            if (value == null || value is DBNull || value is Missing)
            {
                cell.Clear(XLClearOptions.Contents);
            }
            else
            {
                cell.Value = value;
            }
        }
    }
}
