/*
 * A user control showing two LEDs, one for communication and one for fault, driven by the
 * CommStatus and FaultStatus dependency properties. Setting either property, in code or by
 * binding, triggers a static change callback that copies the new value onto the matching LED
 * control. The fault callback also shows or collapses the fault area dkFault, treating LED_Yellow
 * as a hide signal rather than a color.
 */
using Lib.Controls;
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.Controls
{
    /// <summary>
    /// StatusControl.xaml 的交互逻辑
    /// </summary>
    public partial class StatusControl : UserControl
    {
        /// <summary>
        /// Both defaults are LED_Normal, and change callbacks fire only when a different value is
        /// set, so until then each LED keeps whatever state it starts with.
        /// </summary>
        private const LED_Status DefaultCommStatus = LED_Status.LED_Normal;
        private const LED_Status DefaultFaultStatus = LED_Status.LED_Normal;

        #region Dependency Properties

        public static readonly DependencyProperty CommStatusProperty =
            DependencyProperty.Register("CommStatus", typeof(LED_Status), typeof(StatusControl),
                new FrameworkPropertyMetadata(DefaultCommStatus, FrameworkPropertyMetadataOptions.None,
                    OnCommStatusChanged));

        public LED_Status CommStatus
        {
            set { SetValue(CommStatusProperty, value); }
            get { return (LED_Status)GetValue(CommStatusProperty); }
        }

        public static readonly DependencyProperty FaultStatusProperty =
            DependencyProperty.Register("FaultStatus", typeof(LED_Status), typeof(StatusControl),
                new FrameworkPropertyMetadata(DefaultFaultStatus, FrameworkPropertyMetadataOptions.None,
                    OnFaultStatusChanged));

        public LED_Status FaultStatus
        {
            set { SetValue(FaultStatusProperty, value); }
            get { return (LED_Status)GetValue(FaultStatusProperty); }
        }

        #endregion

        public StatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static because the callback is registered once for the type; the instance arrives as obj
        /// and is cast back, and anything that is not a StatusControl is ignored.
        /// </summary>
        private static void OnCommStatusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StatusControl control = obj as StatusControl;

            if (control != null)
            {
                LED_Status newStatus = (LED_Status)args.NewValue;
                // Writes only on an actual difference, avoiding a redundant LedStatus update.
                if (control.COMMLed.LedStatus != newStatus)
                    control.COMMLed.LedStatus = newStatus;
            }
        }

        private static void OnFaultStatusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StatusControl control = obj as StatusControl;

            if (control != null)
            {
                LED_Status newStatus = (LED_Status)args.NewValue;
                // Yellow never reaches FaultLed; it collapses the whole fault area instead, and
                // the LED keeps its last non-yellow state. Any other value shows the area again.
                if (newStatus != LED_Status.LED_Yellow)
                {
                    control.FaultLed.LedStatus = newStatus;
                    control.dkFault.Visibility = Visibility.Visible;
                }
                else
                {
                    control.dkFault.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
