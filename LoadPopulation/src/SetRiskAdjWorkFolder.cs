/*
 * Points the risk-adjustment definition files at this machine's work folder. The constructor sets
 * the work folder to CommonAppDataFiles plus "rawork\" and runs SetLocalDefFils for the IQI, PSI,
 * PDI and NQI subfolders, skipping any that do not exist. In each subfolder, every line of each
 * .def file has the default folder replaced with the work folder and is written to a matching
 * .def_local file. Only after all of them are written is each one copied over its .def file and
 * deleted.
 */
using System;
using System.IO;

namespace QUALANIX
{
    class SetRiskAdjWorkFolder
    {
        //Local variables
        private string WorkFolder;
        private StreamReader sr;
        private StreamWriter sw;
        private string defLine;

        private string defFolder = @"C:\AHRQQI\";
        private string InstallFolder = @"";

        public SetRiskAdjWorkFolder(string InstallDir)
        {
            InstallFolder = InstallDir;

            WorkFolder = global.CommonAppDataFiles + @"rawork\";

            SetLocalDefFils("IQI");
            SetLocalDefFils("PSI");
            SetLocalDefFils("PDI");
            SetLocalDefFils("NQI");
        }

        private void SetLocalDefFils(string module)
        {
            DirectoryInfo d = new DirectoryInfo(WorkFolder + @"\" + module + @"\");

            if (!d.Exists) { return; }

            FileInfo[] files = d.GetFiles("*.def");
            

           //1. create the "*.def_local" files with the right paths
            foreach (FileInfo fl in files)
            {
                sr = new StreamReader(fl.FullName);
                sw = new StreamWriter(fl.FullName + "_local");
                defLine = sr.ReadLine();
                while (defLine != null)
                {
                    if (defLine.Contains(defFolder))
                    {
                        defLine = defLine.Replace(defFolder, WorkFolder);
                    }
                    sw.WriteLine(defLine);
                    defLine = sr.ReadLine();
               }
                sr.Close();
                sw.Close();
            }
 
            //2. Move the "*.def_local" with the right paths into the "*.def" file
            foreach (FileInfo newdef in d.GetFiles("*.def_local"))
            {
                // Removing "_local" from the full path turns a.def_local into a.def, and the
                // existing file is overwritten.
                newdef.CopyTo(newdef.FullName.Replace("_local", ""), true);
                newdef.Delete();
            }

        }

    }
}
