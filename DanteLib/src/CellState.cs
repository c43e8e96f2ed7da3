namespace DanteLib
{
    /// <summary>
    /// One cell of the routing grid, the binding source of its crosspoint and of the tree items.
    /// FRow and FCol place the cell; NRows and NCols give the size of the block it opens.
    /// </summary>
    public class CellState : NotificationObject
    {
        public int FRow { get; set; }
        public int FCol { get; set; }
        public int NRows { get; set; }
        public int NCols { get; set; }

        private bool _singleBool;
        /// <summary>
        /// The expand state of a tree device, kept on its first cell.
        /// </summary>
        public bool SingleBool
        {
            get { return _singleBool; }
            set { if (_singleBool != value) { _singleBool = value; NotifyPropertyChanged("SingleBool"); } }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { if (_isConnected != value) { _isConnected = value; NotifyPropertyChanged("IsConnected"); } }
        }

        private bool _isWaiting;
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { if (_isWaiting != value) { _isWaiting = value; NotifyPropertyChanged("IsWaiting"); } }
        }

        private bool _isSelect;
        public bool IsSelect
        {
            get { return _isSelect; }
            set { if (_isSelect != value) { _isSelect = value; NotifyPropertyChanged("IsSelect"); } }
        }
    }
}
