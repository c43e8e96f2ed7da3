using System;

namespace VersionLib
{
    /// <summary>
    /// The content of a .DANTE routing file: the grid's crosspoints, one row after another.
    /// </summary>
    [Serializable]
    public class VersionInformation
    {
        public byte[] ByteArrayData { get; set; }
    }
}
