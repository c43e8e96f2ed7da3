using System.Windows;
using System.Windows.Controls;

namespace DanteLib
{
    /// <summary>
    /// A channel item of the left or top device tree. DeviceData binds IsConnected and
    /// MouseSelected to the cells of its row (FRow) or column (FCol).
    /// </summary>
    public class DeviceControlItem : ContentControl
    {
        public int FRow { get; set; }
        public int FCol { get; set; }

        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), typeof(DeviceControlItem), new PropertyMetadata(false));

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        public static readonly DependencyProperty MouseSelectedProperty =
            DependencyProperty.Register("MouseSelected", typeof(bool), typeof(DeviceControlItem), new PropertyMetadata(false));

        public bool MouseSelected
        {
            get { return (bool)GetValue(MouseSelectedProperty); }
            set { SetValue(MouseSelectedProperty, value); }
        }
    }
}
