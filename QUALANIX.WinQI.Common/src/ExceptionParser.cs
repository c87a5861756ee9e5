using System;
using System.Text;

namespace QUALANIX.WinQI.Common.Logging
{
    /// <summary>
    /// Turns an exception into readable text: for the exception and each InnerException, its
    /// type, message and stack trace, with a dashed line between levels.
    /// </summary>
    public static class ExceptionParser
    {
        public static string Parse(Exception exception)
        {
            StringBuilder builder = new StringBuilder(1024);
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                    builder.AppendLine("--------------------------------------");
                builder.Append(current.GetType().Name);
                builder.Append(": ");
                builder.AppendLine(current.Message);
                builder.AppendLine(current.StackTrace);
            }
            return builder.ToString();
        }
    }
}
