/*
 * Shows a device's IP and ID in a user control through two string dependency properties. When
 * either value changes, its callback copies the new string into the matching text element from the
 * XAML, devIp or devId, and requests a redraw.
 */
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.Controls
{
    public partial class DeviceIDControl : UserControl
    {
        private static string DefaultIP = "0.0.0.0";
        public static readonly DependencyProperty IpAndMac = DependencyProperty.Register(
            "IpAndMac",
            typeof(string),
            typeof(DeviceIDControl),
            new FrameworkPropertyMetadata(DefaultIP, FrameworkPropertyMetadataOptions.None, OnChangedIPChanged));

        private static string DefaultID = "00";
        /// <summary>
        /// Follows the same rule as IpAndMac, so the default "00" is not copied into devId.
        /// </summary>
        public static readonly DependencyProperty DevID = DependencyProperty.Register(
               "DevID",
               typeof(string),
               typeof(DeviceIDControl),
               new FrameworkPropertyMetadata(DefaultID, FrameworkPropertyMetadataOptions.None, OnChangedIDChanged));

        /// <summary>
        /// Bindings and XAML call SetValue directly, so logic added to these accessors would not
        /// run for them.
        /// </summary>
        public string deviceIp
        {
            set
            {
                SetValue(IpAndMac, value);
            }
            get
            {
                return (string)GetValue(IpAndMac);
            }
        }

        public string deviceId
        {
            set
            {
                SetValue(DevID, value);
            }
            get
            {
                return (string)GetValue(DevID);
            }
        }

        private static void OnChangedIPChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DeviceIDControl device = obj as DeviceIDControl;
            if (device != null)
            {
                var newValue = (string)args.NewValue;
                // devIp exists only after InitializeComponent has run in the constructor.
                device.devIp.Text = newValue;
                device.InvalidateVisual();
            }
        }
        private static void OnChangedIDChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DeviceIDControl device = obj as DeviceIDControl;
            if (device != null)
            {
                var newValue = (string)args.NewValue;
                device.devId.Text = newValue;
                device.InvalidateVisual();
            }
        }

        public DeviceIDControl()
        {
            InitializeComponent();
        }
    }
}
