using System;
using QUALANIX.FileImportProcess;
using QUALANIX.FileImportProcess.FileFormats;
using QUALANIX.Models;

namespace QUALANIX.Business
{
    /// <summary>
    /// Aws (Application web service) VerifyFile. This is a way to override abstract VerifyFile to provide the
    /// Aws implementation of readers.
    /// </summary>
    internal class AwsVerifyFile : WVerifyFile
    {
        /// <summary>
        /// True once the check has ended: the rows read and the columns and their matches saved.
        /// </summary>
        public bool Finished { get; private set; }

        #region Methods - Protected

        protected override bool ProcessFile(CFileReader reader)
        {
            bool success = base.ProcessFile(reader);
            Finished = true;
            return success;
        }

        /// <summary>
        /// Chooses a progress-reporting reader from the file type that Mapping.GetFileType reports;
        /// an unsupported type returns null.
        /// </summary>
        protected override CFileReader CreateFileReader(string fileName, Mapping mapping)
        {
            switch (Mapping.GetFileType(fileName))
            {
                case FileType.CommaSeparatedText:
                    return new AwsReadCSV(fileName, mapping, this);

                case FileType.Excel:
                    return new AwsReadExcel(fileName, mapping, this);

                case FileType.MSAccess:
                    return new AwsReadMSAccess(fileName, mapping, this);

                default:
                    return null;
            }
        }

        #endregion Methods - Protected
    }

    //---------------------------------------------------------------------
    /// <summary>
    /// Aws (Application web service) ReadCSV. This provides the data for the UI.
    /// </summary>
    internal class AwsReadCSV : ReadCSV
    {
        public AwsReadCSV(string fileName, Mapping mapping,AwsVerifyFile awsVerifyFile)
            : base(fileName, mapping, awsVerifyFile)
        {
        }

        /// <summary>
        /// Percent is worked out in kilobytes for files of at least 1024 bytes and in bytes for
        /// smaller ones. bytesProcessed is then rebuilt from that percent, so it moves in
        /// whole-percent steps. Example: 5000 of 10240 bytes gives 4/10 KB, which is 40 percent and
        /// 4096 bytes.
        /// </summary>
        protected override void UpdateReadProgress(int rowsRead, long bytesRead, long fileSizeInBytes)
        {           
            var size = fileSizeInBytes >= 1024 ? fileSizeInBytes / 1024 : fileSizeInBytes;
            // For small files the bytes read are capped at the file size so the percent cannot go
            // above 100.
            var readSize = fileSizeInBytes >= 1024 ? bytesRead / 1024 : bytesRead > fileSizeInBytes ? fileSizeInBytes : bytesRead;
            // A zero size gives 0 percent rather than a division by zero.
            percentProcessed = size > 0 ? (int)((Convert.ToDecimal(readSize) / Convert.ToDecimal(size)) * 100) : 0;
            bytesProcessed = (long)(fileSizeInBytes * (percentProcessed / 100.0));
        }
    }

    //---------------------------------------------------------------------
    /// <summary>
    /// Aws (Application web service) ReadExcel. This provides the data for the UI.
    /// </summary>
    internal class AwsReadExcel : ReadExcel
    {
        public AwsReadExcel(string fileName, Mapping mapping, AwsVerifyFile awsVerifyFile)
            : base(fileName, mapping, awsVerifyFile)
        {
        }

        /// <summary>
        /// Percent is based on rows, not bytes. For example, 250 of 1000 rows gives 25 percent, and
        /// bytesProcessed is estimated as a quarter of the file size.
        /// </summary>
        protected override void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
        {
            // A zero fileRowCount gives 0 percent rather than a division by zero.
            percentProcessed = fileRowCount > 0 ? (int)((Convert.ToDecimal(rowsRead) / Convert.ToDecimal(fileRowCount)) * 100) : 0;
            bytesProcessed = (long)(fileSizeInBytes * (percentProcessed / 100.0));
        }
    }

    //---------------------------------------------------------------------
    /// <summary>
    /// Aws (Application web service) ReadMSAccess. This provides the data for the UI.
    /// </summary>
    internal class AwsReadMSAccess : ReadMSAccess
    {
        public AwsReadMSAccess(string fileName, Mapping mapping, AwsVerifyFile awsVerifyFile)
            : base(fileName, mapping, awsVerifyFile)
        {
        }

        /// <summary>
        /// Same row-based estimate as the Excel reader; a zero row count also gives 0 percent here.
        /// </summary>
        protected override void UpdateReadProgress(int rowsRead, int fileRowCount, long fileSizeInBytes)
        {
            percentProcessed = fileRowCount > 0 ? (int)((Convert.ToDecimal(rowsRead) / Convert.ToDecimal(fileRowCount)) * 100) : 0;
            bytesProcessed = (long)(fileSizeInBytes * (percentProcessed / 100.0));
        }
    }

    //---------------------------------------------------------------------
}
