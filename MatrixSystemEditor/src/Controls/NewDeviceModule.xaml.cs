global using CDeviceModule = MatrixSystemEditor.Controls.NewDeviceModule;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MatrixSystemEditor.common;

namespace MatrixSystemEditor.Controls
{
    /// <summary>
    /// 设备模块: the tile of one device in the device lists (DeviceConfigPage, and DspWindow under
    /// the name CDeviceModule). A click raises onclickEvent.
    /// </summary>
    public partial class NewDeviceModule : UserControl
    {
        public delegate void onClick(object sender, RoutedEventArgs e);
        public event onClick onclickEvent;

        public int appID;
        public int devID;
        public int iTag;
        public string DevMac;
        public byte[] pDevSNONumber;
        public byte[] pFirmwareVer;
        public bool isConnected;
        /// <summary> started after ReadyStopDevice; its tick lets the tile take clicks again </summary>
        public DispatcherTimer stopTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public NewDeviceModule()
        {
            InitializeComponent();
            stopTimer.Tick += (s, e) =>
            {
                stopTimer.Stop();
                IsEnabled = true;
            };
        }

        public string DeviceName { get { return nameTb.Text; } set { nameTb.Text = value; } }
        public string DevAddr { get { return addrTb.Text; } set { addrTb.Text = value; } }
        /// <summary> the device ID as hex text ("X4") </summary>
        public string DevId { get { return idTb.Text; } set { idTb.Text = value; } }

        /// <summary> only an A8 (the matrix) takes a TCP connection </summary>
        public bool isA8MachineValid { get { return appID == (int)MatrixDevice.StreamingAudioDecoder; } }

        public bool isSelected { set { selBorder.BorderBrush = value ? Brushes.Orange : Brushes.Transparent; } }

        /// <summary> no clicks while the device switch settles, until stopTimer ticks </summary>
        public void ReadyStopDevice()
        {
            IsEnabled = false;
        }

        public void setwarnningVisb(bool visible)
        {
            warnTb.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void module_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (onclickEvent != null)
            {
                onclickEvent(this, e);
            }
        }
    }
}
