// Stand-in for MahApps.Metro's MetroWindow: a plain Window with the properties the program's XAML sets.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty WindowTransitionsEnabledProperty =
            DependencyProperty.Register("WindowTransitionsEnabled", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        /// <summary>
        /// Nothing in this stub reads this value, so setting it has no visible effect; in
        /// MahApps.Metro it turns the window's opening content transition on or off.
        /// </summary>
        public bool WindowTransitionsEnabled
        {
            get { return (bool)GetValue(WindowTransitionsEnabledProperty); }
            set { SetValue(WindowTransitionsEnabledProperty, value); }
        }

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty =
            DependencyProperty.Register("ShowMaxRestoreButton", typeof(bool), typeof(MetroWindow),
                new PropertyMetadata(true, (d, e) => ((MetroWindow)d).ApplyChrome()));

        /// <summary>
        /// Without it the window can only be minimized, as a tool window can.
        /// </summary>
        public bool ShowMaxRestoreButton
        {
            get { return (bool)GetValue(ShowMaxRestoreButtonProperty); }
            set { SetValue(ShowMaxRestoreButtonProperty, value); }
        }

        public static readonly DependencyProperty ShowTitleBarProperty =
            DependencyProperty.Register("ShowTitleBar", typeof(bool), typeof(MetroWindow),
                new PropertyMetadata(true, (d, e) => ((MetroWindow)d).ApplyChrome()));

        public bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        private void ApplyChrome()
        {
            WindowStyle = ShowTitleBar ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            if (!ShowMaxRestoreButton && ResizeMode != ResizeMode.NoResize)
                ResizeMode = ResizeMode.CanMinimize;
        }
    }
}
