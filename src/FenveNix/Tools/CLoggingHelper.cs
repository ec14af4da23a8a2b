using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FenveNix.Tools
{
    /// <summary>
    /// Class to manage logging to a file or standard console
    /// </summary>
    public class CLoggingHelper
    {
        /// <summary>
        /// Specifies the value below which LogMessages will not be logged
        /// </summary>
        public static eLogLevel MaxLogLevel = eLogLevel.llFatal;

        public enum eLogLevel
        {
            llDetail = 50,
            llTrace = 100,
            llCommunication = 110,
            llCritical = 150,
            llError = 200,
            llFatal = 250,
            llFrameInfo = 1000
        }

        public static void WriteLine(eLogLevel LogLevel, string LogMessage)
        {
            try
            {
                // Messages are written only at or above MaxLogLevel. They go both to the trace
                // listeners and to the console.
                if (LogLevel >= MaxLogLevel)
                {
                    Debug.WriteLine(LogMessage);
				    Console.WriteLine(LogMessage);
                }
            }
            catch
            {}
        }

        public static void WriteLineIf(eLogLevel LogLevel, bool DoLog, string LogMessage)
        {
            try
            {
                // WriteLine checks the level again, so this first check only skips the DoLog test.
                if (LogLevel >= MaxLogLevel)
                    if (DoLog)
                        WriteLine(LogLevel, LogMessage);
            
            }
            catch
            {}
        }

        public static void Flush()
        {
            Debug.Flush();
        }

        /// <summary>
        /// Creates if not existing a log directory beside the running assembly and returns its path,
        /// or DefaultDirectory when it can't be created
        /// </summary>
        public static string LogDirectory(string DefaultDirectory)
        {
            string _LogDirectory = DefaultDirectory;

            // Create and use a log dir in the same directory as the assembly
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Logs");
            }
            catch
            { return _LogDirectory; }

            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Logs";
        }
    }
}
