using System;

namespace Encore.Logger
{
    /// <summary>
    /// Writes the library's warnings and errors, one line each, to standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">What happened.</param>
        /// <param name="source">The type that reports it.</param>
        public static void LogWarn(string message, Type source)
        {
            Console.Error.WriteLine("WARN  [" + source + "] " + message);
        }

        /// <summary>
        /// Logs an error with the exception that caused it.
        /// </summary>
        /// <param name="message">What happened.</param>
        /// <param name="exception">The exception that caused it.</param>
        /// <param name="source">The type that reports it.</param>
        public static void LogError(string message, Exception exception, Type source)
        {
            Console.Error.WriteLine("ERROR [" + source + "] " + message + " " + exception.Message);
        }
    }
}
