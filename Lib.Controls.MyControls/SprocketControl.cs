/*
 * Draws 12 spokes around the centre. While IsIndeterminate is true, a DispatcherTimer advances
 * m_step and repaints, so the brightest spoke moves clockwise. Setting IsIndeterminate starts or
 * stops the timer and repaints once. When stopped, all spokes share one faint alpha.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lib.Controls
{
    /// <summary>
    /// 忙碌指示：IsIndeterminate 为 true 时辐条转动
    /// </summary>
    public class SprocketControl : FrameworkElement
    {
        private const int SpokeCount = 12;
        private int m_step = 0;
        private DispatcherTimer m_timer;

        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(SprocketControl),
                new PropertyMetadata(false, OnIsIndeterminateChanged));

        public bool IsIndeterminate
        {
            set { SetValue(IsIndeterminateProperty, value); }
            get { return (bool)GetValue(IsIndeterminateProperty); }
        }

        public SprocketControl()
        {
            m_timer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
            m_timer.Interval = TimeSpan.FromMilliseconds(80);
            m_timer.Tick += (s, e) =>
            {
                // The timer advances one step every 80 ms, so a full turn of 12 steps takes about
                // 960 ms.
                m_step = (m_step + 1) % SpokeCount;
                InvalidateVisual();
            };
        }

        private static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SprocketControl sp = (SprocketControl)d;
            if ((bool)e.NewValue)
                sp.m_timer.Start();
            else
                sp.m_timer.Stop();
            sp.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            Point c = new Point(ActualWidth / 2, ActualHeight / 2);
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            for (int i = 0; i < SpokeCount; i++)
            {
                // 转动时从当前辐条往后逐渐变淡
                byte alpha = IsIndeterminate ? (byte)(255 - ((i - m_step + SpokeCount) % SpokeCount) * 255 / SpokeCount) : (byte)96;
                Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(alpha, 64, 64, 64)), Math.Max(r / 6, 1));
                pen.StartLineCap = pen.EndLineCap = PenLineCap.Round;
                double a = 2 * Math.PI * i / SpokeCount;
                // Spoke 0 points straight up, and angles grow clockwise in screen coordinates.
                // Each spoke runs from half to nine tenths of the radius.
                Vector v = new Vector(Math.Sin(a), -Math.Cos(a));
                dc.DrawLine(pen, c + v * r * 0.5, c + v * r * 0.9);
            }
        }
    }
}
