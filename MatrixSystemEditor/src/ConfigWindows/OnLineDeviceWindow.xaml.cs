/*
 * Lists online devices that the search page does not already hold, lets the user tick them or add
 * devices by hand, and hands the chosen ones to the SeachDevicePage singleton. Once the window
 * loads, a one-second timer queues Refresh onto the UI thread. Refresh merges
 * CMatrixData.matrixData.OnlineDevInfos into nDevInfos, flags devices that match another entry but
 * have a different IP, and sorts the list by DeviceID. RefreshClick clears the list, asks the main
 * window to rescan and runs Refresh again after a delay, with iCoudSend limiting how often it can
 * do so. AddClick keeps only the selected entries, registers them and closes the dialog with
 * DialogResult true.
 */
using localAVS.ViewModels.VMSGModule;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MatrixSystemEditor.Language;
using Lib.Controls;
using DanteLib;
using MatrixSystemEditor.PaageLeveI;
using MatrixSystemEditor.ViewModels;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.ObjectModel;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// OnLineDeviceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OnLineDeviceWindow : Window
    {
        /// <summary>
        /// The Elapsed handler runs on a thread-pool thread, not the UI thread, so anything it does
        /// to the UI must go through the Dispatcher.
        /// </summary>
        System.Timers.Timer timer;

        /// <summary>
        /// Bound to lb through DataContext. Holds entries merged in by Refresh and entries added by
        /// hand in AddDevice_Click, and AddClick removes the unselected ones from it.
        /// </summary>
        private ObservableCollection<NDevInfo> nDevInfos = new ObservableCollection<NDevInfo>();


        /// <summary>
        /// Set to false by RefreshClick and set back to true by the timer. While it is false,
        /// further refresh clicks only show a warning.
        /// </summary>
        private bool iCoudSend = true;
        /// <summary>
        /// Counts timer ticks and is never reset by a click. It goes 1, 2, 3, then resets, so the
        /// refresh lock clears between one and three seconds after a click.
        /// </summary>
        private int MCount;

        public MainWindow MainWindow;

        public OnLineDeviceWindow()
        {
            InitializeComponent();

            timer = new System.Timers.Timer();//创建一个Timer实例

            timer.Interval = 1000;//间隔时间为1000ms=1s

            timer.AutoReset = true;//设置是执行一次（false）还是一直执行(true)       

            // Setting Enabled to true starts the timer right away, which is why it is stopped
            // again below.
            timer.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件  

            timer.Elapsed += Timer_Elapsed;// 查询 

            // Keeps Refresh from running before Loaded, which starts the timer again.
            timer.Stop();

            this.Loaded += OnLineDeviceWindow_Loaded;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            MCount++;
            // Refresh changes the bound collection and controls, so it must run on the UI thread
            // rather than this thread-pool thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Refresh();
            }));
            if (MCount > 2)
            {
                iCoudSend = true;
                MCount = 0;
            }
        }



        private void OnLineDeviceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            base.OnClosed(e);
        }

        /// <summary>
        /// Worked out again on every Refresh. It is true when any online device matches a listed
        /// one that has a different IP.
        /// </summary>
        private bool haveSameIDDevice;

        /// <summary>
        /// Makes the duplicate-ID warning appear only once, until RefreshClick resets this flag.
        /// </summary>
        private bool haveShowSameIDDevice;

        /// <summary>
        /// 刷新系统设置中的设备在线状态
        /// </summary>
        private void Refresh()
        {
            // Cleared first so the warning reflects only the current online list.
            haveSameIDDevice = false;
            foreach (NDevInfo info in CMatrixData.matrixData.OnlineDevInfos)
            {
                bool same = false;
                // Devices already in the search page's list are never offered again.
                foreach (var item in DanteLib.SingleTon<SeachDevicePage>.GetInstance().m_devInfoList)
                {
                    if (info.isSameDevice(item))
                    {
                        //如果是扫描出来的设备
                        same = true;
                        break;
                    }
                }
                if (!same)
                {
                    // A match with the same IP means the entry is already listed. A match with a
                    // different IP marks both as conflicting, and the loop goes on so that every
                    // conflicting entry is flagged.
                    foreach (NDevInfo i1 in nDevInfos)
                    {
                        if (info.isSameDevice(i1))
                        {
                            if (info.IpAddress == i1.IpAddress)
                            {
                                same = true;
                                break;
                            }
                            else
                            {
                                haveSameIDDevice = true;
                                info.HaveSameIDEnable = false;
                                i1.HaveSameIDEnable = false;
                            }
                        }
                    }
                }

                // A conflicting device is still added, while a device that is not valid is never
                // added.
                if (!same && info.isValidDevice)
                {
                    nDevInfos.Add(info);
                }
            }
            // Sorts in place so the bound collection stays the same object.
            sortDeviceByDeviceId(nDevInfos);
            lb.DataContext = nDevInfos;
            // The button stays disabled until RefreshClick turns it back on.
            if (haveSameIDDevice && !haveShowSameIDDevice)
            {
                addBtn.IsEnabled = false;
                haveShowSameIDDevice = true;
                MessageBox.Show(LocalizationXamlManager.GetString("SameIDMessageName"), LocalizationXamlManager.GetString("WarningName"));
            }
        }

        /// <summary>
        /// A strict comparison, so devices with equal IDs are never swapped and the sort keeps
        /// their order.
        /// </summary>
        private bool less(NDevInfo info1, NDevInfo info2)
        {
            return info2.DeviceID > info1.DeviceID;
        }

        private void sortDeviceByDeviceId(ObservableCollection<NDevInfo> devices)
        {
            // Insertion sort. For IDs [3,1,2]: at i=1 it swaps to [1,3,2], and at i=2 it swaps 2
            // and 3 to get [1,2,3].
            for (int i = 0; i < devices.Count; i++)
            {
                for (int j = i; j > 0 && less(devices[j], devices[j - 1]); j--)
                {
                    swap(devices, j, j - 1);
                }
            }
        }

        private void swap(ObservableCollection<NDevInfo> infos, int i, int j)
        {
            NDevInfo tmep = infos[i];
            infos[i] = infos[j];
            infos[j] = tmep;
        }

        /// <summary>
        /// 系统设置 - 1s刷新时钟   和 1分钟自动刷新
        /// </summary>
        public void RefreshbyTimerTick()
        {
            // Uses the same merge rules as Refresh, but afterwards it also registers every entry
            // with the search page without waiting for selection.
            haveSameIDDevice = false;
            #region//数据处理
            foreach (NDevInfo info in CMatrixData.matrixData.OnlineDevInfos)
            {
                bool same = false;
                foreach (var item in DanteLib.SingleTon<SeachDevicePage>.GetInstance().m_devInfoList)
                {
                    if (info.isSameDevice(item))
                    {
                        //如果是扫描出来的设备
                        same = true;
                        break;
                    }
                }

                if (!same)
                {
                    foreach (NDevInfo i1 in nDevInfos)
                    {
                        if (info.isSameDevice(i1))
                        {
                            if (info.IpAddress == i1.IpAddress)
                            {
                                same = true;
                                break;
                            }
                            else
                            {
                                haveSameIDDevice = true;
                                info.HaveSameIDEnable = false;
                                i1.HaveSameIDEnable = false;
                            }
                        }
                    }
                }
                if (!same && info.isValidDevice)
                {
                    nDevInfos.Add(info);
                }
            }
            #endregion

            #region//排序
            // The second orderby becomes the main key, so the list ends up sorted by MachineID,
            // with ties kept in DeviceID order because OrderBy is stable. This builds a new
            // collection, so lb has to be bound again.
            nDevInfos = new ObservableCollection<NDevInfo>(from i in nDevInfos orderby i.DeviceID orderby i.MachineID select i);
            #endregion

            lb.DataContext = nDevInfos;//显示数据

            // Every entry is registered, including ones added by hand and ID_34 machines, which
            // AddClick leaves out.
            foreach (NDevInfo info in nDevInfos)
            {
                info.IsLocalDevice = false;
                //如果是在线设备则只刷新设备的状态 并且单例的数据增加
                SingleTon<SeachDevicePage>.GetInstance().AddDevInfoTo_DbGridList(info, false, false);
            }
            SingleTon<SeachDevicePage>.GetInstance().resortDeviceAndRefresh();

            // DialogResult is set only when it already has a value.
            if (DialogResult.HasValue)
            {
                this.DialogResult = true;
            }
        }


        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            InputHexDialog dlg = new InputHexDialog();
            dlg.Background = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
            var res = dlg.ShowDialog();

            if (res == true)
            {
                // The button's Tag holds the machine ID. Convert.ToInt16 throws if the Tag cannot
                // be converted.
                int machineId = Convert.ToInt16(fe.Tag);

                NDevInfo info = new NDevInfo()
                {
                    DeviceID = dlg.devID,
                    IsLocalDevice = true,
                    MachineID = machineId,
                    pFirmwareVer = new byte[2] { 1, 0 },
                    Status = new StatusControl()
                };
                // Sets a localized name for known machine IDs. ID_7 and any other ID leave
                // strDevName unset.
                switch (machineId)
                {
                    case (int)CMsgDevID.ID_6:
                        info.strDevName = LocalizationXamlManager.GetString("MatrixA8Name");
                        break;
                    case (int)CMsgDevID.ID_8:
                        info.strDevName = LocalizationXamlManager.GetString("RPM200Name");
                        break;
                    case (int)CMsgDevID.RVA200:
                        info.strDevName = LocalizationXamlManager.GetString("RVA200Name");
                        break;
                    case (int)CMsgDevID.RIO200:
                        info.strDevName = LocalizationXamlManager.GetString("RIO200Name");
                        break;
                    case (int)CMsgDevID.RVC1000:
                        info.strDevName = LocalizationXamlManager.GetString("RVC1000Name");
                        break;
                    case (int)CMsgDevID.RVC100D:
                        info.strDevName = LocalizationXamlManager.GetString("RVC100DName");
                        break;
                    case (int)CMsgDevID.ID_7:
                        break;

                }
                // The MachineID and DeviceID pair must be unique among all listed entries, online
                // or added by hand.
                foreach(var v in nDevInfos)
                {
                    if (v.MachineID == info.MachineID && v.DeviceID == info.DeviceID)
                    {
                        MessageBox.Show(LocalizationXamlManager.GetString("SameDeviceName"), LocalizationXamlManager.GetString("WarningName"));
                        return;
                    }
                }

                // Added at the end of the list. It only gets sorted on the next Refresh.
                nDevInfos.Add(info);
            }
            
        }

        /// <summary>
        /// 增加选中的设备
        /// </summary>
        private void AddClick(object sender, RoutedEventArgs e)
        {
            // Goes backwards so that removing an item does not skip the one after it.
            for (int i = nDevInfos.Count - 1; i >= 0; i--)
            {
                if (!nDevInfos[i].IsSelected)
                {
                    nDevInfos.Remove(nDevInfos[i]);
                }
            }

            foreach (NDevInfo info in nDevInfos)
            {
                info.IsLocalDevice = false;
                // ID_34 machines stay in the list but are not registered with the search page
                // grid.
                if (info.MachineID != (int)CMsgDevID.ID_34)
                {
                    SingleTon<SeachDevicePage>.GetInstance().AddDevInfoTo_DbGridList(info, false, false);
                }
            }
            SingleTon<SeachDevicePage>.GetInstance().resortDeviceAndRefresh();
            // After registering, asks the main window to sync all set information.
            CMDSender.sendMSG_WithoutData_toMainWin(SyncEventCode.SEARCH_DEVICE, SearchOffMode.SYNC_ALL_SET_INFORMATON);
            // Closes the dialog with a positive result.
            this.DialogResult = true;
        }

        /// <summary>
        /// 全选
        /// </summary>
        private void SelectedClick(object sender, RoutedEventArgs e)
        {
            // Sets each item to the opposite of the button's current state, then flips the button,
            // so the items and the button stay in step.
            foreach (NDevInfo info in nDevInfos)
            {
                info.IsSelected = !selectAllBtn.IsSelected;
            }
            selectAllBtn.IsSelected = !selectAllBtn.IsSelected;
        }
        /// <summary>
        /// 刷新设置中的在线设备列表
        /// </summary>
        private void RefreshClick(object sender, RoutedEventArgs e)
        {
            // This search request is sent on every click, even when the throttle below rejects the
            // refresh.
            CMDSender.sendMSG_WithoutData_toMainWin(SyncEventCode.SEARCH_DEVICE, SearchOffMode.SYNC_ALL_SET_INFORMATON);
            if (iCoudSend)
            {
                selectAllBtn.IsSelected = false;
                // Also throws away devices added by hand.
                nDevInfos.Clear();
                FrameworkElement fe = sender as FrameworkElement;
                // The clicked button stays disabled until the delayed Refresh has run.
                fe.IsEnabled = false;
                this.MainWindow.RefreshDevices_OnlinePage(true);

                // Gives devices time to answer before the list is rebuilt: 2 seconds in TCP mode,
                // 1 second otherwise.
                Task.Factory.StartNew(() =>
                {
                    if (CMatrixData.IsTcpMode)
                    {
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }).ContinueWith(_ =>
                {
                    // Lets the duplicate-ID warning appear again after this refresh.
                    haveShowSameIDDevice = false;
                   
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        Refresh();
                        fe.IsEnabled = true;
                        addBtn.IsEnabled = true;
                    }));
                }, TaskScheduler.Current);
                // Blocks further refreshes until the timer next resets the lock.
                iCoudSend = false;
            }
            else
            {
                MessageBox.Show("Too many refreshes in 3 seconds!");
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            //停止刷新 
            byte[] msgBody = new byte[1] { (byte)SearchOffMode.STOP_REFRESH };
            // Sends a one-byte STOP_REFRESH body to the command module so that refreshing stops
            // once the window has closed.
            Messenger.Notify((int)ViewModelID.cmdModule, (int)UIHeader.CmdModuleMsg, SyncEventCode.ON_LINE_WIN_Msg, msgBody);
        }
    }
}
