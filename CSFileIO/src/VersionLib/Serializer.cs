using System;
using CSFileIO;

namespace VersionLib
{
    public static class Serializer
    {
        /// <summary>
        /// Writes obj to path; false when it could not be written.
        /// </summary>
        public static bool SaveToBinary(VersionInformation obj, string path)
        {
            try
            {
                FileIOUtility.WriteToBinaryFile(path, obj);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// null when the file holds no VersionInformation.
        /// </summary>
        public static VersionInformation ReadFromBinary(string path)
        {
            return FileIOUtility.ReadFromBinaryFile<VersionInformation>(path);
        }
    }
}
