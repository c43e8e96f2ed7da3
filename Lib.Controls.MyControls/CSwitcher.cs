/*
 * Adds display properties to a Button. IsSelected switches a SkyBlue highlight on or off. HeadInfo
 * and TxtContent both feed Content through one callback, so whichever changed last is shown.
 * ImgKind, MethodType and iTag are stored values with no behaviour in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// 开关按钮。点击只发 Click，不改 IsSelected：IsSelected 由调用者按数据设置。
    /// </summary>
    public class CSwitcher : Button
    {
        /// <summary>
        /// Change callbacks fire only on a real change, so the default false never touches
        /// Background, and setting the same value twice does nothing.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(CSwitcher),
                new PropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty HeadInfoProperty =
            DependencyProperty.Register("HeadInfo", typeof(object), typeof(CSwitcher),
                new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// This shares OnTextChanged with HeadInfo, so setting TxtContent overwrites a Content that
        /// HeadInfo put there, and the reverse.
        /// </summary>
        public static readonly DependencyProperty TxtContentProperty =
            DependencyProperty.Register("TxtContent", typeof(object), typeof(CSwitcher),
                new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty ImgKindProperty =
            DependencyProperty.Register("ImgKind", typeof(string), typeof(CSwitcher));

        public static readonly DependencyProperty MethodTypeProperty =
            DependencyProperty.Register("MethodType", typeof(string), typeof(CSwitcher));

        /// <summary>
        /// This is a plain CLR property, not a dependency property, so it cannot be a binding
        /// target.
        /// </summary>
        public int iTag { get; set; }

        public bool IsSelected
        {
            set { SetValue(IsSelectedProperty, value); }
            get { return (bool)GetValue(IsSelectedProperty); }
        }

        public object HeadInfo
        {
            set { SetValue(HeadInfoProperty, value); }
            get { return GetValue(HeadInfoProperty); }
        }

        public object TxtContent
        {
            set { SetValue(TxtContentProperty, value); }
            get { return GetValue(TxtContentProperty); }
        }

        public string ImgKind
        {
            set { SetValue(ImgKindProperty, value); }
            get { return (string)GetValue(ImgKindProperty); }
        }

        public string MethodType
        {
            set { SetValue(MethodTypeProperty, value); }
            get { return (string)GetValue(MethodTypeProperty); }
        }

        /// <summary>
        /// ClearValue drops the local SkyBlue so that the Background from the style or template
        /// shows again, rather than forcing a fixed colour.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CSwitcher sw = (CSwitcher)d;
            if ((bool)e.NewValue)
                sw.Background = Brushes.SkyBlue;
            else
                sw.ClearValue(BackgroundProperty);
        }

        // HeadInfo / TxtContent 是按钮上显示的文字
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CSwitcher)d).SetCurrentValue(ContentProperty, e.NewValue);
        }
    }
}
