/*
 * A Slider whose Posvalue reads Value truncated to an int and writes an int back to it.
 */
using System.Windows.Controls;

namespace Lib.Controls
{
    /// <summary>
    /// 滑块，Posvalue 为整数位置
    /// </summary>
    public class CSlider : Slider
    {
        public int Posvalue
        {
            get { return (int)Value; }
            set { Value = value; }
        }
    }
}
