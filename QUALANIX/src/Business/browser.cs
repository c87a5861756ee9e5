/*
 * Lists drives and folder contents as BrowseredFolder models for a file-browser UI, and answers
 * single-file lookups and existence checks. GetDiskDriver builds the top "This PC" level from
 * ready drives. GetAllItemsInDir filters hidden entries by the Explorer setting, sorts, turns
 * folders and files into items through ListAllFoldersInDir and ListAllFilesInDir, then copies them
 * into one list through ListDirs and ListFiles. Access and I/O errors are mostly reported in
 * exceptionError rather than thrown, and a parentFullPath of "none" marks a level with no way up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using QUALANIX.Models;
using Microsoft.Win32;

namespace QUALANIX.Business
{
    public class Browser
    {

        public BrowseredFolder GetDiskDriver()
        {
            BrowseredFolder returnModel = new BrowseredFolder();
            // The drive list is the root level: no current path, and "none" as parent, so there is
            // no level above it.
            returnModel.curDirName = "This PC";
            returnModel.curFullPath = "";
            returnModel.parentFullPath = "none";

            try
            {
                var drivers = DriveInfo.GetDrives();
                // Ready drives are collected first so the item array has exactly one slot per
                // ready drive; drives that are not ready, such as an empty DVD drive, are left
                // out.
                int countReady = 0;
                List<int> readyDrivers = new List<int>();
                for (int i = 0; i < drivers.Length; i++)
                {
                    if (drivers[i].IsReady)
                    {
                        readyDrivers.Add(i);
                        countReady++;
                    }
                }

                var items = new BrowseredItem[countReady];
                returnModel.Items = items;
                for (int i = 0; i < countReady; i++)
                {
                    items[i] = new BrowseredItem();

                    try
                    {
                        // Path and type are set before VolumeLabel is read, so if reading the
                        // label throws, the item keeps them and falls back to a name such as
                        // "(C:)"; with a label "OS" the name is "OS(C:)".
                        items[i].ItemFullPath = drivers[readyDrivers[i]].Name;
                        items[i].ItemType = "Drive";
                        items[i].ItemName = drivers[readyDrivers[i]].VolumeLabel + "(" + drivers[readyDrivers[i]].Name.Replace(@"\", "") + ")";

                    }
                    catch (System.Security.SecurityException)
                    {
                        items[i].ItemName = "(" + drivers[readyDrivers[i]].Name.Replace(@"\", "") + ")";
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        items[i].ItemName = "(" + drivers[readyDrivers[i]].Name.Replace(@"\", "") + ")";
                    }
                    catch (IOException)
                    {
                        items[i].ItemName = "(" + drivers[readyDrivers[i]].Name.Replace(@"\", "") + ")";
                    }
                }
            }
            catch (System.UnauthorizedAccessException)
            {
                returnModel.exceptionError = "UnAuthorizedAccessException: Unable to access folder/file.";
            }
            catch (IOException e)
            {
                returnModel.exceptionError = "System.IO.IOException: " + e.Message;
            }
            return returnModel;
        }

        /// <summary>
        /// sortFiled and sortType are joined, e.g. "Size" + "Descent". path must be non-empty,
        /// since the trailing-backslash check runs before the try and indexes its last character.
        /// </summary>
        public BrowseredFolder GetAllItemsInDir(string path, string sortFiled, string sortType)
        {
            BrowseredFolder returnModel = new BrowseredFolder();

            var thepath = path;
            string parentFolder = "";
            if (path[(path.Length - 1)].ToString() == @"\")
            {
                // thepath only feeds curDirName; the listing itself uses path as given.
                thepath = path.Substring(0, thepath.Length - 1);
            }

            try
            {
                IEnumerable<DirectoryInfo> dirs;
                IEnumerable<FileInfo> files;                
                DirectoryInfo currentDir = new DirectoryInfo(path);
                if(currentDir.Parent != null)
                {
                    parentFolder = currentDir.Parent.FullName;
                }
                
                // Reads the Explorer "Hidden" setting, defaulting to 2 when the value is missing;
                // only 1 shows hidden entries.
                if ((int)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "Hidden", 2) == 1) // Hidden = 1 (show hidden files)
                {
                    dirs = (new DirectoryInfo(path)).EnumerateDirectories();
                    files = (new DirectoryInfo(path)).EnumerateFiles();
                }
                else                     // Hidden = 2 (don't show hidden files)
                {
                    dirs = (new DirectoryInfo(path)).EnumerateDirectories().Where(x => (x.Attributes & FileAttributes.Hidden) == 0);
                    files = (new DirectoryInfo(path)).EnumerateFiles().Where(x => (x.Attributes & FileAttributes.Hidden) == 0);
                }


                // Size sorting orders only files, since folders have no length here; an unknown
                // combination leaves both in enumeration order.
                switch (sortFiled + sortType)
                {
                    case "NameAscent":
                        {
                            files = files.OrderBy(x => x.Name);
                            dirs = dirs.OrderBy(x => x.Name);
                        }
                        break;
                    case "NameDescent":
                        {
                            files = files.OrderByDescending(x => x.Name);
                            dirs = dirs.OrderByDescending(x => x.Name);
                        }
                        break;
                    case "SizeAscent":
                        {
                            files = files.OrderBy(x => x.Length);
                        }
                        break;
                    case "SizeDescent":
                        {
                            files = files.OrderByDescending(x => x.Length);
                        }
                        break;
                    case "DateModifiedAscent":
                        {
                            files = files.OrderBy(x => File.GetLastWriteTime(x.FullName));
                            dirs = dirs.OrderBy(x => Directory.GetLastWriteTime(x.FullName));
                        }
                        break;
                    case "DateModifiedDescent":
                        {
                            files = files.OrderByDescending(x => File.GetLastWriteTime(x.FullName));
                            dirs = dirs.OrderByDescending(x => Directory.GetLastWriteTime(x.FullName));
                        }
                        break;
                }

                // The enumerations are lazy, so the directory is read here; an access error then
                // reaches the catch below because the helpers handle only IOException.
                BrowseredItem[] theFolders = ListAllFoldersInDir(path, dirs);
                BrowseredItem[] theFiles = ListAllFilesInDir(path, files);

                List<BrowseredItem> theItems = new List<BrowseredItem>();
                // For path "C:\Data\" this gives "C:\Data\", the form folder items carry; a drive
                // root gives its root, e.g. "C:\".
                returnModel.curFullPath =( currentDir.Parent == null)?System.IO.Path.GetPathRoot(path):System.IO.Path.GetDirectoryName(path) + "\\";
                // For a root, "C:\" trimmed to "C:" has no file name, so the name falls back to
                // "C:".
                returnModel.curDirName = (Path.GetFileName(thepath) != "") ? Path.GetFileName(thepath):thepath;
                returnModel.parentFullPath = parentFolder;

                // Descending order puts files before folders, so the whole listing reads as the
                // ascending one reversed by group.
                if (sortType == "Descent")
                {
                    ListFiles(theFiles, theItems);
                    ListDirs(theFolders, theItems);

                }
                else
                {
                    ListDirs(theFolders, theItems);
                    ListFiles(theFiles, theItems);
                }

                returnModel.Items = theItems.ToArray();
            }
            catch (System.UnauthorizedAccessException)
            {
                // An access error keeps the parent so the UI can step back; the other errors set
                // the parent to "none" and echo the requested path.
                returnModel.parentFullPath = parentFolder;
                returnModel.exceptionError = "UnAuthorizedAccessException: Unable to access folder/file.";
            }
            catch (IOException e)
            {
                returnModel.parentFullPath = "none";
                returnModel.curFullPath = path;
                returnModel.exceptionError = e.Message;
            }
            catch (Exception e)
            {
                returnModel.parentFullPath = "none";
                returnModel.curFullPath = path;
                returnModel.exceptionError = e.Message;
            }
            return returnModel;
        }
        /// <summary>
        /// Copies each item into a new object; a null array, which the helpers return for an empty
        /// or unreadable directory, adds nothing.
        /// </summary>
        private void ListFiles(BrowseredItem[] listFiles, List<BrowseredItem> listItems)
        {
            if (listFiles != null)
            {
                listItems.AddRange(listFiles.Select(f => new BrowseredItem
                {
                    ItemName = f.ItemName,
                    ItemFullPath = f.ItemFullPath,
                    ItemType = f.ItemType,
                    ItemExtension = f.ItemExtension,
                    FileSizeInBytes = f.FileSizeInBytes,
                    DateModified = f.DateModified,
                }));
            }
        }

        private void ListDirs(BrowseredItem[] listDirs, List<BrowseredItem> listItems)
        {
            if (listDirs != null)
            {
                listItems.AddRange(listDirs.Select(dir => new BrowseredItem
                {
                    ItemName = dir.ItemName,
                    ItemFullPath = dir.ItemFullPath,
                    ItemType = dir.ItemType,
                    DateModified = dir.DateModified,
                }));
            }
        }

        /// <summary>
        /// Counts the sequence to size the array, then enumerates it again to fill it; returns null
        /// when there are no folders or on an IOException.
        /// </summary>
        private BrowseredItem[] ListAllFoldersInDir(string path, IEnumerable<DirectoryInfo> dirs)
        {
            try
            {
                int countDirectories = 0;
                int count = dirs.Count();
                if (count > 0)
                {
                    BrowseredItem[] itemList = new BrowseredItem[count];
                    foreach (DirectoryInfo dir in dirs)
                    {
                        string thedir = dir.FullName;
                        DateTime tempDT = Directory.GetLastWriteTime(thedir);
                        itemList[countDirectories] = new BrowseredItem
                        {
                            ItemName = dir.Name,
                            ItemFullPath = thedir + @"\",
                            ItemType = "Folder",
                            DateModified = string.Format("{0} {1}", tempDT.ToShortDateString(), tempDT.ToShortTimeString()),
                        };
                        countDirectories++;
                    }
                    return itemList;
                }
                else
                {
                    return null;
                }
            }
            catch (IOException)
            {
                return null;
            }


        }

        /// <summary>
        /// Same shape as the folder lister, adding extension and size; returns null for no files or
        /// on an IOException.
        /// </summary>
        private BrowseredItem[] ListAllFilesInDir(string path, IEnumerable<FileInfo> files)
        {
            try
            {
                int countFiles = 0;
                int count = files.Count();
                if (count > 0)
                {
                    BrowseredItem[] itemList = new BrowseredItem[count];
                    foreach (FileInfo file in files)
                    {
                        string thefile = @file.FullName;

                        DateTime tempDT = File.GetLastWriteTime(thefile);
                        itemList[countFiles] = new BrowseredItem
                        {
                            ItemName = @file.Name,
                            ItemFullPath = thefile,
                            ItemType = "File",
                            ItemExtension = Path.GetExtension(thefile),
                            FileSizeInBytes = @file.Length,
                            DateModified = string.Format("{0} {1}", tempDT.ToShortDateString(), tempDT.ToShortTimeString()),
                        };
                        countFiles++;
                    }
                    return itemList;
                }
                else
                {
                    return null;
                }
            }
            catch (IOException)
            {
                return null;
            }

        }

        /// <summary>
        /// A missing file makes Length throw FileNotFoundException, an IOException, so the result
        /// is null; other exceptions, such as those for an invalid path, are not caught here.
        /// </summary>
        public BrowseredItem GetFile(string path)
        {
            try
            {
                FileInfo file = new FileInfo(path);

                return new BrowseredItem()
                {
                    ItemName = file.Name,
                    ItemFullPath = path,
                    ItemType = "File",
                    ItemExtension = file.Extension,
                    FileSizeInBytes = file.Length,
                    DateModified = string.Format("{0} {1}", file.LastWriteTime.ToShortDateString(), file.LastWriteTime.ToShortTimeString()),
                };
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for a missing, invalid or inaccessible
        /// path, and also for a folder path.
        /// </summary>
        public bool IsFile(string path)
        {

            if (File.Exists(path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Directory.Exists likewise returns false for a file path or a bad path instead of
        /// throwing.
        /// </summary>
        public bool IsFolder(string path)
        {
            if (Directory.Exists(path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }


}
