/*
 * Value type that bundles a byte payload with its client, device, length, index and command
 * fields.
 */
using CommLibrary;

namespace MatrixSystemEditor
{
    public struct CutInfo
    {
        /// <summary>
        /// Copies of this struct share one array, so a change to its bytes shows in every copy.
        /// </summary>
        public byte[] Data;
        public Cilent _Cilent;
        public DeviceProvision _DeviceProvision;
        public int TotalLength;
        public int PartLength;
        public int TotalIndex;
        public int PartIndex;
        public int CMD;
    }
}
