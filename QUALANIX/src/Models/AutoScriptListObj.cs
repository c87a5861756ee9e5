/*
 * Flat record describing one listed script file; every field, including the export date and
 * version, is kept as a string.
 */
namespace QUALANIX.Models
{
    public class AutoScriptListObj
    {
        public string fileName { get; set; }
        public string filePath { get; set; }
        public string fileDescript { get; set; }
        public string fileType { get; set; }
        public string exportDate { get; set; }
        public string createdBy { get; set; }
        public string version { get; set; }
        public string inputFile { get; set; }
    }
}
