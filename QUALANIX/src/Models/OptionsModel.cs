/*
 * Option flags for reading an input file and choosing a mapping file, carried with BaseModel's
 * result code and message. SelectedFileTables is a list, while selectedFileTable is a single
 * string; the two names differ only by case and plural.
 */
using System.Collections.Generic;
using QUALANIX.Business;
using System.Windows.Forms;

namespace QUALANIX.Models
{
    public class OptionsModel : BaseModel
    {
        public bool FirstRowContainsNames { get; set; }
        public bool ValuesAreEnclosedInQuotes { get; set; }
        public bool UseBuildInAPRDEG { get; set; }
        public bool LoadAPRDRGFromFile { get; set; }
        public bool UnknownFormatOption { get; set; }
        public bool UseMappingFile { get; set; }
        public bool SkipMappingScreens { get; set; }
        public List<string> SelectedFileTables { get; set; }
        public string MappingFilename { get; set; }
        public string selectedFileTable { get; set; }
        public bool ShowAPRDRGOptions { get; set; }
    }
}
