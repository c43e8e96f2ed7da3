using System.Windows;
using MatrixSystemEditor.common;

namespace MatrixSystemEditor
{
    /// <summary>
    /// 关于: the program's name and version, read from Setting.ini into CDefine by FirstWindow.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            nameTb.Text = CDefine.MatrixName;
            verTb.Text = CDefine.MatrixVer;
        }
    }
}
