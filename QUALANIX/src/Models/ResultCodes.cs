/*
 * Declares two status code enums whose success values differ: OK is 1, while Success is 0.
 */
namespace QUALANIX.Models
{
    public enum EResultCode
    {
        Error = 0,
        OK = 1,
        Warning = 2,
    }

    public enum ReturnCode
    {
        InvalidParameters = -1,
        Success = 0,
        UnspecifiedError = 1,
        FileNotFound = 2,
    }
}
