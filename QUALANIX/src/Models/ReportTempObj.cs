/*
 * Report file entry with path, name, untyped fileInfo and modified time as text.
 */
namespace QUALANIX.Models
{
    public class ReportTempObj
    {
        public string filePath { get; set; }
        public string fileName { get; set; }
        public object fileInfo { get; set; }

        public string fileModified { get; set; }


    }
}
