/*
 * Draws a vertical level meter of 16 stacked bars, repainted on every posvalue change because of
 * AffectsRender.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// 电平表：posvalue 为点亮的灯格数，自下而上，最多 16 格
    /// </summary>
    public class CMeter : FrameworkElement
    {
        private const int LedCount = 16;

        public static readonly DependencyProperty posvalueProperty =
            DependencyProperty.Register("posvalue", typeof(int), typeof(CMeter),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public int posvalue
        {
            set { SetValue(posvalueProperty, value); }
            get { return (int)GetValue(posvalueProperty); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            double h = ActualHeight / LedCount;
            // Values above 16 light all bars, and zero or negative values light none.
            int lit = Math.Min(posvalue, LedCount);
            for (int i = 0; i < LedCount; i++)
            {
                Brush fill = Brushes.DimGray;
                if (i < lit)
                    fill = i >= LedCount - 2 ? Brushes.Red : (i >= LedCount - 5 ? Brushes.Gold : Brushes.LimeGreen);
                // Each bar is ActualHeight/16 tall with a 1-pixel gap. Math.Max keeps the height
                // non-negative when the control is under 16 pixels high, since Rect rejects
                // negative sizes.
                dc.DrawRectangle(fill, null, new Rect(0, ActualHeight - (i + 1) * h + 1, ActualWidth, Math.Max(h - 1, 0)));
            }
        }
    }
}
