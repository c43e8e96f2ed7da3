/*
 * Plain data holder for an error entry: a message, two menu strings, a jump string, unit and
 * position numbers, and a DateTime kept in Data.
 */
using System;

namespace MatrixSystemEditor.common
{
    public class XError
    {
        public int NumberPosition { get; set; }

        public string strMessage { get; set; }

        public string strMenu1 { get; set; }

        public string strMenu2 { get; set; }

        public int Unit { get; set; }

        public int RM { get; set; }

        public int ExtensionRM { get; set; }

        public int Position { get; set; }

        public DateTime Data { get; set; }

        public string strJump { get; set; }
    }
}
