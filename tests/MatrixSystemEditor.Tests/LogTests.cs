/*
 * Points Log at a temporary file and checks that each WriteLogToFile call appends one line. Each
 * line ends in a space and the message, after a timed prefix that is not checked.
 */
using System.IO;
using MatrixSystemEditor.common;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class LogTests
    {
        [Fact]
        public void WriteLogToFileAppendsTimedLines()
        {
            // LogFile is static, so it is redirected here and restored in finally.
            string saved = Log.LogFile;
            Log.LogFile = Path.GetTempFileName();
            try
            {
                Log.WriteLogToFile("first");
                Log.WriteLogToFile("second");
                string[] lines = File.ReadAllLines(Log.LogFile);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" first", lines[0]);
                Assert.EndsWith(" second", lines[1]);
            }
            finally
            {
                File.Delete(Log.LogFile);
                Log.LogFile = saved;
            }
        }
    }
}
