using System;
using System.IO;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// Appends timed lines to the log file beside the program.
    /// </summary>
    public static class Log
    {
        public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

        private static readonly object locker = new object();

        public static void WriteLogToFile(string text)
        {
            lock (locker)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }
    }
}
