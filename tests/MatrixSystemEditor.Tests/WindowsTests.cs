/*
 * Checks IOBinaryOperation's file write, read and length helpers, and NoteLockPwd's unlock rule on
 * an IOMatrixA8.
 */
using System.IO;
using System.Linq;
using MatrixSystemEditor.common;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class WindowsTests
    {
        [Fact]
        public void MemoryFileIsWrittenReadBackAndMeasured()
        {
            string path = Path.GetTempFileName();
            // 25 * 4113 = 102825 bytes, with each value being its index modulo 256.
            byte[] memory = Enumerable.Range(0, 25 * 4113).Select(i => (byte)i).ToArray();
            IOBinaryOperation.writeBinaryToFile(path, memory);

            Assert.Equal(102825, IOBinaryOperation.fileLength(path));
            Assert.Equal(memory, IOBinaryOperation.readBinaryFile(path, 102825));
            File.Delete(path);
            Assert.Equal(0, IOBinaryOperation.fileLength(path)); // DSPPage measures before it checks that the file exists
        }

        [Fact]
        public void LockPromptUnlocksOnlyWithTheStoredPassword()
        {
            // The device is locked with the password "12ab". A wrong password leaves lockFlag at
            // 1, and the right one sets it to 0.
            IOMatrixA8 a8 = new IOMatrixA8();
            a8.setLockPWD("12ab");
            a8.lockFlag = 1;

            Assert.False(NoteLockPwd.unlock(a8, "12ac"));
            Assert.Equal(1, a8.lockFlag);
            Assert.True(NoteLockPwd.unlock(a8, "12ab"));
            Assert.Equal(0, a8.lockFlag);
        }
    }
}
