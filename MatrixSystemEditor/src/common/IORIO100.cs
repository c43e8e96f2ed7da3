/*
 * Serializable subclass of IOCommon with no members of its own; the private constructor stops
 * other code from calling new on it.
 */
using MatrixSystemEditor.commom;
using System;

namespace MatrixSystemEditor.common
{
    [Serializable]
    public class IORIO100 : IOCommon
    {
        private IORIO100()
        {
        }
    }
}
