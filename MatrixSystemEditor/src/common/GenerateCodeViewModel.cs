using System;
using System.ComponentModel;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// View model of the generate-code viewer (MainWindow.ShowCodeTb); the menu toggles IsShow.
    /// While IsShow is on, each frame sent to a device is appended to Code as one line of hex.
    /// </summary>
    public class GenerateCodeViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool isShow;
        public bool IsShow
        {
            get { return isShow; }
            set
            {
                isShow = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsShow"));
                }
            }
        }

        private string code = "";
        public string Code
        {
            get { return code; }
            set
            {
                code = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Code"));
                }
            }
        }

        public void Record(byte[] frame)
        {
            if (IsShow)
            {
                Code += Environment.NewLine + BitConverter.ToString(frame).Replace('-', ' ');
            }
        }
    }
}
