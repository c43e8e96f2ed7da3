/*
 * Blinks the led element while the timer runs by toggling its opacity between full and 0.3 every
 * 300 ms; stopSearch halts the timer and leaves the led dim.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 搜索指示灯: blinks while a search runs.
    /// </summary>
    public partial class SearchLed : UserControl
    {
        private DispatcherTimer blinkTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };

        public SearchLed()
        {
            InitializeComponent();
            // Any opacity below 1 jumps to full, and full drops back to 0.3.
            blinkTimer.Tick += (s, e) => led.Opacity = led.Opacity < 1 ? 1 : 0.3;
        }

        public void startSearch()
        {
            blinkTimer.Start();
        }

        public void stopSearch()
        {
            blinkTimer.Stop();
            led.Opacity = 0.3;
        }
    }
}
