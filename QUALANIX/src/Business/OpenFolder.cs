using System.Diagnostics;

namespace QUALANIX.Business
{
    /// <summary>
    /// Opens folders in the Windows Explorer.
    /// </summary>
    public static class OpenFolder
    {
        /// <summary>
        /// Opens the folder that holds filePath, with the file selected.
        /// </summary>
        public static void OpenFolderAndSelectFile(string filePath)
        {
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
        }

        /// <summary>
        /// Opens the folder folderPath.
        /// </summary>
        public static void OpenSelectFolder(string folderPath)
        {
            Process.Start("explorer.exe", "\"" + folderPath + "\"");
        }
    }
}
