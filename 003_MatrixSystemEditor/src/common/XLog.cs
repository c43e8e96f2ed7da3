using CSFileIO;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// Has no state or behaviour; the constructor does nothing.
    /// </summary>
    public class XLog
    {
        public XLog()
        {
        }
    }
}
