using System.ComponentModel;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// View model of the generate-code viewer (MainWindow.ShowCodeTb); the menu toggles IsShow.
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
    }
}
