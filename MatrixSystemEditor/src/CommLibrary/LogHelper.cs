/*
 * Forwards an exception to the shared file log, with the message written before the exception
 * text.
 */
using System;
using MatrixSystemEditor.common;

namespace CommLibrary
{
    public static class LogHelper
    {
        public static void WriteLog(Exception ex, string msg)
        {
            Log.WriteLogToFile(msg + " " + ex);
        }
    }
}
