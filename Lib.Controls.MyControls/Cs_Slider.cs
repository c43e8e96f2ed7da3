/*
 * Keeps m_valueNum as the last whole-step position and raises OnKaCs_SliderValueChanged only for
 * changes not made through ValueNum. ValueNum sets Value under the isCodeSet flag, and
 * OnValueChanged rounds the value, updates m_valueNum and checks the flag.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// 推子：0..190，每步 0.5dB，0 为 -80dB。只有用户拖动才发 OnKaCs_SliderValueChanged。
    /// </summary>
    public class Cs_Slider : Slider
    {
        public delegate void Cs_SliderValueChanged(object sender, int value);

        public event Cs_SliderValueChanged OnKaCs_SliderValueChanged;

        private int m_valueNum = 0;
        private bool isCodeSet = false;
        private string m_markStr = "";

        public int iTag { get; set; }

        public Cs_Slider()
        {
            Orientation = Orientation.Vertical;
            Minimum = 0;
            Maximum = 190;
            SmallChange = 1;
            LargeChange = 10;
            TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
        }

        public int ValueNum
        {
            get { return m_valueNum; }
            set
            {
                isCodeSet = true;
                try
                {
                    // Slider clamps Value to 0..190, so ValueNum = 200 leaves m_valueNum at 190.
                    Value = value;
                }
                finally
                {
                    // The flag is cleared in finally, so a throwing ValueChanged handler cannot
                    // leave it set and silence later drags.
                    isCodeSet = false;
                }
            }
        }

        /// <summary>
        /// 刻度：第一项为单位，其后为刻度的 dB 值，如 " dB, 15,   0,-10"
        /// </summary>
        public string MarkStr
        {
            get { return m_markStr; }
            set
            {
                m_markStr = value;
                DoubleCollection ticks = new DoubleCollection();
                string[] marks = value.Split(',');
                for (int i = 1; i < marks.Length; i++)
                {
                    // For example, " dB, 15,   0,-10" gives ticks 190, 160 and 140. Element 0, the
                    // unit, is skipped, and a non-numeric mark throws FormatException.
                    ticks.Add((double.Parse(marks[i]) + 80) * 2);
                }
                Ticks = ticks;
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // For example, a drag to 37.4 rounds to 37, Value is set to 37, and this method runs
            // again with an exact 37.
            int value = (int)Math.Round(newValue);
            if (value != newValue)
            {
                // 拖动时停在整步上，再次进入本方法
                Value = value;
                return;
            }
            // Repeated values, including the re-entry after rounding to the current position,
            // raise nothing.
            if (value == m_valueNum)
                return;
            m_valueNum = value;
            if (!isCodeSet && OnKaCs_SliderValueChanged != null)
                OnKaCs_SliderValueChanged(this, value);
        }
    }
}
