/*
 * Plain window whose only behavior is loading its XAML content.
 */
using System.Windows;

namespace MatrixSystemEditor
{
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
