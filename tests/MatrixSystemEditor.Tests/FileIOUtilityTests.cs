using System;
using System.Collections.Generic;
using System.IO;
using CSFileIO;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class FileIOUtilityTests
    {
        [Serializable]
        public class Sample
        {
            public string Name;
            public List<int> Values = new List<int>();
        }

        [Fact]
        public void WritesReadsAppendsAndCopies()
        {
            string path = Path.GetTempFileName();
            try
            {
                var first = new Sample { Name = "A8", Values = { 1, 2, 3 } };
                FileIOUtility.WriteToBinaryFile(path, first);
                Sample back = FileIOUtility.ReadFromBinaryFile<Sample>(path);
                Assert.Equal("A8", back.Name);
                Assert.Equal(new[] { 1, 2, 3 }, back.Values);

                long length = new FileInfo(path).Length;
                FileIOUtility.WriteToBinaryFile(path, new Sample { Name = "RIO" }, append: true);
                Assert.True(new FileInfo(path).Length > length);
                Assert.Equal("A8", FileIOUtility.ReadFromBinaryFile<Sample>(path).Name);

                Sample copy = FileIOUtility.DeepCopy(first);
                Assert.NotSame(first, copy);
                Assert.NotSame(first.Values, copy.Values);
                Assert.Equal(first.Values, copy.Values);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReadingAFileWithoutAnObjectGivesTheDefault()
        {
            string path = Path.GetTempFileName();
            try
            {
                Assert.Null(FileIOUtility.ReadFromBinaryFile<Sample>(path));
                File.WriteAllText(path, "not a serialized object");
                Assert.Null(FileIOUtility.ReadFromBinaryFile<Sample>(path));
            }
            finally { File.Delete(path); }
        }
    }
}
