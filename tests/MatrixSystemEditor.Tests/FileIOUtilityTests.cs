/*
 * Round-trips objects through FileIOUtility's binary file helpers, checks that append grows the
 * file, and checks that DeepCopy gives independent copies. Reading an empty or non-serialized file
 * must give null. Built counts OnDeserialized calls, so a zero count shows that
 * Serializer.ReadFromBinary never built the object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CSFileIO;
using VersionLib;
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

        [Serializable]
        public class Built
        {
            /// <summary>
            /// This static counter is raised only by OnDeserialized.
            /// </summary>
            public static int count;
            [OnDeserialized]
            private void OnDeserialized(StreamingContext context) { count++; }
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
                // Appending writes a second object after the first. A read still returns "A8",
                // because only the first object is read from the start.
                FileIOUtility.WriteToBinaryFile(path, new Sample { Name = "RIO" }, append: true);
                Assert.True(new FileInfo(path).Length > length);
                Assert.Equal("A8", FileIOUtility.ReadFromBinaryFile<Sample>(path).Name);

                // The copy and its Values list are new instances with equal contents.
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
                // GetTempFileName creates an empty file, so there is nothing to read.
                Assert.Null(FileIOUtility.ReadFromBinaryFile<Sample>(path));
                File.WriteAllText(path, "not a serialized object");
                Assert.Null(FileIOUtility.ReadFromBinaryFile<Sample>(path));

                // A type that a routing file cannot hold is not even built.
                FileIOUtility.WriteToBinaryFile(path, new Built());
                Assert.Null(Serializer.ReadFromBinary(path));
                // A count of 0 shows that no Built object was ever deserialized.
                Assert.Equal(0, Built.count);
            }
            finally { File.Delete(path); }
        }
    }
}
