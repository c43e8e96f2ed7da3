/*
 * Shows a network audio routing grid (danteCtl) of the discovered devices, queues crosspoint
 * changes made in it and sends them through CMatrixData.matrixData. Loading or refreshing clears
 * all state and starts RecallTimer, which repeats a network info query every 500 ms until
 * refreshPage is called. refreshPage rebuilds the device list from DanteDeviceList, sorts it by
 * DeviceID and fills the grid from each receiver's subscriptions. Grid clicks are queued by
 * transmit and receive index, NetworkRoutingTimer sends the first queued entry every 1.5 s, and
 * setSingleStatus drops entries once a device reports that crosspoint.
 */
using MatrixSystemEditor.common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DanteLib;
using Microsoft.Win32;
using VersionLib;
using System.IO;
using System.Windows.Shapes;
using CommLibrary;
using MaterialDesignThemes.Wpf;
using System.Diagnostics.Eventing.Reader;

namespace MatrixSystemEditor.PaageLeveI
{
    /// <summary>
    /// NetworkAudioRoutingPage.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkAudioRouting : Page
    {
        private DeviceScaner devScan;
        private ObservableCollection<DeviceInfo> _nDeviceCollection = new ObservableCollection<DeviceInfo>();
        private List<DeviceInfo> devices = new List<DeviceInfo>();
        /// <summary>
        /// Side of the square grid, read from danteCtl.DataArray.Length once in InitData; save and
        /// load keep using it even if the grid later changes size.
        /// </summary>
        private int dataLength;
        /// <summary>
        /// dataLength by dataLength buffer shared by save and load; it stays null when the
        /// constructor returns early, and then both buttons do nothing.
        /// </summary>
        private byte[][] tempData;
        private DispatcherTimer RecallTimer = new DispatcherTimer();
        private DispatcherTimer NetworkRoutingTimer = new DispatcherTimer();
        /// <summary>
        /// Guards SendRecall so polling is started once; every path that stops RecallTimer sets it
        /// back to false so the next SendRecall can start it again.
        /// </summary>
        private bool isAutoRecall;
        private DeviceInfo minfo = new DeviceInfo("", 16);
        /// <summary>
        /// Queued sends keyed by a 5-digit zero-padded transmit index followed by a 5-digit receive
        /// index, so for indexes below 100000 the sorted string order equals numeric order by
        /// transmit, then receive.
        /// </summary>
        public SortedDictionary<string, Action> sendNetworkRoutingList = new SortedDictionary<string, Action>();
        SaveFileDialog saveDialog = new SaveFileDialog();
        OpenFileDialog openDialog = new OpenFileDialog();
        private bool firstLoaded = true;

        /// <summary>
        /// Read under a lock by refreshPage and cleared by Page_Loaded and RefreshButton_Click.
        /// </summary>
        public Dictionary<string, DeviceInfo> DanteDeviceList = new Dictionary<string, DeviceInfo>();

        public NetworkAudioRouting()
        {
            InitializeComponent();
            if (RecallTimer == null)
            {
                RecallTimer = new DispatcherTimer();
            }
            // RecallTimer polls device info every 500 ms and NetworkRoutingTimer sends one queued
            // route every 1500 ms; both stay stopped until Page_Loaded, SendRecall or DanteChange
            // start them.
            RecallTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            RecallTimer.Tick += new EventHandler(RecallTimer_Tick);
            RecallTimer.Stop();

            if (NetworkRoutingTimer == null)
            {
                NetworkRoutingTimer = new DispatcherTimer();
            }
            NetworkRoutingTimer.Interval = new TimeSpan(0, 0, 0, 0, 1500);
            NetworkRoutingTimer.Tick += new EventHandler(NetworkRouting_Tick);
            NetworkRoutingTimer.Stop();

            if (_nDeviceCollection == null)
            {
                _nDeviceCollection = new ObservableCollection<DeviceInfo>();
            }
            // If the grid is missing, the constructor returns before InitData and before
            // subscribing to OnDataChangeEvent, so clicks queue nothing and tempData stays null.
            if (danteCtl == null)
            {
                Debug.WriteLine("dante control is null");
                return;
            }
            Debug.WriteLine("dante control is not null");
            danteCtl.ItemsSource = _nDeviceCollection;
            Debug.WriteLine("danti control is loaded {0}", danteCtl.IsLoaded);
            // Seeds the list and the grid with minfo before any device list is built; Page_Loaded
            // clears it again.
            devices.Add(minfo);
            Debug.WriteLine("dante page is initial over...........");

            foreach (DeviceInfo dp in devices)
            {
                _nDeviceCollection.Add(dp);
            }
            // InitData must follow InitializeComponent and the null check because it sizes
            // tempData from danteCtl.DataArray.
            InitData();

            danteCtl.OnDataChangeEvent += DanteChange;
        }

        private void InitData()
        {
            dataLength = danteCtl.DataArray.Length;
            tempData = new byte[dataLength][];
            for (int i = 0 ; i < tempData.Length ; i++)
            {
                tempData[i] = new byte[dataLength];
            }
        }
        /// <summary>
        /// subscribe
        /// </summary>
        private void DanteChange(int roindex , int colindex , bool status)
        {
            // Grid rows and columns use 9 slots per device, so dividing by 9 gives the device and
            // the remainder the slot within it; the key maps slot s of device d to 8*d + s - 1.
            // Example: column 12, row 4 gives device 1 slot 3 and device 0 slot 4, so transmit 10,
            // receive 3, key "0001000003".
            int rowDevIndex = roindex / 9;
            int colDevIndex = colindex / 9;

            roindex = roindex - 9 * rowDevIndex;
            colindex = colindex - 9 * colDevIndex;
            
            Debug.WriteLine("click " + status);
            // The closure captures the device indexes and the already reduced in-device slots, not
            // the grid positions.
            Action sendNetworkRouting = new Action(delegate
            {
                CMatrixData.matrixData.sendNetworkRouting(rowDevIndex, colDevIndex, roindex, colindex, status);
            });

            string strKey = (colDevIndex * 8 + colindex - 1).ToString().PadLeft(5, '0') + (rowDevIndex * 8 + roindex -1 ).ToString().PadLeft(5, '0');

            // Removing before Add keeps only the newest state for a crosspoint;
            // SortedDictionary.Add would throw on a duplicate key.
            if (sendNetworkRoutingList.TryGetValue(strKey, out Action act))
            {
                sendNetworkRoutingList.Remove(strKey);
            }
            sendNetworkRoutingList.Add(strKey, sendNetworkRouting);
            // Starting the timer here lets clicks be sent even after refreshPage has stopped it.
            NetworkRoutingTimer.Start();
        }
        //设置路由表
        public void setSingleStatus(int devID , string devName , string channelName , int inputIndex , bool isConnected)
        {
            // rxIndex starts as inputIndex and is replaced with the receiver's global index once
            // the device is found.
            int txIndex = -1;
            int rxIndex = inputIndex;
            Debug.WriteLine("设置id" + devID + "的" + "'" + devName + "'," + inputIndex + "通道" + "'" + channelName + "'" + "为" + isConnected);
            //如果输出的设备为空或断开连接
            if (string.IsNullOrEmpty(devName) || !isConnected)
            {
                // devIndex counts list positions until the device with devID is found; if none
                // matches, nothing is cleared or removed.
                int devIndex = 0;
                foreach (DeviceInfo device in devices)
                {
                    if (device.DeviceID == devID)
                    {
                        // Grid columns use 9 slots per device plus one leading slot. Channel 3 of
                        // the second device (devIndex 1) clears column 3+1+9 = 13.
                        danteCtl.clearColumn(inputIndex + 1 + devIndex*9);
                        //移除route，不再发送
                        for (int i = 0 ; i < danteCtl.DataArray.Length ; i++)
                        {
                            // Removes queued sends from every transmit index to this receiver
                            // channel, so the tick no longer resends a route the device reports as
                            // disconnected.
                            string strKey = (i).ToString().PadLeft(5, '0') + (inputIndex + devIndex * 8).ToString().PadLeft(5, '0');
                            lock (sendNetworkRoutingList)
                            {
                                if (sendNetworkRoutingList.TryGetValue(strKey, out Action act))
                                {
                                    sendNetworkRoutingList.Remove(strKey);
                                }
                            }
                        }
                        return;
                    }
                    devIndex++;
                }
            }
            else
            {
                // chID walks the whole list, counting the receiving device too, so it equals the
                // list position of the transmitting device named devName.
                int chID = 0;
                int clID = 0;
                // 遍历设备列表，根据设备ID得到该设备所在的输入ID
                foreach (DeviceInfo device in devices)
                {
                    if (device.DeviceID == devID)
                    {//找到设备id
                        foreach (DeviceInfo dinfo in devices)
                        {
                            if (device == dinfo)
                            {
                                chID++;
                                continue;
                            }
                            else
                            {
                                for (int k = 0 ; k < dinfo.OutputArray.Length ; k++)
                                {
                                    // Names must match exactly here, unlike getTxIndex which trims
                                    // them; the break leaves only the channel loop, so later
                                    // devices are still scanned.
                                    if (dinfo.OutputArray[k].Name == channelName &&
                                        dinfo.Name == devName)
                                    {
                                        // If no output matches, txIndex stays -1, and the
                                        // report is not shown.
                                        txIndex = k + chID * 8;
                                        break;
                                    }
                                    else
                                        continue;
                                }
                                chID++;
                            }
                        }
                    }
                    clID++;
                }
                if (txIndex < 0)
                {
                    return;
                }
                //遍历设备列表，根据索引得到RxIndex-----RxIndex用于取得接收方设备的设备ID
                clID = 0;
                // The receiver's global index is 8 times its list position plus inputIndex.
                foreach (DeviceInfo device in devices)
                {
                    if (device.DeviceID == devID)
                    {
                        //得到接收方设备的设备ID
                        rxIndex = inputIndex + clID * 8;
                    }
                    clID++;
                }
                // Example: devices A then B, a report for B's devID naming A's output at position
                // 2 on input 3 gives txIndex 2 and rxIndex 3 + 1*8 = 11, key "0000200011"; that
                // queued send is dropped because the device now reports the crosspoint.
                string inputStr = txIndex.ToString().PadLeft(5, '0') + rxIndex.ToString().PadLeft(5, '0');
                lock (sendNetworkRoutingList)
                {
                    Action tmpAct;
                    if (sendNetworkRoutingList.TryGetValue(inputStr, out  tmpAct))
                    {
                        sendNetworkRoutingList.Remove(inputStr);
                    }
                }
                danteCtl.update(txIndex , rxIndex , isConnected);
            }

        }

        /// <summary>
        /// Returns at once when tempData is null, which happens only if the constructor returned
        /// before InitData.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            if (tempData == null)
            {
                return;
            }
            saveDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            saveDialog.Filter = "DanteData File|*.DANTE";
            saveDialog.OverwritePrompt = true;//覆盖提示
            if (saveDialog.ShowDialog() == true)
            {
                string fileName = saveDialog.FileName;
                // tempData takes the grid's crosspoints as they stand, within its dataLength square.
                byte[][] gridData = danteCtl.DataArray;
                // Cells beyond the grid's current size become 0, and grid cells beyond dataLength
                // are dropped.
                for (int i = 0 ; i < dataLength ; i++)
                {
                    for (int j = 0 ; j < dataLength ; j++)
                    {
                        tempData[i][j] = (byte)(i < gridData.Length && j < gridData[i].Length ? gridData[i][j] : 0);
                    }
                }
                // Rows are written one after another, row i filling bytes i*dataLength up to
                // (i+1)*dataLength - 1; tempData[0].Length equals dataLength because every row was
                // created with that length.
                byte[] dataToWrite = new byte[dataLength * dataLength];
                for (int i = 0 ; i < tempData[0].Length ; i++)
                {
                    tempData[i].CopyTo(dataToWrite, i * dataLength);
                }
                VersionInformation version = new VersionInformation();
                version.ByteArrayData = dataToWrite;
                bool saved = VersionLib.Serializer.SaveToBinary(version, fileName);
                MessageBox.Show(saved ? WPFLocalization.LocalizationManager.ResourceManager.GetString("SaveSuccess") : WPFLocalization.LocalizationManager.ResourceManager.GetString("SaveFail"));
            }

        }
        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            openDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openDialog.Filter = "DanteData File|*.DANTE";
            openDialog.CheckFileExists = true;
            
            if (openDialog.ShowDialog()  == true )
            {
                string fileName = openDialog.FileName;
                // The file is read before the confirmation, so a cancelled load still opens and
                // parses it.
                VersionInformation version = VersionLib.Serializer.ReadFromBinary(fileName);
                if (MessageBox.Show(WPFLocalization.LocalizationManager.ResourceManager.GetString("MSGDanteData"), "Warning", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                byte[] readData = version.ByteArrayData;
                if (tempData == null)
                {
                    return;
                }

                // Expects at least dataLength squared bytes in the layout saveButton_Click writes;
                // Array.Copy throws if the file holds fewer.
                for (int i = 0 ; i < tempData[0].Length ; i++)
                {
                    Array.Copy(readData, i * dataLength, tempData[i], 0, dataLength);
                }
                // The grid is filled on a new thread, so the handler returns before the update
                // finishes.
                new Thread(new ThreadStart(delegate
                {
                    danteCtl.updateDanteWithData(tempData);
                })).Start();
            }
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            // clearSelected also runs on its own thread; nothing is removed from
            // sendNetworkRoutingList here.
            new Thread(new ThreadStart(delegate
            {
                danteCtl.clearSelected();
            })).Start();

        }

        /// <summary>
        /// Writes each row as a run of byte values followed by a line break to the debug output.
        /// </summary>
        public static void printDoubleArray(byte[][] doubleBytes)
        {
            for (int i = 0; i < doubleBytes.Length; i++ )
            {
                for (int j = 0; j < doubleBytes[i].Length; j++)
                {
                    Debug.Write(doubleBytes[i][j]);
                }
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// Resets the same state as Page_Loaded but also stops both timers; isAutoRecall is cleared
        /// first so SendRecall starts polling again.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            lbDevCount.Text = "0";
            DanteDeviceList.Clear();
            devices.Clear();
            roteSpin.IsIndeterminate = true;
            isAutoRecall = false;

            danteCtl.removeAll();
            _nDeviceCollection.Clear();
            sendNetworkRoutingList.Clear();
            NetworkRoutingTimer.Stop();
            RecallTimer.Stop();
            SendRecall();
        }
        /// <summary>
        /// 发送回调 查询设备入口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecallTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 500 ms while RecallTimer is on; replies are not handled here.
            CMatrixData.matrixData.sendNetworkInfoSync();
        }

        private void NetworkRouting_Tick(object sender, EventArgs e)
        {
            
            // Calls the first entry, the lowest transmit then receive key, without removing it, so
            // the same route is sent again every 1.5 s until setSingleStatus, a refresh or an
            // unload removes it.
            lock (sendNetworkRoutingList)
            {
                if (sendNetworkRoutingList.Count > 0)
                {
                    sendNetworkRoutingList.First().Value();
                }
            }
        }
        /// <summary>
        /// a8List is cleared before the first query, which is sent at once rather than after the
        /// first 500 ms tick.
        /// </summary>
        private void SendRecall()
        {
            if (!isAutoRecall)
            {
                CMatrixData.matrixData.a8List.Clear();
                CMatrixData.matrixData.sendNetworkInfoSync();
                RecallTimer.Start();
                isAutoRecall = true;
            }
        }

        /// <summary>
        /// 当所有的devices添加完成之后进行刷新
        /// </summary>

        public void refreshPage()
        {
            // DeviceInfos is cleared and refilled from DanteDeviceList; devices then refers to
            // that same list, so sorting and AddDevice or RemoveDevice change it too.
            CMatrixData.matrixData.DeviceInfos.Clear();
            lock (DanteDeviceList)
            {
                CMatrixData.matrixData.getInfoFromNdevices(DanteDeviceList);
            }
            danteCtl.removeAll();
            _nDeviceCollection.Clear();
            devices = CMatrixData.matrixData.DeviceInfos;
            sortDeviceByDeviceId();
            danteCtl.expandAll();
            
            // Ends polling and sending and drops any queued routes; a later grid click restarts
            // NetworkRoutingTimer.
            roteSpin.IsIndeterminate = false;
            isAutoRecall = false;
            RecallTimer.Stop();
            NetworkRoutingTimer.Stop();
            sendNetworkRoutingList.Clear();
        }
        /// <summary>
        /// 根据对象信息得到设备列表。进行设备排序。
        /// </summary>
        private void sortDeviceByDeviceId()
        {
            // Insertion sort by ascending DeviceID; it is stable, so devices with equal IDs keep
            // their order, and grid positions and the 8*position indexes used elsewhere follow
            // this order.
            for (int i = 1; i < devices.Count ; i++)
            {
                for (int j = i ; (j > 0) && less(devices[j], devices[j - 1]);j--)
                {
                    swap(devices, j, j - 1);
                }
            }
            // dev_count counts every entry, including any null one not added to the collection.
            int dev_count = 0;
            foreach (DeviceInfo deviceInfo in devices)
            {
                if (deviceInfo != null)
                {
                    _nDeviceCollection.Add(deviceInfo);
                        
                }
                dev_count++;
            }
            lbDevCount.Text = dev_count.ToString();
            // getDeviceByte reads this.devices by position, so it must run after the sort and on
            // the same list.
            danteCtl.updateDanteWithData(getDeviceByte(devices));
        }

        private bool less(DeviceInfo info1 , DeviceInfo info2)
        {
            return info1.DeviceID < info2.DeviceID;
        }
        private void swap(List<DeviceInfo> infos , int i, int j)
        {
            DeviceInfo info = infos[i];
            infos[i] = infos[j];
            infos[j] = info;
        }
        /// <summary>
        /// Changes whichever list devices currently refers to, which after refreshPage is
        /// CMatrixData.matrixData.DeviceInfos.
        /// </summary>
        public void AddDevice(DeviceInfo device)
        {
            devices.Add(device);
        }
        public void RemoveDevice(DeviceInfo device)
        {
            devices.Remove(device);
        }

        public void enableFirstLoaded()
        {
            firstLoaded = true;
        }

        /// <summary>
        /// Clears device lists, grid and queue, then starts polling and the route sender;
        /// firstLoaded is set to false here and back to true by enableFirstLoaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            lbDevCount.Text = "0";
            DanteDeviceList.Clear();
            devices.Clear();
            CMatrixData.matrixData.DeviceInfos.Clear();

            danteCtl.removeAll();
            _nDeviceCollection.Clear();
            sendNetworkRoutingList.Clear();
            roteSpin.IsIndeterminate = true;
            SendRecall();
            firstLoaded = false;
            NetworkRoutingTimer.Start();
        }

        /// <summary>
        /// isAutoRecall is reset so that SendRecall on the next load starts RecallTimer again.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            isAutoRecall = false;
            sendNetworkRoutingList.Clear();
            NetworkRoutingTimer.Stop();
            RecallTimer.Stop();
        }
        /// <param name="deviceInfos">从网络设备上获取到的Devicelist</param>
        private byte[][] getDeviceByte(List<DeviceInfo> deviceInfos)
        {
            //设备的个数乘以 通道数量8  为数组
            int deviceLength = deviceInfos.Count;

            // Square matrix with 8 slots per device, rows being transmit channels and columns
            // receive channels. Example: devices A then B, with B's input 0 subscribed to A's
            // output at position 3, sets allByTes[3][8].
            byte[][] allByTes = new byte[8 * deviceLength][];//创建二维数组
            for (int i = 0; i < 8 *deviceLength; i++)
            {
                allByTes[i] = new byte[deviceLength * 8];
            }

            int devRxIndex = 0;
            foreach (DeviceInfo rxDevice in deviceInfos)//遍历对应的输入设备循环
            {
                int devTxIndex = 0;
                foreach (DeviceInfo txDevice in deviceInfos)
                {
                    //如果源和目的是同一个
                    if (rxDevice == txDevice)
                    {
                        // A device's outputs are never matched to its own inputs, but devTxIndex
                        // still advances so positions stay aligned with the list.
                        devTxIndex ++;
                        continue;
                    }
                    //根据设备索引得到对应设备数组中的偏移值

                    for (int RxChannelIndex = 0; RxChannelIndex < rxDevice.InputArray.Length; RxChannelIndex++)
                    {
                        for (int TxChannelIndex = 0; TxChannelIndex < txDevice.OutputArray.Length; TxChannelIndex++)
                        {
                            // TxChannelIndex only drives the loop; the row comes from the output
                            // position getTxIndex finds by name, so a matching cell may be set
                            // once per output checked, always to 1.
                            int TxIndex = getTxIndex(devRxIndex, RxChannelIndex, txDevice.Name, txDevice.OutputArray[TxChannelIndex].Name);
                            if ( TxIndex >= 0)
                            {

                                allByTes[TxIndex + devTxIndex * 8][RxChannelIndex + devRxIndex * 8] = 1;
                            }

                        }
                    }
                    devTxIndex++;
                }
                devRxIndex++;
            }
            printDoubleArray(allByTes);
            return allByTes;
        }
        /// <param name="RxDevIndex">接收的设备索引  rowindex</param>
        /// <param name="RxIndex">接收端口通道 colindex</param>
        /// <param name="TxDeviceName">发送设备名称</param>
        /// <param name="TxName">发送通道名称</param>
        private int getTxIndex(int RxDevIndex , int RxIndex , string TxDeviceName, string TxName)
        {
            // Returns -1 unless the receiver's subscription for input RxIndex names both
            // TxDeviceName and TxName after trimming; then it gives the position of the first
            // output with that name on the first device with that name, or -1 if none.
            if (this.devices[RxDevIndex].RemoteDeviceName[RxIndex].Trim().Equals(TxDeviceName.Trim()) &&
                this.devices[RxDevIndex].RemoteTxNames[RxIndex].Trim().Equals(TxName.Trim()))
            {
                foreach(DeviceInfo info in devices)
                {
                    if (info.Name.Trim()== TxDeviceName.Trim())
                    {
                        int index = 0;
                        foreach(InterfaceInfo interfaceInfo in info.OutputArray)
                        {
                            if (interfaceInfo.Name.Trim() == TxName.Trim())
                            {
                                return index;
                            }
                            ++index;
                        }
                        break;
                    }
                    
                }
       
            }
            return -1;
        }
     
    }
}
