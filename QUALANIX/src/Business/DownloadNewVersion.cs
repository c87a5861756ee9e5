/*
 * Downloads an update package in the background, reports its progress, then unpacks and starts the
 * installer. DownloadNewApp starts an asynchronous download and returns at once. The WebClient
 * callbacks write downloadPercent, which GetDownloadStatus hands to a polling caller.
 * downloadFile, set when the download starts, is what StartUnzip later passes to UnZip. Results
 * are object arrays holding a success flag and, on failure, a message.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using Ionic.Zip;
using System.Diagnostics;
using QUALANIX.WinQI.Common;
using QUALANIX.Business;

using QUALANIX.WinQI.Common.Logging;

namespace QUALANIX.Business
{
    public class DownloadNewVersion
    {
        private static DownloadNewVersion downloader;
        public string downloadFile = "";

        public int downloadPercent;

        public static DownloadNewVersion GetInstance()
        {
            if (downloader == null)
            {
                downloader = new DownloadNewVersion();
            }
            return downloader;
        }

        public object DownloadNewApp(string filePath)
        {
            if (filePath == "")
            {
                return new object[] { false, "File path is missing" };
            }
            string downloadPath = "";
            // The file name is everything after the last slash of the URL, e.g. x/y/pkg.zip gives
            // pkg.zip; with no slash, LastIndexOf returns -1 and the whole string is kept.
            string filename = filePath.Substring(filePath.LastIndexOf("/") + 1, filePath.Length - (filePath.LastIndexOf("/") + 1));
            try
            {
                // The target is a fixed folder under the user's Downloads. An existing folder is
                // deleted with its contents and then recreated by the second try, so each download
                // starts in an empty folder. Any failure here switches to a downloads folder under
                // global.UserAppDataFiles.
                downloadPath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads"), "AHRQQI") + "\\";
                if (Directory.Exists(downloadPath))
                {
                    Directory.Delete(downloadPath, true);
                }
                else
                {
                    Directory.CreateDirectory(downloadPath);
                }
            }
            catch
            {
                downloadPath = Path.Combine(global.UserAppDataFiles, "downloads") + "\\";
            }

            try
            {
                if (!Directory.Exists(downloadPath))
                {
                    Directory.CreateDirectory(downloadPath);
                }
                downloadPercent = 0;
                downloadFile = "";
                WebClient client = new WebClient();
                // The handlers are attached before the download starts, so progress from the first
                // chunk is recorded.
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                client.DownloadFileAsync(new Uri(filePath), Path.Combine(downloadPath, filename));
                downloadFile = Path.Combine(downloadPath, filename);
                return new object[] { true };
            }
            catch (Exception ex)
            {
                return new object[] { false, ex.Message };
            }
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            downloadPercent = e.ProgressPercentage;
        }

        /// <summary>
        /// Fires on any completion; e.Error and e.Cancelled are not read, so the status reads 100
        /// in every case.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            downloadPercent = 100;
        }

        public object GetDownloadStatus()
        {
            return new object[] { downloadPercent };
        }

        public object StartUnzip()
        {
            // Extracts into a subfolder next to the downloaded file.
            return UnZip(downloadFile, Path.Combine(Path.GetDirectoryName(downloadFile), "QUALANIXExtractInstaller"));
        }

        /// <summary>
        /// A missing zipFile throws FileNotFoundException, which the catch turns into false and its
        /// message. Top-level files in the target folder are deleted first, while subfolders are
        /// left in place.
        /// </summary>
        public object UnZip(string zipFile, string folderPath)
        {
            try
            {
                if (!File.Exists(zipFile))
                {
                    throw new FileNotFoundException();
                }
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                DirectoryInfo directory = new DirectoryInfo(folderPath);
                foreach (FileInfo file in directory.GetFiles())
                {
                    file.Delete();
                }

                // For a .zip, every entry is extracted with overwrite, and the first top-level
                // file whose path contains both Setup.exe and Global.OSBitVersion, ignoring case,
                // is started. Any other file is started directly only when its own path matches
                // both parts.
                if (Path.GetExtension(zipFile).Equals(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (ZipFile unzipFiles = ZipFile.Read(zipFile))
                    {
                        foreach (var entry in unzipFiles)
                        {
                            entry.Extract(folderPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                    string installerPath = "";
                    foreach (var filepath in Directory.GetFiles(folderPath))
                    {
                        if (filepath.IndexOf("Setup.exe", System.StringComparison.OrdinalIgnoreCase) > -1 && filepath.IndexOf(Global.OSBitVersion, System.StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            installerPath = filepath;
                            break;
                        }
                    }
                    if (installerPath != "" && File.Exists(installerPath))
                    {
                        Process.Start(installerPath);
                    }
                }
                else if (zipFile.IndexOf("Setup.exe", System.StringComparison.OrdinalIgnoreCase) > -1 && zipFile.IndexOf(Global.OSBitVersion, System.StringComparison.OrdinalIgnoreCase) > -1 && zipFile != "" && File.Exists(zipFile))
                {
                    Process.Start(zipFile);
                }

                // settings.ExitApplication is called and true is returned whether or not an
                // installer was found or started.
                Settings settings = new Settings();
                settings.ExitApplication();
                return new object[] { true };
            }
            catch (Exception ex)
            {
                return new object[] { false, ex.Message };
            }
        }
    }
}
