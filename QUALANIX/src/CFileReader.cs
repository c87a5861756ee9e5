/*
 * Defines the shared base for file readers that take a file name, a Mapping and a
 * FileReaderScreen, and hold progress counters callers can read back. Derived readers supply
 * column-name reading and the row loop, and may override the column-type and row-count hooks.
 */
using System.Data.OleDb;

namespace QUALANIX
{
    public abstract class CFileReader
    {
        /// <summary>
        /// Set only by Cancel; a derived LoopThroughFile has to check this flag for cancelling to
        /// stop a read.
        /// </summary>
        protected bool CancelPressed;
        protected FileReaderScreen screen;

        /// <summary>
        /// Derived readers update these protected fields directly, while outside code sees them
        /// through the get-only public properties below.
        /// </summary>
        protected int rowsRead;
        protected Mapping mapping;
        protected string filename;
        protected long fileSizeInBytes;
        protected double percentProcessed;
        protected long bytesProcessed;

        abstract public string[] ReadColumnNamesFromFile();
        abstract public bool LoopThroughFile();

        public int RowsRead
        {
            get
            {
                return rowsRead;
            }
            private set
            {
                rowsRead = value;
            }
        }

        public long FileSizeInBytes
        {
            get
            {
                return fileSizeInBytes;
            }
            private set
            {
                fileSizeInBytes = value;
            }
        }

        public double PercentProcessed
        {
            get
            {
                return percentProcessed;
            }
            private set
            {
                percentProcessed = value;
            }
        }

        public long BytesProcessed
        {
            get
            {
                return bytesProcessed;
            }
            private set
            {
                bytesProcessed = value;
            }
        }


        /// <summary>
        /// Only stores its arguments; no file is opened here.
        /// </summary>
        public CFileReader(string filename, Mapping mapping, FileReaderScreen screen)
        {
            this.filename = filename;
            this.mapping = mapping;
            this.screen = screen;
        }

        public void Cancel()
        {
            CancelPressed = true;
        }

        public virtual void GetColumnInputDatatypes(OleDbDataReader rdr)
        { }

        /// <summary>
        /// A reader that does not override this reports 0, the same value an empty file would give.
        /// </summary>
        public virtual int GetTotalRowCount()
        { return 0; }
    }
}
