/*
 * Draws a status lamp as a grey-outlined circle whose fill follows LedStatus: grey for LED_Normal,
 * and lime green, gold or red for the other values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// 指示灯的状态
    /// </summary>
    public enum LED_Status
    {
        LED_Normal,
        LED_Green,
        LED_Yellow,
        LED_Red
    }

    /// <summary>
    /// 指示灯：按 LedStatus 画一个圆灯
    /// </summary>
    public class CLed : Control
    {
        /// <summary>
        /// AffectsRender makes every LedStatus change rerun OnRender, so setting the property is
        /// all a caller needs to do.
        /// </summary>
        public static readonly DependencyProperty LedStatusProperty =
            DependencyProperty.Register("LedStatus", typeof(LED_Status), typeof(CLed),
                new FrameworkPropertyMetadata(LED_Status.LED_Normal, FrameworkPropertyMetadataOptions.AffectsRender));

        public LED_Status LedStatus
        {
            set { SetValue(LedStatusProperty, value); }
            get { return (LED_Status)GetValue(LedStatusProperty); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // 没给 Width/Height 时按 12x12 画
            return new Size(Math.Min(12, constraint.Width), Math.Min(12, constraint.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Grey also covers any value outside the four named ones.
            Brush fill = Brushes.Gray;
            switch (LedStatus)
            {
                case LED_Status.LED_Green: fill = Brushes.LimeGreen; break;
                case LED_Status.LED_Yellow: fill = Brushes.Gold; break;
                case LED_Status.LED_Red: fill = Brushes.Red; break;
            }
            // Taking the radius from the shorter side keeps the circle inside a non-square box,
            // centred in it.
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            dc.DrawEllipse(fill, new Pen(Brushes.DimGray, 1), new Point(ActualWidth / 2, ActualHeight / 2), r, r);
        }
    }
}
