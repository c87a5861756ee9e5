/*
 * Abstract base for the file readers. It holds the file name, mapping and screen given to every
 * subclass, the row and byte counters they update, and a cancel flag. Subclasses supply
 * ReadColumnNamesFromFile and LoopThroughFile. Cancel sets the flag their read loops check, raises
 * ImportCanceled, then calls OnCancel.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;

namespace QUALANIX.FileImportProcess.FileFormats
{
    /// <summary>
    /// Base class for CSV and Excel file reading.
    /// </summary>
    public abstract class CFileReader
    {
        protected bool CancelPressed = false;
        protected FileReaderScreen screen;
        protected int rowsRead = 0;
        protected Mapping mapping;
        protected string filename;
        protected long fileSizeInBytes;
        protected double percentProcessed = 0;
        protected long bytesProcessed = 0;

        /// <summary>
        /// The setters are private, so derived readers write the protected fields directly instead
        /// of going through these properties.
        /// </summary>
        public int RowsRead { get { return rowsRead; } private set { rowsRead = value; } }
        public long FileSizeInBytes { get { return fileSizeInBytes; } private set { fileSizeInBytes = value; } }
        public double PercentProcessed { get { return percentProcessed; } private set { percentProcessed = value; } }
        public long BytesProcessed { get { return bytesProcessed; } private set { bytesProcessed = value; } }

        public CFileReader(string filename, Mapping mapping, FileReaderScreen screen)
        {
            this.filename = filename;
            this.mapping = mapping;
            this.screen = screen;
        }
        public abstract string[] ReadColumnNamesFromFile();
        public abstract bool LoopThroughFile();

        /// <summary>
        /// Cancel whatever is going on in this reader.
        /// </summary>
        public void Cancel()
        {
            // The flag is set first, so ImportCanceled handlers and OnCancel overrides already see
            // the reader as canceled, and a running loop stops at its next row check.
            CancelPressed = true;
            if (ImportCanceled != null)
            {
                ImportCanceled(this, new EventArgs());
            }
            OnCancel();
        }
        protected virtual void OnCancel() { }

        public event EventHandler ImportCanceled;
        public virtual void GetColumnInputDatatypes(OleDbDataReader rdr) { }

        /// <summary>
        /// This works for Excel and MS Access files, but CSV simple returns 0
        /// </summary>
        /// <returns></returns>
        public virtual int GetTotalRowCount() { return 0; }
    }

}
