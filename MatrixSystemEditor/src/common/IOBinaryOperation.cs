using System.IO;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// Raw byte files, such as the A8 memory file (25 blocks of 4113 bytes).
    /// </summary>
    public static class IOBinaryOperation
    {
        public static void writeBinaryToFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary> the length in bytes, 0 when the file does not exist </summary>
        public static long fileLength(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary> the first length bytes of the file (fewer if it is shorter) </summary>
        public static byte[] readBinaryFile(string path, int length)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                return reader.ReadBytes(length);
            }
        }
    }
}
