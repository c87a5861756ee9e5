/*
 * Declares the shared enums for input file type, column mapping mode, record selection, target
 * level and warning display scope. Besides the real formats, FileType also has Error and Missing
 * states.
 */
namespace QUALANIX
{
    public enum FileType
    {
        CommaSeparatedText = 0,
        MSAccess = 1,
        Excel = 2,
        Error = 3,
        Missing = 4,
    }

    public enum MappingType
    {
        ByName = 0,
        ByPosition = 1,
    }

    public enum RecordSelect
    {
        Numerator = 0,
        Denominator = 1,
    }

    public enum Target
    {
        Area = 0,
        Provider = 1,
    }

    public enum WarningLevelsToDisplay
    {
        RowWarnings = 0,
        FileWarnings = 1,
        AllWarnings = 2,
    }
}
