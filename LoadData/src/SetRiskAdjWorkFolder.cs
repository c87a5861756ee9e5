/*
 * Rewrites the definition files in four module subfolders of a work folder so that every
 * occurrence of a fixed default path points at that work folder instead. The constructor does all
 * the work: it places the work folder under global.CommonAppDataFiles and calls SetLocalDefFils
 * for each module. That method streams each .def file into a _local copy with the path replaced,
 * then copies the copies back over the originals and deletes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QUALANIX.WinQI.Common;


namespace QUALANIX
{
    class SetRiskAdjWorkFolder
    {
        string WorkFolder;
        StreamReader sr;
        StreamWriter sw;
        string defLine;
        string defFolder = @"C:\AHRQQI\";
        string InstallFolder = "";

        public SetRiskAdjWorkFolder(string InstallDir)
        {
            InstallFolder = InstallDir;
            WorkFolder = InstallDir + "rawork\\";

            WorkFolder = global.CommonAppDataFiles + "rawork\\";

            SetLocalDefFils("IQI");
            SetLocalDefFils("PSI");
            SetLocalDefFils("PDI");
            SetLocalDefFils("NQI");
        }



        void SetLocalDefFils(string module)
        {
            DirectoryInfo di = new DirectoryInfo(WorkFolder + "\\" + module + "\\");
            
            // A module without a subfolder is skipped.
            if (!di.Exists)
                return;

            FileInfo[] diFile = di.GetFiles("*.def");

            foreach (FileInfo fi in diFile)
            {
                sr = new StreamReader(fi.FullName);
                sw = new StreamWriter(fi.FullName + "_local");

                defLine = sr.ReadLine();
                while (defLine != null)
                {
                        // The match is case-sensitive, and Replace changes every occurrence in the
                        // line, e.g. the default folder followed by data becomes the work folder
                        // followed by data.
                        if (defLine.Contains(defFolder))
                        {
                            defLine =  defLine.Replace(defFolder, WorkFolder);
                        }
                        sw.WriteLine(defLine);
                        defLine = sr.ReadLine();
                }

                sr.Close();
                sw.Close();
            }

            // Rename File
            diFile = di.GetFiles("*.def_local");

            foreach (FileInfo fi in diFile)
            {
                // Copying with overwrite, then deleting, leaves the rewritten text under the
                // original .def name.
                fi.CopyTo(fi.FullName.Replace("_local", ""), true);
                fi.Delete();

            }


        }
    }
}
