/*
 * Shows a device image in its own window, which closes on a click on the image or the button. On
 * closing it puts the owner's original content back in place of the wrapping Grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MatrixSystemEditor
{
    /// <summary>
    /// ImageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageWindow : Window
    {
        public ImageWindow()
        {
            InitializeComponent();
        }


        public ImageSource DeviceImageSource
        {
            get { return DeviceImage.Source; }
            set { DeviceImage.Source = value; }
        }
        private void DeviceImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Expects Owner.Content to be a Grid whose first visual child is the owner's original
            // content.
            Grid parent = Owner.Content as Grid;
            var child = VisualTreeHelper.GetChild(parent, 0) as UIElement;
            // The child must leave the Grid before becoming Content again, because an element can
            // have only one logical parent.
            parent.Children.Remove(child);
            Owner.Content = child;
        }
    }
}
