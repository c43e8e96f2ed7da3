/*
 * Checks that VersionLib's Serializer writes a 16×16 routing table to a binary file and reads the
 * same bytes back. A path whose folder is a file makes SaveToBinary return false rather than
 * throw.
 */
using System.IO;
using VersionLib;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class DanteTests
    {
        [Fact]
        public void ARoutingSavedThroughVersionLibReadsBackEqual()
        {
            string path = Path.GetTempFileName();
            try
            {
                byte[] routing = new byte[16 * 16];
                routing[17] = routing[255] = 1;
                Assert.True(Serializer.SaveToBinary(new VersionInformation { ByteArrayData = routing }, path));
                Assert.Equal(routing, Serializer.ReadFromBinary(path).ByteArrayData);
                Assert.False(Serializer.SaveToBinary(new VersionInformation(), Path.Combine(path, "x.DANTE")));
            }
            finally { File.Delete(path); }
        }
    }
}
