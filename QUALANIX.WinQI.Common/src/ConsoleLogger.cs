/*
 * Writes log entries to the console as a timestamped line with logger name and thread id, followed
 * by any exception text from ExceptionParser.
 */
using System;
using System.Threading;

namespace QUALANIX.WinQI.Common.Logging
{
    public class ConsoleLogger : ILogger
    {
        private readonly string name;

        public ConsoleLogger( string name ) { this.name = name; }

        public void Log( LogLevel level, IFormattable message, Exception exception )
        {
            // Warning and every higher level go to standard error; lower levels go to standard
            // output.
            var writer = level >= LogLevel.Warning ? Console.Error : Console.Out;

            if ( message != null )
            {
                writer.WriteLine(
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffffff} {name} [{Thread.CurrentThread.ManagedThreadId}] {message}" );
            }

            // Message and exception are written independently, so either may appear alone.
            if ( exception != null )
            {
                writer.WriteLine( ExceptionParser.Parse( exception ) );
            }
        }
    }
}
