using System.IO;
using QUALANIX.FileImportProcess;

namespace QUALANIX.Business
{
    /// <summary>
    /// Web side of the Select Input File step: checks a file name with the WSelectFile screen
    /// and keeps an accepted name in global.options.SelectedInputFilename.
    /// </summary>
    public class SelectInputFile
    {
        private WSelectFile wSelectFile;

        public SelectInputFile()
        {
            wSelectFile = new WSelectFile(true);
        }

        /// <summary>
        /// The file chosen earlier, checked again: {InputFile, InternalStatus, ErrorMessage}.
        /// </summary>
        public object loadPage()
        {
            return wSelectFile.FilenameChanged(global.options.SelectedInputFilename ?? "");
        }

        /// <summary>
        /// The folder the file browser opens in: that of the chosen file if it still exists,
        /// else the working directory.
        /// </summary>
        public object BrowserBtn_Click()
        {
            string fileName = global.options.SelectedInputFilename;
            string directory = global.WorkingDirectory;
            if (fileName != null && File.Exists(fileName.Trim()))
            {
                directory = Path.GetDirectoryName(fileName.Trim());
            }
            return new { InputFile = fileName ?? "", InitialDirectory = directory };
        }

        /// <summary>
        /// Checks fileName as WSelectFile does and, when it passes, stores it as the selected
        /// input file, as WSelectFile.CompleteScreen does.
        /// </summary>
        public object SelectFile(string fileName)
        {
            dynamic result = wSelectFile.FilenameChanged(fileName ?? "");
            if (result.InternalStatus)
            {
                global.options.SelectedInputFilename = fileName;
                global.Logger.Log("User has selected file: " + global.options.SelectedInputFilename);
            }
            return result;
        }
    }
}
