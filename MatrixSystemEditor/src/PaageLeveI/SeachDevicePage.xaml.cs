/*
 * Keeps the device list page: a grid bound to an observable device list that scan replies fill,
 * replace, age out and sort. Scans start from the refresh button or the main window. They run
 * through a UDP client or through the shared device scanner, whose begin and stop events are
 * hooked in TCP mode and marshalled onto the UI thread. When a scan stops, one verify socket per
 * scanned address connects on port 5000 and asks for device IDs. Their bytes go through a shared
 * frame parser that hands whole frames to the main window. Reported devices pass through
 * AddDevinfo_toDGrid or CheckDevice, which count up every online row's ack counter, replace the
 * matching row, file devices into A8 and other lists to work out port positions, and rebuild the
 * shared scan list in device-ID order.
 */
using MatrixSystemEditor.common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lib.Controls;
using CommLibrary;
using System.Collections.ObjectModel;
using localAVS.ViewModels.VMSGModule;
using MatrixSystemEditor.Language;
using MatrixSystemEditor.Scanner;

namespace MatrixSystemEditor.PaageLeveI
{
    /// <summary>
    /// Interaction logic for SeachDevicePage.xaml
    /// </summary>
    public partial class SeachDevicePage : Page
    {
        /// <summary>
        /// Marks the grid row that matches the given device on both MachineID and DeviceID as local
        /// and shows the localized offline status. A8 devices (MachineID 6) are never matched.
        /// Every match also raises the global flag telling the loader that opened data is not fully
        /// finished. Rows are checked in parallel, and each iteration pauses at least 1 ms.
        /// </summary>
        public void setOfflineWitthDebinfo(NDevInfo ndev)
        {
            if (ndev != null)
            {
                Parallel.For(0, this.m_devInfoList.Count, (int i) =>
                 {
                     Thread.Sleep(1);
                     if (ndev.MachineID == m_devInfoList[i].MachineID && ndev.DeviceID ==
                     m_devInfoList[i].DeviceID && ndev.MachineID != 6)
                     {
                         m_devInfoList[i].IsLocalDevice = true;
                         m_devInfoList[i].status = LocalizationXamlManager.GetString("OffLineName");
                         CMatrixData.load_OpenDataNotFullyFinished = true;
                     }
                 });
            }
        }
        /// <summary>
        /// Byte buffer shared by every instance and every receive path; verifyReadByte grows it one
        /// byte at a time until a whole frame is in it, then hands the frame on and empties it.
        /// </summary>
        private static List<byte> m_scanData = new List<byte>();

        #region field
        /// <summary>
        /// Do when updating.
        /// </summary>
        public delegate void updateDo();

        /// <summary>
        /// Counted up by each startScan call and set back to 0 whenever a device report is added
        /// through CheckDevice or AddDevinfo_toDGrid.
        /// </summary>
        private int scanTimes;
        /// <summary>
        /// One client per address in the scanner's scanedIpList, at the same index; the array is
        /// rebuilt in stopScanUpdate and read by index in onVerifyConnected.
        /// </summary>
        private NetCilent[] verifyClient;
        /// <summary>
        /// The three temp fields and lastDoubleClickDevice are what saveAllFinished copies into the
        /// config page before it opens it.
        /// </summary>
        private int tempAppId;
        private int tempDeviceId;
        private string tempIP;
        private NDevInfo lastDoubleClickDevice;
        /// <summary>
        /// Left-button press counter used by the preview mouse handler; only Page_Loaded sets it
        /// back to 0.
        /// </summary>
        private int count;

        #region Property
        /// <summary>
        /// Main windows
        /// </summary>
        public MainWindow _parentWin { get; set; }

        /// <summary>
        /// Observable list for devices.
        /// </summary>
        public ObservableCollection<NDevInfo> m_devInfoList = new ObservableCollection<NDevInfo>();
        /// <summary>
        /// Temp List for devices,just for temp.
        /// </summary>
        public List<NDevInfo> temp_devInfoList = new List<NDevInfo>();
        /// <summary>
        /// Show devices whether exsited in page,devices that list on the page
        /// </summary>
        public bool isExistDevice
        {
            get
            {
                // True as soon as the grid holds any row, online or local.
                return m_devInfoList.Count > 0;
            }
        }
        public bool isA8MachineExist
        {
            get
            {
                // True when any grid row is an A8 (MachineID 6).
                return isA8Machin_TCPExist();
            }
        }
        /// <summary>
        /// ASMC DeviceList
        /// </summary>
        private List<NDevInfo> A8DeviceList = new List<NDevInfo>();
        /// <summary>
        /// Flag to indecate is frist loaded.
        /// </summary>
        private bool FirstLoad = true;
        /// <summary>
        /// Others device.
        /// </summary>
        private List<NDevInfo> OtherDeviceList = new List<NDevInfo>();
        /// <summary>
        /// Devices infos that have scanned.
        /// </summary>
        private List<DeviceProvision> scanDevList = new List<DeviceProvision>();

        /// <summary>
        /// Indecate page could switch to Next.
        /// </summary>
        public bool iCouldEnter = true;
        /// <summary>
        /// Double Click's Time.
        /// </summary>
        private DateTime oldClikTIme = DateTime.Now;
        #endregion
        #endregion
        #region method
        /// <summary>
        /// Constructor
        /// </summary>
        public SeachDevicePage()
        {
            // The grid is bound straight to m_devInfoList, so every add, remove or swap on that
            // collection shows up in the grid.
            this.InitializeComponent();
            if (m_devInfoList == null)
            {
                m_devInfoList = new ObservableCollection<NDevInfo>();
            }
            this.devGrid.ItemsSource = this.m_devInfoList;
            if (this.scanDevList == null)
            {
                scanDevList = new List<DeviceProvision>();
            }
            if (this.verifyDevList == null)
            {
                verifyDevList = new List<NDevInfo>();
            }

        }
        private void doStopScanCMD(byte[] obj)
        {

        }
        /// <summary>
        /// Linear search that stops at the first A8 row; an empty list gives false.
        /// </summary>
        private bool isA8Machin_TCPExist()
        {
            bool isexise = false;
            for (int i = 0; i < m_devInfoList.Count; i++)
            {
                if (m_devInfoList[i].MachineID == 6)
                {
                    isexise = true;
                    break;
                }
            }
            return isexise;
        }

        public void AddDevInfoTo_DbGridList(NDevInfo devInfo, bool isNeedRefresh, bool isNeedSorted)
        {
            // Image is set first; a non-A8 device then starts with a yellow fault LED. In offline
            // load/save mode the device is marked local before it reaches the grid, which keeps a
            // newly found device local unless it is found among the online devices.
            devInfo = this.setBitmapImage(devInfo);
            if (devInfo.MachineID != 6 /*A8*/)
            {
                devInfo.statusControl.FaultStatus = LED_Status.LED_Yellow;
            }
            if (CMatrixData.OXLoadSaveOffLine)
            {
                devInfo.IsLocalDevice = true;
            }
            AddDevinfo_toDGrid(devInfo, isNeedRefresh, isNeedSorted);
        }

        /// <summary>
        /// Clear UPD's Socket and Events
        /// </summary>
        public void clear()
        {
            // Closes the scanner's socket before unhooking the events; in non-TCP mode only the
            // socket is closed, as no events were hooked.
            if (CMatrixData.devScan != null)
            {
                CMatrixData.devScan.clearSocket();
            }
            this.dropReceiveEvent();
        }

        /// <summary>
        /// Remove Scan List ,Just show Online machin
        /// </summary>
        public void RefreshListUpdate()
        {
            // Walks backwards so that removing a row does not shift the rows still to be checked.
            // Only rows whose comm LED is green are kept.
            for (int i = m_devInfoList.Count - 1; i >= 0; i--)
            {
                if (m_devInfoList[i].Status.CommStatus != LED_Status.LED_Green)
                {
                    m_devInfoList.Remove(m_devInfoList[i]);
                }
            }
        }
        /// <summary>
        /// Clear The Devices List.
        /// </summary>
        public void ClearListUpdate()
        {
            m_devInfoList.Clear();
        }
        /// <summary>
        /// Drop TCP/UDP Reveice Event.
        /// </summary>
        public void dropReceiveEvent()
        {
            // Undoes initialSocket_and_Data. New delegate instances still remove the earlier
            // handlers because delegates compare by target and method; each call removes one
            // subscription.
            if (CMatrixData.IsTcpMode)
            {
                CMatrixData.devScan.onUDPBeinScanEvent -= new DeviceScaner.onDeviceBeginScan(onScanBegin);
                CMatrixData.devScan.onUDPStopScanEvent -= new DeviceScaner.onDeviceStopScan(onScanStop);
                CMatrixData.devScan.onScanChangedEvent -= new DeviceScaner.onDeviceScanChanged(onScanChanged);
            }
        }
        /// <summary>
        /// Invoke function.
        /// </summary>
        /// <param name="fdo">Delegate function.</param>
        public void dtInvoke(updateDo fdo)
        {
            // Queues the delegate on the UI thread at Background priority and returns at once, so
            // fdo runs after the caller has moved on.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
            {
                fdo();
            }));
        }

        public void enableFirstLoaded()
        {
            // Lets the next Page_Loaded set the main window's checkBegin flag again.
            this.FirstLoad = true;
        }

        /// <summary>
        /// Returns the rows of one MachineID in grid order, whatever their IP; each row pauses at
        /// least 1 ms.
        /// </summary>
        public List<NDevInfo> iteral_getMachineList(int devType)
        {
            List<NDevInfo> list = new List<NDevInfo>();
            foreach (NDevInfo devInfo in m_devInfoList)
            {
                System.Threading.Thread.Sleep(1);
                if (devInfo.MachineID == devType)
                {
                    list.Add(devInfo);
                }
            }
            return list;
        }
        public void clearTepmList()
        {
            // Empties both classification lists and the grid; temp_devInfoList is left as it is.
            this.A8DeviceList.Clear();
            this.OtherDeviceList.Clear();
            m_devInfoList.Clear();

        }
        public List<NDevInfo> iteral_getMachineMatrixSeries_strDeviceIDList()
        {
            List<NDevInfo> result = new List<NDevInfo>();
            // With no connected IP there is nothing to compare against, so an empty list comes
            // back.
            string conIP = NetCilent.netCilent.strConnectedIP;
            if (conIP == null)
            {
                return result;
            }
            foreach (NDevInfo devInfo in m_devInfoList)
            {
                System.Threading.Thread.Sleep(1);
                // Only A8 rows at the connected address are returned.
                if (devInfo.MachineID == 6 && devInfo.IpAddress.Equals(conIP))
                {
                    result.Add(devInfo);
                }

            }
            return result;
        }
        public List<NDevInfo> iteral_getMachineRPMSeries_strDeviceIDList()
        {
            List<NDevInfo> result = new List<NDevInfo>();
            string conIP = NetCilent.netCilent.strConnectedIP;
            if (conIP == null)
            {
                return result;
            }
            foreach (NDevInfo devInfo in m_devInfoList)
            {
                System.Threading.Thread.Sleep(1);
                // MachineID 8 or 10 at the connected address; MachineID 10 is also returned by the
                // RVC series getter below.
                if (devInfo.MachineID == 8 || devInfo.MachineID == 10)
                {
                    if (devInfo.IpAddress.Equals(conIP))
                    {
                        result.Add(devInfo);
                    }
                }

            }
            return result;
        }
        public List<NDevInfo> iteral_getMachineRVCSeries_strDeviceIDList()
        {
            List<NDevInfo> result = new List<NDevInfo>();
            string conIP = NetCilent.netCilent.strConnectedIP;
            if (conIP == null)
            {
                return result;
            }
            foreach (NDevInfo devInfo in m_devInfoList)
            {
                System.Threading.Thread.Sleep(1);
                // MachineID 9, 21 or 10 at the connected address.
                if (devInfo.MachineID == 9 || devInfo.MachineID == 21 || devInfo.MachineID == 10)
                {
                    if (devInfo.IpAddress.Equals(conIP))
                    {
                        result.Add(devInfo);
                    }
                }

            }
            return result;
        }
      
        public void refreshDataList()
        {
        }


        public void scanDeviceLoop()
        {

        }
        /// <summary>
        /// Files the device into the A8 list (MachineID 6) or the other list, then works out
        /// PositionInfo for every non-A8 device. It returns the stored instance when one matches on
        /// DeviceID and MachineID, so callers get the list entry rather than a fresh object.
        /// A device already in a list is replaced by the new report, so each device is listed once.
        /// </summary>
        public NDevInfo ScanNewDevice(NDevInfo devInfo)
        {

            // The A8 list is what other devices are positioned against; every other machine type
            // goes into OtherDeviceList.
            if (devInfo.MachineID == 6)
            {
                A8DeviceList.RemoveAll(devInfo.isSameDevice);
                A8DeviceList.Add(devInfo);
            }
            else
            {
                OtherDeviceList.RemoveAll(devInfo.isSameDevice);
                OtherDeviceList.Add(devInfo);
            }

            foreach (NDevInfo temp in OtherDeviceList)
            {
                Thread.Sleep(1);
                foreach (NDevInfo temp2 in this.A8DeviceList)
                {
                    Thread.Sleep(1);
                    // Integer division gives 1 only when the other ID lies from the A8 ID up to
                    // just under twice it. The remainder is then the offset from the A8 ID. For
                    // example, an A8 with ID 0x1000 and a device with ID 0x1050 give 1 and 0x50,
                    // so the device is reported on RD1.
                    if (temp.DeviceID / temp2.DeviceID == 1)
                    {
                        if (
                            temp.DeviceID % temp2.DeviceID == 0x50 ||
                            temp.DeviceID % temp2.DeviceID == 0xF1 ||
                            temp.DeviceID % temp2.DeviceID == 0x90 ||
                            temp.DeviceID % temp2.DeviceID == 0xA0 ||
                            temp.DeviceID % temp2.DeviceID == 0xB0)
                        {
                            temp.PositionInfo = "Connected to the RD1(9/10) port of " + temp2.strDevName + " " + temp2.DeviceID.ToString("x4");
                        }
                        else
                        {
                            // Offsets 0x60, 0xF2, 0xC0, 0xD0 and 0xE0 map to RD2. Any other offset
                            // leaves PositionInfo as it was, so an earlier text stays.
                            if (temp.DeviceID % temp2.DeviceID == 0x60 || temp.DeviceID % temp2.DeviceID == 0xF2 ||
                                temp.DeviceID % temp2.DeviceID == 0xC0 || temp.DeviceID % temp2.DeviceID == 0xD0 ||
                                temp.DeviceID % temp2.DeviceID == 0xE0)
                            {
                                temp.PositionInfo = "Connected to the RD2(11/12) port of " + temp2.strDevName + " " + temp2.DeviceID.ToString("x4");
                            }
                        }
                    }

                    if (devInfo.DeviceID == temp.DeviceID && devInfo.MachineID == temp.MachineID)
                    {
                        devInfo = temp;
                    }
                    else if (devInfo.DeviceID == temp2.DeviceID && devInfo.MachineID == temp2.MachineID)
                    {
                        devInfo = temp2;
                    }
                }
            }
            foreach (NDevInfo temp2 in this.OtherDeviceList)
            {
                Thread.Sleep(1);
                foreach (NDevInfo temp3 in this.OtherDeviceList)
                {
                    Thread.Sleep(1);
                    // A device whose ID is exactly one more than another's is linked to it. For
                    // example, 0x1051 gets "Link to" the 0x1050 device. When several devices
                    // match, the last one in list order sets the text.
                    if (temp2.DeviceID - temp3.DeviceID == 1)
                    {
                        temp2.PositionInfo = "Link to " + temp3.strDevName + " " + temp3.DeviceID.ToString("X4");
                    }
                }
            }
            return devInfo;
        }
        /// <summary>
        /// Synchronize Led Status.
        /// </summary>
        /// <param name="apid">ApID's value.</param>
        /// <param name="devid">DevID's Value.</param>
        /// <returns>Led Status.</returns>
        public LED_Status syncLed(int apid, int devid)
        {
            // LED_Normal is returned when no row matches; otherwise the first match's comm LED is
            // returned.
            LED_Status retVal = LED_Status.LED_Normal;

            foreach (NDevInfo dinfo in this.m_devInfoList)
            {
                if (dinfo.DeviceID == devid && dinfo.MachineID == apid)
                {
                    retVal = dinfo.Status.CommStatus;
                    break;
                }
            }

            return retVal;
        }
        public void ScanWithUdpClient()
        {
            // Marks the UDP client as not connected before sending, then queues the temp-list
            // reset on the UI thread. The scan command is sent without waiting for that reset to
            // run.
            NetUdpClient.netUdpClient.Connected = false;
            dtInvoke(this.startScanUpdate);// Begin Update UI
            CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
        }
        /// <summary>
        /// Mark the selected device as connected and all others as not connected.
        /// </summary>
        public void setColumnCellStatus()
        {

            // SelectedIndex is used as an index into m_devInfoList, which the grid shows. No
            // selection (-1) changes nothing.
            int index = this.devGrid.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            // The refresh button stays disabled until updateDisconnect turns it back on.
            this.btnRefresh.IsEnabled = false;
            for (int i = 0; i < m_devInfoList.Count; i++)
            {
                Thread.Sleep(1);
                if (index == i)
                {
                    m_devInfoList[i].isConnected = true;
                    System.Diagnostics.Debug.WriteLine("select click index {0} as isconnected ", i);
                }
                else
                {
                    m_devInfoList[i].isConnected = false;
                }
            }
        }
        public void setFaultStatus(string ipaddress, bool isRed)
        {
            // Only a red report acts, so this never clears a red LED it set earlier.
            if (!isRed)
            {
                return;
            }
            // Runs on the UI thread and turns the fault LED red on every A8 row at that address.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                foreach (NDevInfo temp in m_devInfoList)
                {
                    Thread.Sleep(1);
                    if (temp.MachineID == 6 && temp.IpAddress.Equals(ipaddress))
                    {
                        temp.statusControl.FaultStatus = LED_Status.LED_Red;
                    }
                }
            }
            ));
        }
        public void setVerifyClientConnect(int index)
        {
            // verifyClient must already be sized by stopScanUpdate; index is read from the array
            // before it is checked against scanedIpList.
            if (verifyClient[index] == null)
            {
                verifyClient[index] = new NetCilent();
                // The receive, connect and disconnect handlers are hooked once, when the client is
                // created; a reused client is only disconnected before it connects again.
                verifyClient[index].ReceiveByteEvent += new Cilent.onByteReceive(onVerifyReceiveByte);
                verifyClient[index].onConnectedEvent += new Cilent.onConnected(onVerifyConnected);
                verifyClient[index].onDisconnectEvent += new Cilent.onDisconnect(onVerifyDisconnected);
            }
            else
            {
                if (verifyClient[index].isConnected())
                {
                    verifyClient[index].disConnect();
                }
            }
            if (index >= 0 && index < CMatrixData.devScan.scanedIpList.Count)
            {
                string ipaddr = CMatrixData.devScan.scanedIpList[index].RouterAddr;
                System.Diagnostics.Debug.WriteLine(">>> verify ip is :..." + ipaddr);
                try
                {
                    // An address of one character or less is skipped without connecting.
                    if (ipaddr.Length > 1)
                    {
                        verifyClient[index].connectPort = 5000;
                        // Connecting fires onVerifyConnected, which sends the scan-IDs command
                        // over this socket.
                        verifyClient[index].connect(ipaddr);
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // A socket error closes this client if it is still connected; any other
                    // exception is only written to the debug output.
                    if (verifyClient[index] != null && verifyClient[index].isConnected())
                    {
                        verifyClient[index].disConnect();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("\n");
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                    System.Diagnostics.Debug.WriteLine("\n verfiscoket  connect failure with index tag {0}", index);
                }
            }
        }
        public void startScan()
        {
            // ScanDevList is emptied and the count label reset before the scan starts.
            scanTimes++;
            CMatrixData.matrixData.ScanDevList.Clear();
            this.lbDevCount.Text = "0";// Clear label value;
            // When the scanner failed to load, no scan is started and only a debug line is
            // written.
            if (!CMatrixData.devScan.isLoadedFailure)
            {//begin scan port 3333

                CMatrixData.devScan.startScan();
                System.Diagnostics.Debug.WriteLine("begin refresh..............");

                System.Diagnostics.Debug.WriteLine("begin refresh.over............");


            }
            else
            {
                System.Diagnostics.Debug.WriteLine("socket scan errored...............");
            }
        }
        public void startScanTimer()
        {
        }
        /// <summary>
        /// Begin Update UI.
        /// </summary>
        public void startScanUpdate()
        {
            // Runs at scan begin, on the UI thread through dtInvoke, and empties the per-scan
            // lists that AddDevinfo_toDGrid and verification fill.
            temp_devInfoList.Clear();
            verifyDevList.Clear();
        }
        public void stopScanTimer()
        {
        }

        public void StartScanTimer()
        {
        }
        /// <summary>
        /// End Update UI.
        /// </summary>
        public void stopScanUpdate()
        {
            // In TCP mode with the main client connected, nothing is done: the grid is not
            // re-enabled and no verify sockets are built.
            if (CMatrixData.IsTcpMode && NetCilent.netCilent.isConnected())
            {
                return;
            }

            this.devGrid.IsEnabled = true;
            // One verify client per address the scanner found.
            int verifyClientCount = CMatrixData.devScan.scanedIpList.Count;
            // The array is replaced on every scan stop. Sockets from the last scan are let go of
            // and closed first.
            foreach (NetCilent client in verifyClient ?? new NetCilent[0])
            {
                if (client != null)
                {
                    client.ReceiveByteEvent -= onVerifyReceiveByte;
                    client.onConnectedEvent -= onVerifyConnected;
                    client.onDisconnectEvent -= onVerifyDisconnected;
                    client.disConnect();
                }
            }
            verifyClient = new NetCilent[verifyClientCount];
            for (int i = 0; i < verifyClientCount; i++)
            {

                // Connects each client in turn with an 80 ms pause between them. As this runs on
                // the UI thread through dtInvoke, 5 addresses hold the thread for at least 400 ms.
                setVerifyClientConnect(i);
                Thread.Sleep(80);

            }

            return;
        }
        /// <summary>
        /// Update UI with unconnected.
        /// </summary>
        public void updateDisconnect()
        {
            // Counterpart to setColumnCellStatus: the refresh button comes back and the selected
            // row loses its connected mark.
            this.btnRefresh.IsEnabled = true;
            int index = devGrid.SelectedIndex;
            if (index >= 0)
            {
                this.m_devInfoList[index].isConnected = false;
            }
            this.lbDevCount.Text = "0";// Clear label value;
        }
        #endregion
        #region Callback
        private void btnRefresh_Click(object sender, RoutedEventArgs eargs)
        {
            // In TCP mode the grid and both classification lists are emptied first. The scan then
            // goes through the scanner when the main client is not connected, or through the main
            // window's scan-all command when it is.
            if (CMatrixData.IsTcpMode)
            {
                this.m_devInfoList.Clear();
                this.A8DeviceList.Clear();
                this.OtherDeviceList.Clear();
                if (!NetCilent.netCilent.isConnected())
                {
                    this.startScan();
                }
                else
                {
                    _parentWin?.sendCMD_ScanAllDevice();
                }

            }
            else
            {
                // Outside TCP mode the UDP client scan is used.
                ScanWithUdpClient();
            }
        }

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

        }

        private void devGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show 1-based numbers: the first row is 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        private void devGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            NDevInfo dev = (sender as DataGrid).SelectedValue as NDevInfo;
            if (CMatrixData.IsTcpMode)
            {
                try
                {
                    // Only an A8 row that is valid, outside offline load/save mode, while the main
                    // client is not net-connected and may switch to this IP, starts a connection.
                    // The A8 cover's DevID is set before the connect call.
                    if (!CMatrixData.OXLoadSaveOffLine && dev.isValidDevice && dev.MachineID == 6 && !NetCilent.netCilent.isNetConnected && NetCilent.netCilent.isCouldSwitchToThisIP(dev.IpAddress))
                    {
                        CMatrixData.matrixData.m_A8Cover.DevID = dev.DeviceID;
                        NetCilent.netCilent.connect(dev.IpAddress);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
                stopScanTimer();
            }
            // In every mode a selected row has its IDs and IP stored in the config page's static
            // fields, and page 1 is shown.
            if (dev != null)
            {
                DeviceConfigPage.clickAppID = dev.MachineID;
                DeviceConfigPage.clickDeviceID = dev.DeviceID;
                DeviceConfigPage.clickIP = dev.IpAddress;
                _parentWin.showPage(1 /*Matrix Page*/ );
            }
        }
        /// <summary>
        /// Set device status.
        /// </summary>
        /// <param name="appID">App_ID</param>
        /// <param name="devID">Device_id</param>
        /// <param name="isONLine">on line or off line</param>
        public void setDeviceStatus(int appID, int devID, bool isONLine)
        {

            // Queued on the UI thread. Only the first row matching both IDs is changed: offline
            // marks it local, online clears the flag and resets its ack counter.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                int count = m_devInfoList.Count;
                for (int index = 0; index < count; index++)
                {
                    Thread.Sleep(1);
                    if (m_devInfoList[index].DeviceID == devID && m_devInfoList[index].MachineID == appID)
                    {
                        m_devInfoList[index].IsLocalDevice = !isONLine;
                        if (!isONLine)
                        {
                            break;
                        }
                        m_devInfoList[index].resetAckTimes();
                        break;
                    }
                }
            }));
        }
        #region hot key click
        private void saveAllFinished(object sender, string presetName)
        {
            if (this._parentWin.presetConfigWin != null)
            {
                this._parentWin.presetConfigWin.ShowFinished();
            }

            // lastDoubleClickDevice must be set before this runs; it is marked online, and the
            // saved temp IDs become the config page's target before page 1 opens.
            this.lastDoubleClickDevice.IsLocalDevice = false;
            DeviceConfigPage.clickAppID = this.tempAppId;
            DeviceConfigPage.clickDeviceID = this.tempDeviceId;
            DeviceConfigPage.clickIP = this.tempIP;

            this._parentWin.showPage(1 /*Matrix Page*/ );
        }


        #endregion
        private void DeviceIDClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Initial machine infos.
        /// </summary>

        public void initialSocket_and_Data()
        {
            // Pairs with dropReceiveEvent; each call adds one more subscription of each handler.
            if (CMatrixData.IsTcpMode)
            {
                CMatrixData.devScan.onUDPBeinScanEvent += new DeviceScaner.onDeviceBeginScan(onScanBegin);
                CMatrixData.devScan.onUDPStopScanEvent += new DeviceScaner.onDeviceStopScan(onScanStop);
                CMatrixData.devScan.onScanChangedEvent += new DeviceScaner.onDeviceScanChanged(onScanChanged);
            }
        }
        /// <summary>
        /// Whether in list.
        /// </summary>
        /// <param name="sdev">Device</param>
        /// <returns>Yes or not</returns>
        private bool isInDevlist(DeviceProvision sdev)
        {
            // Matches on pMachineID and pDeviceID against scanDevList; the first match ends the
            // search.
            bool ret = false;
            foreach (DeviceProvision devinfo in scanDevList)
            {
                if (devinfo.pMachineID == sdev.pMachineID && devinfo.pDeviceID == sdev.pDeviceID)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        private void onScanBegin(object sender, EventArgs e)
        {
            // The scanner's begin and stop events are moved onto the UI thread before the page
            // updates.
            dtInvoke(this.startScanUpdate);
        }
        private void onScanChanged(object sender, RouterInfo rpinfo, EventArgs e)
        {
        }
        private void onScanStop(object sender, EventArgs e)
        {
            dtInvoke(this.stopScanUpdate);
        }
        private void onVerifyConnected(string conIP, EventArgs e)
        {
            // Finds which verify client connected by looking up its address in scanedIpList, the
            // same order used to build verifyClient. An unknown address (-1) is ignored.
            int index = CMatrixData.devScan.indexOfScanedIP(conIP);
            if (index < 0)
            {
                return;
            }

            if (verifyClient[index] != null && verifyClient[index].isConnected())
            {
                System.Diagnostics.Debug.WriteLine("will send by verifysocket with ip: " + conIP);
                CMDSender.sendCMD_scanDevicesID(verifyClient[index]);
            }

        }
        private void onVerifyDisconnected(string addr, EventArgs e)
        {
        }
        private void onVerifyReceiveByte(string conIP, byte[] m_rData, int dlen, EventArgs e)
        {
            // Each verify socket calls this on its own receive thread; the shared buffer takes
            // one socket's bytes at a time.
            lock (m_scanData)
            {
                for (int i = 0; i < dlen; i++)
                {
                    verifyReadByte(conIP, m_rData[i]);
                }
            }
        }

        /// <summary>
        /// Dims the window by wrapping its content in a grid with a half-transparent black layer,
        /// then shows the picture in a modal window. When the dialog closes the window gets its
        /// own content back.
        /// </summary>
        private void OutlookClick(object sender, MouseButtonEventArgs e)
        {
            Grid tempGrid = new Grid();
            tempGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0));
            UIElement content = _parentWin.Content as UIElement;
            // The window content is detached before it is added to the new grid, because a WPF
            // element can have only one logical parent.
            _parentWin.Content = null;
            Grid grid = new Grid();
            grid.Children.Add(content);
            grid.Children.Add(tempGrid);
            _parentWin.Content = grid;
            ImageWindow imagePage = new ImageWindow();
            imagePage.Owner = _parentWin;
            imagePage.DeviceImageSource = (sender as Image).Source;
            imagePage.ShowDialog();
            // ShowDialog blocks until the image window closes; the content is then taken out of
            // the wrapper grid so it can be the window's content again.
            grid.Children.Remove(content);
            _parentWin.Content = content;

            return;

        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets the double-click press counter on every load.
            count = 0;
            // checkBegin is set only on the first load, or after enableFirstLoaded. Page_Unloaded
            // clears it, so a later load leaves it false unless enableFirstLoaded was called.
            if (FirstLoad)
            {
                FirstLoad = false;
                _parentWin.checkBegin = true;
            }
            // Every load asks the main window to trigger the ack loop.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
        }
        public NDevInfo setBitmapImage(NDevInfo devInfo)
        {
            BitmapImage oimg = null;
            // Picks the device picture by MachineID. MachineID 7 and unlisted IDs get no image,
            // and the image control is left as it was.
            switch (devInfo.MachineID)
            {
                case 6:  // A8
                    oimg = CDefine.getImageFromStream(_parentWin, "A8.png");
                    break;
                case 11: // RIO
                    oimg = CDefine.getImageFromStream(_parentWin, "RIO200.png");
                    break;
                case 8: // RPM
                    oimg = CDefine.getImageFromStream(_parentWin, "RPM200.png");
                    break;
                case 10: // RVA
                    oimg = CDefine.getImageFromStream(_parentWin, "RVA200.png");
                    break;
                case 9: // RVC
                    oimg = CDefine.getImageFromStream(_parentWin, "RVC1000.png");
                    break;
                case 33: // RVC100D
                    oimg = CDefine.getImageFromStream(_parentWin, "RVC100D.png");
                    break;
                case 34: // RD-100EX
                    oimg = CDefine.getImageFromStream(_parentWin, "RD-100EX.png");
                    break;
                case 7:
                    break;
            }
            if (oimg != null)
            {
                devInfo.devOutLook.Source = oimg;
                // The image control is disabled once a picture is set. The same object is
                // returned, so the caller's reference and the result are one instance.
                devInfo.devOutLook.IsEnabled = false;
            }
            return devInfo;
        }
        public void ResetAckTImer_AckAppID_Devid(int appid, int devid)
        {

            // Resets the ack counter of the first row matching both IDs; the add paths count it
            // up, and CheckDevice marks a row local once it grows too large.
            foreach (NDevInfo info in this.m_devInfoList)
            {
                if (info.DeviceID == devid && info.MachineID == appid)
                {
                    info.resetAckTimes();
                    break;
                }
            }
        }

        private void UdpByteReceive(string ipadress, byte[] data)
        {
            // Feeds each datagram byte into the shared frame parser; a frame may span several
            // calls.
            for (int i = 0; i < data.Length; i++)
            {
                verifyReadByte(ipadress, data[i]);
            }
        }

        /// <summary>
        /// Convert data.
        /// </summary>
        /// <param name="conIP">Address of the answering device.</param>
        /// <param name="Package">Date.</param>
        private void verfiConvertData(string conIP, List<byte> Package)
        {
            // The data ID is read big-endian from bytes 9 and 10. For example, bytes 0x00 and 0x03
            // give 0x0003. The sender's IP is stored as the main device IP for any frame.
            int DataID = (Package[9] << 8) + Package[10];//dataid 
            CMatrixData.mainDevIP = conIP;
            if (DataID == 0x0003)
            {
                // Only data ID 0x0003 is acted on: it is broadcast to the messenger, triggers the
                // main window's ack loop and is read as a scan-device packet.
                localAVS.ViewModels.VMSGModule.Messenger.Notify(5, 5, LConst.PCMD_ACKLoop, Package.ToArray());
                CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
                _parentWin.iRead_ScanDevPack(conIP, Package);
            }
        }

        private void verifyReadByte(string strIP, byte ch)
        {
            // A frame must start with 0x01 0x20 0x03. Any byte that breaks this header empties the
            // buffer and is itself dropped, even if it is 0x01.
            if (m_scanData.Count() == 0 && ch != 0x01)
            {
                m_scanData.Clear();
                return;
            }
            if (m_scanData.Count() == 1 && ch != 0x20)
            {
                m_scanData.Clear();
                return;
            }
            if (m_scanData.Count() == 2 && ch != 0x03)
            {
                m_scanData.Clear();
                return;
            }
            m_scanData.Add(ch);
            // From the sixth byte on, bytes 3 and 4 give the whole frame length big-endian. For
            // example, 0x00 0x0C means a 12-byte frame, handled once 12 bytes are in and the last
            // is 0x40.
            if (m_scanData.Count() > 5)
            {
                int Len = (m_scanData[3] << 8) + m_scanData[4];
                if (m_scanData.Count() == Len)
                {
                    if (m_scanData[Len - 1] == 0x40)
                    {
                        verfiConvertData(strIP, m_scanData);
                        m_scanData.Clear();
                    }
                }
                // A frame that outgrows its stated length is thrown away. A full-length frame not
                // ending in 0x40 is thrown away when the next byte arrives.
                if (m_scanData.Count() > Len)
                {
                    m_scanData.Clear();
                }
            }
        }
        public void SetDeviceName(int appID, int deviceID, string name)
        {
            // Renames only the first row matching both IDs; no match changes nothing.
            foreach (NDevInfo dev in m_devInfoList)
            {
                if (dev.DeviceID == deviceID && dev.MachineID == appID)
                {
                    dev.setDeviceName(name);
                    break;
                }
            }
        }

        /// <summary>
        /// Devices gathered for verification during one scan; emptied at each scan begin.
        /// </summary>
        List<NDevInfo> verifyDevList;

        /// <summary>
        /// Gives the report its image and LED, then, under a lock on the grid list, counts up the
        /// ack counter of every online row.
        /// </summary>
        public void CheckDevice(NDevInfo mdevinfo)
        {
            Thread.Sleep(1);
            mdevinfo = setBitmapImage(mdevinfo);
            if (mdevinfo.MachineID != 6 /*A8*/)
            {
                mdevinfo.statusControl.FaultStatus = LED_Status.LED_Yellow;
            }
            this.scanTimes = 0;//Reset times
            // The report takes the global connection state as its connected flag.
            mdevinfo.isConnected = CMatrixData.isConnected();
            lock (this.m_devInfoList)
            {
                if (mdevinfo != null)
                {
                    //Reset all AcktIndex
                    bool isEditedDevExisted = false;
                    for (int index = 0; index < this.m_devInfoList.Count; index++)
                    {
                        Thread.Sleep(1);
                        NDevInfo nDevInfo = this.m_devInfoList[index];
                        if (!nDevInfo.IsLocalDevice)
                        {
                            nDevInfo.AckIndex++;
                        }
                        if (!isEditedDevExisted)
                        {
                            if (mdevinfo.DeviceID == nDevInfo.DeviceID && mdevinfo.MachineID == nDevInfo.MachineID)
                            {
                                // The first row with the same IDs is replaced when it has the same
                                // IP or is local. The replacement goes through ScanNewDevice, and
                                // its local flag follows the replaced row.
                                if (mdevinfo.IpAddress == nDevInfo.IpAddress || nDevInfo.IsLocalDevice)
                                {
                                    mdevinfo = ScanNewDevice(mdevinfo);
                                    this.m_devInfoList.Remove(nDevInfo);
                                    mdevinfo.IsLocalDevice = false;
                                    if (nDevInfo.IsLocalDevice)
                                    {
                                        mdevinfo.IsLocalDevice = true;
                                    }
                                    // DeviceID LConst.InvalidID and MachineID 34 replacements are not put
                                    // back. An existing entry of either kind is therefore removed
                                    // from the grid by this path.
                                    if (mdevinfo.DeviceID != LConst.InvalidID && mdevinfo.MachineID != 34)
                                    {
                                        this.m_devInfoList.Add(mdevinfo);
                                    }
                                    isEditedDevExisted = true;

                                }
                            }
                        }
                    }


                    // Taking the same lock again is allowed because Monitor locks are re-entrant.
                    lock (this.m_devInfoList)
                    {
                        for (int index = this.m_devInfoList.Count - 1; index >= 0; index--)
                        {
                            Thread.Sleep(1);
                            // Rows are aged out against three times the row count. With 4 rows, a
                            // row whose ack counter passes 12 is marked local.
                            if (this.m_devInfoList[index].AckIndex > this.m_devInfoList.Count * 3)
                            {
                                this.m_devInfoList[index].IsLocalDevice = true;
                            }
                        }
                    }
                    // The grid is sorted by device ID and the shared scan list rebuilt before the
                    // main window refreshes its list.
                    this.sortDeviceByDeviceId(this.m_devInfoList);
                    this._parentWin.RefreshDevicePageList();
                }
            }
        }

        public NDevInfo GetDeviceByIDAndAppid(int deviceID, int appID)
        {
            // Note the argument order (device ID first). The first match is returned, or null when
            // none matches.
            NDevInfo ret = null;
            foreach (NDevInfo dev in m_devInfoList)
            {
                if (dev.DeviceID == deviceID && dev.MachineID == appID)
                {
                    ret = dev;
                    break;
                }
            }
            return ret;
        }


        public void AddDevinfo_toDGrid(NDevInfo mdevinfo, bool isNeedRefresh, bool isNeedSorted)
        {
            this.scanTimes = 0;//Reset times
            // Works like CheckDevice, but the caller chooses whether to sort and refresh, and
            // unmatched reports are added as new devices.
            mdevinfo.isConnected = CMatrixData.isConnected();
            bool isReplacedInScanList = false;
            lock (this.m_devInfoList)
            {
                if (mdevinfo != null)
                {
                    //Reset all AcktIndex
                    for (int index = 0; index < this.m_devInfoList.Count; index++)
                    {
                        NDevInfo nDevInfo = this.m_devInfoList[index];
                        if (!nDevInfo.IsLocalDevice)
                        {
                            nDevInfo.AckIndex++;
                        }

                        if (mdevinfo.DeviceID == nDevInfo.DeviceID && mdevinfo.MachineID == nDevInfo.MachineID)
                        {
                            // A row with the same IDs is replaced when it has the same IP, is
                            // local, or the report is MachineID 34.
                            if (mdevinfo.IpAddress == nDevInfo.IpAddress || nDevInfo.IsLocalDevice || mdevinfo.MachineID == 34)
                            {
                                isReplacedInScanList = true;
                                mdevinfo = ScanNewDevice(mdevinfo);
                                this.m_devInfoList.Remove(nDevInfo);
                                // The replacement starts local in offline load/save mode, and
                                // becomes local when the old row was. A match in OnlineDevInfos
                                // then sets the local flag to the offline-mode value and copies
                                // status and IP; MachineID 34 is always online.
                                mdevinfo.IsLocalDevice = CMatrixData.OXLoadSaveOffLine;
                                if (nDevInfo.IsLocalDevice)
                                {
                                    mdevinfo.IsLocalDevice = true;
                                }
                                foreach (NDevInfo info in CMatrixData.matrixData.OnlineDevInfos)
                                {
                                    if (mdevinfo.isSameDevice(info))
                                    {
                                        mdevinfo.IsLocalDevice = CMatrixData.OXLoadSaveOffLine;
                                        mdevinfo.Status = info.Status;
                                        mdevinfo.IpAddress = info.IpAddress;
                                        break;
                                    }
                                }
                                if (mdevinfo.MachineID == 34)
                                {
                                    mdevinfo.IsLocalDevice = false;
                                }
                                // Whatever the online match gave, the replacement keeps the old
                                // row's IP.
                                mdevinfo.IpAddress = nDevInfo.IpAddress;
                                // In this path a MachineID 34 replacement is added back; only an
                                // invalid device ID keeps it out of the grid.
                                if (mdevinfo.DeviceID != LConst.InvalidID)
                                {
                                    this.m_devInfoList.Add(mdevinfo);
                                }
                                // Leaving the loop here means rows after the match are not counted
                                // up for this report.
                                break;
                            }
                        }
                    }
                    if (!isReplacedInScanList)
                    {
                        System.Diagnostics.Debug.WriteLine(" ========================================搜索到new设备====================================== ");
                        // A report with no matching row is new: it is added to the matrix data's
                        // scan devices, classified, and filled from OnlineDevInfos when a match
                        // exists there.
                        CMatrixData.matrixData.addScanDev(mdevinfo);
                        mdevinfo = ScanNewDevice(mdevinfo);
                        foreach (NDevInfo info in CMatrixData.matrixData.OnlineDevInfos)
                        {
                            if (mdevinfo.isSameDevice(info))
                            {
                                mdevinfo.IpAddress = info.IpAddress;
                                mdevinfo.Status = info.Status;
                                mdevinfo.IsLocalDevice = CMatrixData.OXLoadSaveOffLine;
                                break;
                            }
                        }
                        // Finding a new device marks the main window's preset as changed.
                        _parentWin.haveChanegPreset = true;
                        if (mdevinfo.MachineID == 34)
                        {
                            mdevinfo.IsLocalDevice = false;
                        }
                        // A new MachineID 34 device or one with an invalid ID is not put in the
                        // grid. It is still added to temp_devInfoList below.
                        if (mdevinfo.DeviceID != LConst.InvalidID && mdevinfo.MachineID != 34)
                        {
                            this.m_devInfoList.Add(mdevinfo);
                        }
                        //Refresh DevLabel
                        this.refreshDevLabel();
                    }

                    temp_devInfoList.Add(mdevinfo);
                    if (isNeedSorted)
                    {
                        this.sortDeviceByDeviceId(this.m_devInfoList);
                    }
                    if (isNeedRefresh)
                    {
                        _parentWin.RefreshDevicePageList();
                    }
                }
            }
        }


        public void resortDeviceAndRefresh()
        {
            this.sortDeviceByDeviceId(this.m_devInfoList);
            _parentWin.RefreshDevicePageList();
        }

        public void refreshDevLabel()
        {
            // Queued on the label's dispatcher, so this can be called from any thread; the count
            // is read when the update runs.
            this.lbDevCount.Dispatcher.InvokeAsync(() =>
            {
                this.lbDevCount.Text = m_devInfoList.Count.ToString();
            });
        }

        private bool less(NDevInfo info1, NDevInfo info2)
        {
            // Strictly smaller ID; equal IDs give false.
            return info2.DeviceID > info1.DeviceID;
        }

        private void mdevClick()
        {
            // Delegates to the main window to clear its timer.
            _parentWin.clearTimer();
        }

        /// <summary>
        /// Sends the new name for the edited row. Each known device type fills its own provision
        /// record first. A type with no rename command, such as 34, sends nothing.
        /// </summary>
        private void Mdevinfo_onTextBoxKeyEnter(object sender, EventArgs e)
        {
            // The sender must be the NDevInfo whose name box was edited.
            NDevInfo info = sender as NDevInfo;

            ModuleRVAS module = ModuleRVAS.MRVA;
            string newname = info.edboxDevName.Text;
            System.Diagnostics.Debug.WriteLine("提交的 name is  " + newname);
            if (info.MachineID == 6)
            {
                // An A8 rename is stored in the A8 cover and its provision, then sent without
                // checking the connection.
                CMatrixData.matrixData.m_A8Cover.setDevicename(newname);
                CMatrixData.matrixData.matrixDevProvision.pMachineID = 6;
                CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)info.DeviceID;
                CMatrixData.matrixData.sendCMD_submitToChangeDevName();
            }
            else
            {
                switch (info.MachineID)
                {
                    case 11:
                        CMatrixData.matrixData.rioDevProvision.pMachineID = 11;
                        CMatrixData.matrixData.rioDevProvision.pDeviceID = (ushort)info.DeviceID;
                        module = ModuleRVAS.MRIO;
                        break;
                    case 9:
                        module = ModuleRVAS.MRVC;
                        CMatrixData.matrixData.rvcDevProvision.pMachineID = 9;
                        CMatrixData.matrixData.rvcDevProvision.pDeviceID = (ushort)info.DeviceID;
                        break;
                    case 10:
                        module = ModuleRVAS.MRVA;
                        CMatrixData.matrixData.rvaDevProvision.pMachineID = 10;
                        CMatrixData.matrixData.rvaDevProvision.pDeviceID = (ushort)info.DeviceID;
                        break;
                    case 33:
                        module = ModuleRVAS.MRVC100D;
                        CMatrixData.matrixData.rvc100DDevProvision.pMachineID = 33;
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)info.DeviceID;
                        break;
                    case 8:
                        module = ModuleRVAS.RPM;
                        CMatrixData.matrixData.rpmDevProvision.pMachineID = 8;
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)info.DeviceID;
                        break;
                    default:
                        return;
                }
                // For the other types the name is stored for the module chosen above and sent only
                // while connected, after a change-name note.
                CMatrixData.matrixData.setRVASDeviceName(module, newname);

                if (CMatrixData.isConnected())
                {
                    CMDSender.sendMSG_note_ChangeDevName(12, 1);
                    CMatrixData.matrixData.sendCMD_submitToChangeRVASDevName(module);
                }
            }

            // Both paths start a new device scan so the grid picks up the new name.
            this._parentWin.startScanDevices();
        }

        private void sortDeviceByDeviceId(ObservableCollection<NDevInfo> devices)
        {
            // Insertion sort done with swaps on the bound collection, so each swap updates the
            // grid. For example, IDs 0x1051, 0x1000, 0x1050 end as 0x1000, 0x1050, 0x1051.
            for (int i = 0; i < devices.Count; i++)
            {
                // less(a, b) is true only when a's ID is strictly smaller. Equal IDs therefore keep
                // their order.
                for (int j = i; j > 0 && this.less(devices[j], devices[j - 1]); j--)
                {
                    this.swap(devices, j, j - 1);
                }
            }

            // The shared ScanDevList is rebuilt in the new order from valid, non-null devices
            // only.
            CMatrixData.matrixData.ScanDevList.Clear();
            foreach (NDevInfo dev in devices)
            {
                if (dev != null && dev.isValidDevice)
                {
                    CMatrixData.matrixData.ScanDevList.Add(dev);
                }
            }

            return;
        }

        private void swap(ObservableCollection<NDevInfo> infos, int i, int j)
        {
            // Assigning through the ObservableCollection indexer raises a replace notification for
            // each of the two positions.
            NDevInfo temp = infos[i];
            infos[i] = infos[j];
            infos[j] = temp;
            return;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

            // Clears the flag that Page_Loaded set on the first load.
            _parentWin.checkBegin = false;
        }



        private void devGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void devGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            #region
            TimeSpan ts = DateTime.Now - oldClikTIme;
            count++;
            // Pause only when at least two presses have happened and this press comes 0.2 to 0.5 s
            // after the last button release. For example, a press 0.3 s after a release waits 100
            // ms and then lets the dispatcher process pending work.
            if (count >= 2 && ts.TotalSeconds < 0.5 && ts.TotalSeconds > 0.2)
            {
                Thread.Sleep(100);
                DispatcherHelper.DoEvents();
            }
            Debug.WriteLine("mousle left----------------------------------------------------------------------------------------------------------------------------------------");
            #endregion
        }

        private void devGrid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            #region
            // Stores the release time that the next press measures against.
            oldClikTIme = DateTime.Now;

            System.Diagnostics.Debug.WriteLine("mousle left- button up lick---------------------------------------------------------------------------------------------------------------------------------------");
            DispatcherHelper.DoEvents();
            #endregion
        }
        private void DelectClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem rowMenuItem = (MenuItem)sender;
                ContextMenu rowMenuContext = (ContextMenu)rowMenuItem.Parent;
                DataGrid dataGrid = (DataGrid)rowMenuContext.PlacementTarget;
                // The item from the context menu's grid is replaced by the page grid's selected
                // item, which is the one removed.
                NDevInfo item = (NDevInfo)dataGrid.SelectedCells[0].Item;
                item = (NDevInfo)devGrid.SelectedItem;
                // The device leaves the grid first, then the first matching entry in each
                // classification list. Each list removal marks the preset changed.
                m_devInfoList.Remove(item);
                foreach (NDevInfo info in A8DeviceList)
                {
                    if (info.DeviceID == item.DeviceID && info.MachineID == item.MachineID)
                    {
                        A8DeviceList.Remove(info);
                        _parentWin.haveChanegPreset = true;
                        // Leaving the loop right after Remove is needed; changing a List inside
                        // its foreach throws on the next step.
                        break;
                    }
                }

                foreach (NDevInfo info in OtherDeviceList)
                {
                    if (info.DeviceID == item.DeviceID && info.MachineID == item.MachineID)
                    {
                        OtherDeviceList.Remove(info);
                        _parentWin.haveChanegPreset = true;
                        break;
                    }
                }

            }
            catch
            {

            }

        }

        #endregion

    }
}
