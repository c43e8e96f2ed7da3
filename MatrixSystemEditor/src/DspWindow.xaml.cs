/*
 * Hosts a DSP page in a frame, lists devices reported by a UDP scan, lets the user connect the
 * shared network client to one of them, and turns framed bytes from that client into notifications
 * for the page. Scan handlers update the device panel on the UI thread, and each reported router
 * becomes a CDeviceModule kept in both deviceList and the DeviceList panel. Received bytes pass
 * through recByte, which collects one frame at a time in m_recCmd. convertData then reads the
 * frame's header fields, has a reader on CMatrixData.matrixData.m_A8Cover parse the data, and
 * sends the command plus an index or flag through sendMSG_note_MatrixAVIII. A second path does the
 * same framing per IP address in scanDataDic for verification clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;
using CommLibrary;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using System.Globalization;
using VMSGModule = localAVS.ViewModels.VMSGModule;

namespace MatrixSystemEditor
{
    public partial class DSPWindow
    {
        
        /// <summary>
        /// Parameterless work item that dtInvoke queues onto the window's dispatcher.
        /// </summary>
        public delegate void updateDo();
        static List<byte> m_scanData = new List<byte>();
        /// <summary>
        /// Device modules in the order addNewDevice added them. startScanUpdate clears this list
        /// but not the panel's children, which only SeachDevice clears. deviceClick,
        /// onCommuteDisconnected and isThisDeviceExist walk it.
        /// </summary>
        List<CDeviceModule> deviceList;
        PageLeveII.DSPPage dspPage;
        /// <summary>
        /// Reset to zero when a scan stops.
        /// </summary>
        int clientCount =0;

        /// <summary>
        /// Up to 32 verification clients, indexed by setVerifyClientConnect; an index outside 0 to
        /// 31 throws IndexOutOfRangeException.
        /// </summary>
        NetCilent[] verifyClient = new NetCilent[0x20];
        /// <summary>
        /// Partial frame bytes per verification peer address, keyed by the IP string the client
        /// reports. onVerifyReceiveByte creates each entry and onScanStop clears them all.
        /// </summary>
        Dictionary<string, List<byte>> scanDataDic = new Dictionary<string, List<byte>>();
        /// <summary>
        /// Bytes of the frame currently being assembled from the shared connection, emptied after
        /// each complete or rejected frame.
        /// </summary>
        List<byte> m_recCmd = new List<byte>();



        int times = 0;
        CDeviceModule currentDevice;


        /// <summary>
        /// Builds the DSP page and hosts it in DSPFrame. The page gets this window as its parent
        /// before it is shown. deviceList is created here, before any scan or connection event can
        /// add to it or walk it.
        /// </summary>
        public DSPWindow()
        {

            InitializeComponent();

            dspPage = new PageLeveII.DSPPage(0); 
            deviceList = new List<CDeviceModule>();

            dspPage.ParentDSPWindow = this;
            DSPFrame.Content = dspPage;

            NetCilent.shareCilent();

            dspPage.prepareForParalConnect();

            CMatrixData.setMode(true); // 切換模式
        }

        /// <summary>
        /// Queues fdo at Background priority and returns at once, so fdo runs later on the
        /// dispatcher thread, after work of higher priority. Callers on socket or scan threads use
        /// it to touch controls.
        /// </summary>
        public void dtInvoke(updateDo fdo)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new ThreadStart(delegate {
                                    fdo();
                        }));
        }




        #region 掃描邏輯
        /// <summary>
        /// Only marshals startScanUpdate to the UI thread, because scan events may arrive on
        /// another thread.
        /// </summary>
        void onScanBegin(object sender, EventArgs e)
        {
            dtInvoke(startScanUpdate);
        }

        /// <summary>
        /// Sets controls directly without dtInvoke, so it must be raised on the UI thread, as WPF
        /// requires. It re-enables the list and the scan button that startScanUpdate disabled.
        /// </summary>
        void onScanStop(object sender, EventArgs e)
        {
            Debug.WriteLine("udp scan  stop now...");

            DeviceList.IsEnabled = true;
            scanBtn.IsEnabled = true;
            
            clientCount = 0;
            scanDataDic.Clear();

            ScanStatus.Text = WPFLocalization.LocalizationManager.ResourceManager.GetString("ScanCompleted");
            progress.IsIndeterminate = false;
            // The count is read before this TextBlock is added, so with three device modules in
            // the panel the line reads the localized label followed by 3.
            DeviceList.Children.Add(new TextBlock() { Text = WPFLocalization.LocalizationManager.ResourceManager.GetString("DeviceCount")+ " ： "+ DeviceList.Children.Count, Foreground = Brushes.White, Margin = new Thickness(5) });
        }

        /// <summary>
        /// The placeholder module, named "Unknow" with the router's address and MAC, is added later
        /// at Background priority. CheckConnection runs right away on the caller's thread, so it
        /// can run before the module appears in deviceList.
        /// </summary>
        void onScanChanged(object sender, RouterInfo rpinfo, EventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new ThreadStart(delegate
                {
                    addNewDevice(new CDeviceModule() { DeviceName = "Unknow", DevAddr = rpinfo.RouterAddr,DevMac= rpinfo.RouterMac });
                    Debug.WriteLine("udp scan receive......."+ rpinfo.RouterAddr);
                }));
            CheckConnection(rpinfo.RouterAddr);
        }

        /// <summary>
        /// Runs on the UI thread through dtInvoke. It locks the list and the scan button and
        /// empties deviceList, so modules from a new scan replace the old ones there. The panel
        /// children are left as they are.
        /// </summary>
        public void startScanUpdate()
        {
            DeviceList.IsEnabled = false;
            scanBtn.IsEnabled = false;
            deviceList.Clear();

            ScanStatus.Text = WPFLocalization.LocalizationManager.ResourceManager.GetString("Scanning");
            progress.IsIndeterminate = true;
        }
        #endregion




        #region 阵列機掃描時，確認設備
      public void CheckConnection(string addr)
      {
      }



        /// <summary>
        /// Creates the client in this slot the first time and subscribes its two handlers only
        /// then, so repeat calls never add duplicate subscriptions. On later calls it only
        /// disconnects a client that is connected, and it never starts a connection itself.
        /// </summary>
        public void setVerifyClientConnect( int index )
        {
            if (verifyClient[index] == null)
            {
                verifyClient[index] = new NetCilent();
                verifyClient[index].ReceiveByteEvent += onVerifyReceiveByte;
                verifyClient[index].onConnectedEvent += onVerifyConnected;
            }
            else
            {
                if (verifyClient[index].isConnected())
                {
                    verifyClient[index].disConnect();
                }
            }
        }


        /// <summary>
        /// Gives each new peer address an empty buffer before its first byte, so verifyReadByte can
        /// index scanDataDic without a missing key. Only the first dlen bytes of m_rData are used.
        /// </summary>
        void onVerifyReceiveByte(string conIP, Byte[] m_rData, int dlen, EventArgs e)
        {
            Debug.WriteLine("verify socket recevie with IP" + conIP + "--");
            if (!scanDataDic.ContainsKey(conIP) )
            {
                scanDataDic.Add(conIP, new List<byte>());
            }

            for (int i = 0; i < dlen; i++)
            {
                verifyReadByte(conIP, m_rData[i]);           
            }
        }

        void onVerifyConnected(string conIP, EventArgs e)
        {
        }

        /// <summary>
        /// A frame must start with 0x01, 0x20, 0x03. A byte that breaks this sequence empties the
        /// buffer and is dropped, not tested as a new start byte. For example, 0x01 0x01 0x20
        /// leaves the buffer empty.
        /// </summary>
        void verifyReadByte(string strIP, byte ch)
        {
            if (scanDataDic[strIP].Count() == 0 && ch != 0x01)
            {
                scanDataDic[strIP].Clear();
                return;
            }
            else if (scanDataDic[strIP].Count() == 1 && ch != 0x20)
            {
                scanDataDic[strIP].Clear();
                return;
            }
            else if (scanDataDic[strIP].Count() == 2 && ch != 0x03)
            {
                scanDataDic[strIP].Clear();
                return;
            }

            scanDataDic[strIP].Add(ch);

            // After six bytes, bytes 3 and 4 give the whole frame length, high byte first, header
            // and end byte included. Length bytes 0x00 0x2A mean a 42-byte frame.
            if (scanDataDic[strIP].Count() > 5)
            {
                int dlen = scanDataDic[strIP][2 + 1] * 256 + scanDataDic[strIP][2 + 2];
                //finish the rest data's fetch..

                if (scanDataDic[strIP].Count() >= dlen)
                {
                    // The frame is accepted only when the count equals the declared length exactly
                    // and its last byte is 0x40. If the declared length is below six, the count
                    // has already passed it, so the buffer is dropped.
                    if (scanDataDic[strIP].Count() == dlen && scanDataDic[strIP][dlen -1]== 0x40)
                    {
                        verfiConvertData(strIP, scanDataDic[strIP]);
                    }
                    scanDataDic[strIP].Clear();
                }
                
            }

        }

        //UI 进行 前端 备注
        void verfiConvertData(string conIP, List<byte> Package)
        {
            // Needs at least 15 bytes because the five 16-bit fields read below end at offset 14.
            if (Package.Count < 15)
            {
                return;
            }

            int appId = Package[0 + 5] * 256 + Package[0 + 6];
            int devId = Package[0 + 7] * 256 + Package[0 + 8];
            int hcmd = Package[0 + 9] * 256 + Package[0 + 10];
            int lcmd = Package[0 + 11] * 256 + Package[0 + 12];
            int remoteId = Package[0 + 13] * 256 + Package[0 + 14];

            Debug.WriteLine("receive app id {0} ,device id is {1} , {2} ---------------------", appId, devId, Package.Count);
            // A 42-byte reply with app id 6 and command 3 carries a 16-byte device name at offsets
            // 15 to 30. UtilCover.BytesToString converts that name.
            if (Package.Count == 42 && appId == 6 && hcmd == 0x03)
            {

                byte[] deviceName = new byte[16];
                int index = 15;
                Array.Clear(deviceName, 0, 16);
                for (int i = 0; i < 16; i++)
                {
                    deviceName[i] = Package[index++];
                }

                IPProces.printAryByte("\nverify devicename byte: ", deviceName);
                string name = UtilCover.BytesToString(deviceName, 16, true);

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                { }));
            }
     
        }


        /// <summary>
        /// Writes each byte as a decimal number followed by a comma, then ends the line in the
        /// debug output.
        /// </summary>
        public static void printbytes(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                Debug.Write(bytes[i] + ",");
            }
            Debug.WriteLine("");
        }
        #endregion



 
        /// <summary>
        /// Compares each module's appID and devID with the given pair and keeps scanning after a
        /// match. It returns true if any module matches both, and false when deviceList is empty.
        /// </summary>
        bool isThisDeviceExist(int apid, int devid)
        {
            bool result = false;
             foreach(var item in deviceList)
            {
                if (item.appID == apid && item.devID == devid) result = true;
            }
 

            return result;
        }

 

        #region 开始扫描  
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Empties the device panel and runs setLedDisconnect, which also sends the 0xFFFD
        /// disconnect notice to the page, before starting a background thread.
        /// </summary>
        public void SeachDevice()
        {
             DeviceList.Children.Clear();    
            setLedDisconnect();

            new System.Threading.Thread(new ThreadStart(() => {
            } )).Start();

        }

        /// <summary>
        /// Must run on the UI thread because it adds to the DeviceList panel, so onScanChanged
        /// calls it through the dispatcher. The module's warning stays visible until enableDevice
        /// hides it. No duplicate check is made, so one address can appear more than once.
        /// </summary>
        public void addNewDevice( CDeviceModule deviceModule)
        {
            deviceModule.Margin = new Thickness(0, 3, 0, 3);
            deviceList.Add(deviceModule);
            deviceModule.setwarnningVisb(true);
            DeviceList.Children.Add(deviceModule);
        }

        /// <summary>
        /// Sets the module's name and ids, hides the warning, and subscribes deviceClick. Each call
        /// adds another subscription, so a module enabled twice raises deviceClick twice per click.
        /// </summary>
        public void enableDevice(CDeviceModule deviceModule, string deviceName,  int appID, int devID)
        {
            deviceModule.DeviceName = deviceName;
            deviceModule.appID = appID;
            deviceModule.devID = devID;

            deviceModule.setwarnningVisb(false);
            deviceModule.onclickEvent += deviceClick;
        }


        /// <summary>
        /// Writes the clicked device's ids into the provisioning data before any prompt, so they
        /// change even when the user cancels. The casts to ushort keep only the low 16 bits.
        /// Connecting happens when not in offline load/save mode and the device is not marked
        /// connected; otherwise the click may disconnect it.
        /// </summary>
        void deviceClick(object sender, RoutedEventArgs e)
        {
            CDeviceModule device = sender as CDeviceModule;
            CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)device.devID;
            CMatrixData.matrixData.matrixDevProvision.pMachineID = (ushort)device.appID;
            Debug.WriteLine(device.DeviceName +" Click");

            if ( !CMatrixData.OXLoadSaveOffLine &&  !device.isConnected)
            {
                if (NetCilent.netCilent.isConnected())
                {
                    // Declining the prompt leaves the current connection and every flag as they
                    // are.
                    if (MessageBox.Show("Are you sure to  switch to a new connection?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                        return;

                    NetCilent.netCilent.disConnect();

                    // Every module is unmarked, since only one shared client connection exists at
                    // a time.
                    foreach (var dev in deviceList)
                    {
                        dev.isSelected = false;
                        dev.isConnected = false;
                    }

                    // Blocks the UI thread for two seconds after disconnecting, so the
                    // isNetConnected check below reads the client's state after this pause.
                    Thread.Sleep(2000);
                }

                // Connects only if the shared client reports no network connection and accepts
                // this address, and only then marks the device connected. A connect that fails
                // later unmarks it through onCommuteDisconnected.
                if ( !NetCilent.netCilent.isNetConnected &&  NetCilent.netCilent.isCouldSwitchToThisIP(device.DevAddr))
                {
                    NetCilent.netCilent.connect(device.DevAddr);

                    Debug.WriteLine("-------------------------------連接-------------------------------");
                    device.isSelected = true;
                    device.isConnected = true;
                }

            }
            else
            {
                // Also reached in offline mode, so a device marked connected can still be
                // disconnected then. The flags are cleared only if the user confirms.
                if (device.isConnected && NetCilent.netCilent.isConnected()) //当前设备被连接,斷開
                {
                    if (MessageBox.Show("Are you sure to disconnect current connection?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        Debug.WriteLine("-------------------------------斷開-------------------------------");
                        NetCilent.netCilent.disConnect();
                        device.isSelected = false;
                        device.isConnected = false;
                    }
                }
            }
        }
        #endregion



        #region 通讯socket连接事件
        /// <summary>
        /// Runs on a client thread, so flag changes and the LED update are queued to the
        /// dispatcher. Every module whose address equals addr is unmarked, including duplicates
        /// from repeated scans.
        /// </summary>
        void onCommuteDisconnected(string addr, EventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                      new ThreadStart(delegate { 
                                            #region remove.
                                            foreach (CDeviceModule dev in deviceList)
                                            {
                                                if ( addr == dev.DevAddr )
                                                {
                                                    dev.isSelected = false;
                                                    dev.isConnected = false;
                                                }
                                            }
                                            #endregion

                                            setLedDisconnect();
                            }));

        }
        #endregion

        /// <summary>
        /// Feeds the first dlen received bytes one at a time into the shared frame buffer.
        /// </summary>
        void onCommuteReceiveByte(string conIP, Byte[] m_rData, int dlen, EventArgs e)
        {
            for (int i = 0; i < dlen; i++)
            {
                recByte(m_rData[i]);
            }
        }

        /// <summary>
        /// Uses the same 0x01 0x20 0x03 header and the same big-endian length in bytes 3 and 4 as
        /// verifyReadByte. It waits for 18 bytes before reading the length, so any frame declared
        /// shorter than 18 is dropped. With length bytes 0x00 0x14, it collects 20 bytes and passes
        /// them on if byte 19 is 0x40.
        /// </summary>
        void recByte(byte ch)
        {
            if (m_recCmd.Count() == 0 && ch != 0x01)
            {
                m_recCmd.Clear();
                return;
            }
            else if (m_recCmd.Count() == 1 && ch != 0x20)
            {
                m_recCmd.Clear();
                return;
            }
            else if (m_recCmd.Count() == 2 && ch != 0x03)
            {
                m_recCmd.Clear();
                return;
            }
            m_recCmd.Add(ch);
            // The length check starts at 18 bytes because that is the smallest frame passed on.
            if (m_recCmd.Count() >= 16 + 2)
            {
                int dlen = m_recCmd[2 + 1] * 256 + m_recCmd[2 + 2];

                //finish the rest data's fetch..

                if (m_recCmd.Count() >= dlen)
                {
                    if (m_recCmd.Count() == dlen && m_recCmd[dlen - 1] == 0x40)
                    {
                        convertData(m_recCmd);
                    }
                    m_recCmd.Clear();
                }
            }
        }

        /// <summary>
        /// Reads the app id at offsets 5 and 6, the device id at 7 and 8, and the command at 9 and
        /// 10. Only app ids that CMatrixData.isBelongMatrixSeries accepts are handled. Most cases
        /// parse the frame into m_A8Cover, then notify the page with the command and an index or
        /// flag. Per-item data starts at offset 11.
        /// </summary>
        void convertData(List<byte> Package)
        {
            if (Package.Count < 13)
            {
                return;
            }

            int appId = Package[0 + 5] * 256 + Package[0 + 6];
            int devId = Package[0 + 7] * 256 + Package[0 + 8];
            int lcmd = Package[0 + 9] * 256 + Package[0 + 10];

            if (CMatrixData.isBelongMatrixSeries(appId))
            {
                Debug.WriteLine("接收到数据.... " + lcmd);


                switch (lcmd)
                {
                    case 0x51: //CMD_Sensitivity
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_sensitivity(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    
                    case 0x56:
                        {
                            Debug.WriteLine("begin read input DC48V flag below");
                            CMatrixData.matrixData.m_A8Cover.iRead_DC48VFlag(Package);

                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x63:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_sigMeters(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x86:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_AutoMixerSelect(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x57:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_AutoMixerSetting(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x6D:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Relay(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    case 0x9D:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Gpi(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    
                    case 0x52:
                        {
                            // The subcommand sits at offsets 11 and 12. Only the listed
                            // subcommands are forwarded, and they are sent in place of 0x52; any
                            // other subcommand sends nothing.
                            int subcmd = Package[11 + 0] * 256 + Package[11 + 1];
                            switch (subcmd)
                            {
                                case 0x53:
                                case 0x54:
                                    sendMSG_note_MatrixAVIII(subcmd, 0);
                                    Debug.WriteLine("channel eqflat..return as ack subcommnd.........");
                                    break;
                                case 0x5C:
                                case 0x5D:
                                case 0x5F:
                                case 0x87:
                                    sendMSG_note_MatrixAVIII(subcmd, 0);
                                    break;
                            }
                        }
                        break;  

                    case 0x4B:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_DuckerParameter(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);

                            Debug.WriteLine("ducker parameters receive over....");
                        }
                        break;
                    
                    case 0x4C:
                        {
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                            Debug.WriteLine("ducker input mixer receive over....");
                        }
                        break;

                    case 0x64:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_DuckerGainInsert(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);

                            Debug.WriteLine("ducker input mixer gain receive over....");
                        }
                        break;

                    case 0x6F:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_FBCStatus(Package);

                            // The page gets the raw enable byte at offset 11 as its flag instead
                            // of zero.
                            byte enable = Package[11];
                            sendMSG_note_MatrixAVIII(lcmd, enable);
                        }
                        break;

                    case 0x6E:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_FBCSetting(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    
                    case 0x70:
                        {
                            // Copies three raw bytes, offsets 11 to 13, into the feedback-control
                            // arrays without a reader call.
                            CMatrixData.matrixData.m_A8Cover.m_FbcParam[2] = Package[11];
                            CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[0] = Package[12];
                            CMatrixData.matrixData.m_A8Cover.m_FBCClearFlag[1] = Package[13];

                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;


                    case 0x61:
                        {
                            Debug.WriteLine("begin read preset list....");
                            CMatrixData.matrixData.m_A8Cover.iRead_PresetList(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    // About channel phase process?? 
                    case 0x7A:
                    case 0x7E:
                        {
                            Debug.WriteLine("begin process chanel phase....");
                            CMatrixData.matrixData.m_A8Cover.iRead_Phase(Package);

                            // cmd equals lcmd here, so the flag is 1 for 0x7E and 0 for 0x7A.
                            int cmd = Package[9] * 256 + Package[10];
                            int simulFlag = (cmd == 0x7E ? 1 : 0);                
                            sendMSG_note_MatrixAVIII(lcmd, simulFlag);
                        }
                        break;
                    
                    case 0x78:
                    case 0x7c:
                        {
                            Debug.WriteLine("begin process chanel fader gain....");
                            CMatrixData.matrixData.m_A8Cover.iRead_FaderGain(Package);
                            // Same pattern as the phase case: 0x7c gives flag 1 and 0x78 gives
                            // flag 0.
                            int cmd = Package[9 + 0] * 256 + Package[9 + 1];
                            int simulFlag = (cmd == 0x7c ? 1 : 0);
                            sendMSG_note_MatrixAVIII(lcmd, simulFlag);
                        }
                        break;

                    case 0x6A:
                        {
                            // The scene byte at offset 11 picks the follow-up. Values 0 to 23
                            // trigger an export-memory notice, a 500 ms block of the receiving
                            // thread, then an import of scene+1, so scene 0 imports 1. Value 24
                            // triggers the notice and a preset-list recall. Larger values only
                            // notify the page.
                            int scene = Package[11+0];
                            sendMSG_note_MatrixAVIII(lcmd, scene);

                            if (scene < 24)
                            {
                                byte[] b = new byte[1];
                                VMSGModule.Messenger.Notify(7, 7, LConst.PCMD_LoadExportMemory, b);

                                Thread.Sleep(500);
                                CMatrixData.matrixData.sendCMD_ImportLocalMemoryDataToDevice(scene+1);
                            }
                            else if ( scene == 24)
                            {
                                byte[] b = new byte[1];
                                VMSGModule.Messenger.Notify(7, 7, LConst.PCMD_LoadExportMemory, b);

                                CMatrixData.matrixData.sendCMD_recallPresetList();
                            }
                        }
                        break;

                    case 0x66:
                        {
                            // The packet index byte at offset 11 goes to the page after the frame
                            // is queued for export.
                            int packageIndex = Package[11 + 0];
                            CMatrixData.matrixData.pushMemoryData_toExport(Package);
                            sendMSG_note_MatrixAVIII(lcmd, packageIndex);
                        }
                        break;
                    case 0x53:
                    case 0x54:
                        {
                            Debug.WriteLine("over..receive channel eqflat...");
                        }
                        break;

                    case 0x45:
                    case 0x46:
                        {
                            // Band and channel bytes at offsets 11 and 12 are one-based and become
                            // zero-based. 0x46 moves the band up by 12. Channels 2 to 9 map to
                            // outputs 0 to 7, and any other channel gets 8 added. For example,
                            // channel byte 5 gives chindex 4 and then chout 2, and band byte 3 on
                            // 0x46 gives 14. A zero byte gives -1, which becomes 255 when cast to
                            // byte.
                            CMatrixData.matrixData.m_A8Cover.iRead_EQ(Package);
                            int cmd = Package[9 + 0] * 256 + Package[9 + 1];
                            int bandindex = Package[11 + 0] - 1; //band index
                            int chindex = Package[12 + 0] - 1; 
                            
                            if ( cmd == 0x46 ) 
                            {
                                bandindex = bandindex + 12;
                            }

                            int chout = ( chindex >= 2 && chindex < 10 ? chindex - 2 : chindex + 8 );
                            byte[] outb = new byte[2];
                            
                            outb[0] = (byte)chout;
                            outb[1] = (byte)bandindex;
                            sendMSG_note_MatrixAVIII(lcmd, outb);
                            Debug.WriteLine("over..receive inputEQ...");
                        }
                        break;
                    
                    case 0x4E:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_MatrixSingleChanel(Package);
                            Debug.WriteLine("over..receive matrix.command..");

                            // Offset 11 holds a one-based index, sent to the page as zero-based.
                            int dataIndex = Package[11 + 0] - 1;

                            sendMSG_note_MatrixAVIII(lcmd, dataIndex);
                        }
                        break;

                    case 0x5A:
                        {
                            // Offset 12 picks the range: type 1 adds 12, so index byte 3 with type
                            // 1 gives 14. Any other type keeps the index as is.
                            CMatrixData.matrixData.m_A8Cover.iRead_renewChname(Package);
                            int index = Package[11 + 0] - 1;
                            int type = Package[12 + 0];

                            if ( type == 1 ) index += 12;
                            sendMSG_note_MatrixAVIII(lcmd, index);
                        }
                        break;

                    case 0x0C:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_MatrixA8DeviceInfo(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    

                    case 0x65:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Mute(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;
                    
                    case 0x47: //CMD_InCompressor
                    case 0x48: //CMD_OutCompressor
                        {

                            CMatrixData.matrixData.m_A8Cover.iRead_Compressor(Package);
                            // Input and output compressors send the same zero-based index from
                            // offset 11; the command tells them apart.
                            int index = Package[11 + 0] - 1;
                            sendMSG_note_MatrixAVIII(lcmd, index);
                            Debug.WriteLine("over..receive chanel compressor....{0}  chindex {1}", lcmd, index);
                        }
                        break;



                    case 0x89:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_LockPwd(Package);
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x49:
                    case 0x4A:
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_Delay(Package);
                            // pos walks offsets 9 to 11. It reads the command, then the one-based
                            // channel. Output delay (0x4A) adds 12, so channel byte 1 on 0x4A
                            // gives 12.
                            int pos = 9;
                            int cmd = Package[pos++] * 256 + Package[pos++];
                            int index = Package[pos++] -1;
                            if (cmd == 0x4A) index += 12;

                            Debug.WriteLine("receive input/output delay now.....");
                            sendMSG_note_MatrixAVIII(lcmd, index);
                        }
                        break;

                    case 0x43:
                        {
                            Debug.WriteLine("receive input expgate now....");
                            CMatrixData.matrixData.m_A8Cover.iRead_InputExpGate(Package);
                            int dataIndex = Package[11 + 0] - 1;

                            sendMSG_note_MatrixAVIII(lcmd, dataIndex);
                            Debug.WriteLine("over..receive channel input expGate....");
                        }
                        break;

                    case 0x60: //ACK CMD_MCURREADFLASH, --  android 取到dsp current scene
                        if (appId == 6)
                        {
                            // Handled only for app id 6. The reader gets an array copy of the
                            // frame.
                            CMatrixData.matrixData.m_A8Cover.iRead_CurrentScene(Package.ToArray(), false, false);
                            Debug.WriteLine("receive current sence over ........................");
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }
                        break;

                    case 0x59: //CMD_DEVINFO
                        Debug.WriteLine("appID  receive  {0}.............", appId);
                        // Handled for app ids 2 and 6, using the same device-info reader as 0x0C.
                        if (appId == 2 || appId== 6)
                        {
                            CMatrixData.matrixData.m_A8Cover.iRead_MatrixA8DeviceInfo(Package);
                            Debug.WriteLine("receive read device info ........................");
                            sendMSG_note_MatrixAVIII(lcmd, 0);
                        }    
                        break;
                }

            }
        }

        /// <summary>
        /// Runs when the shared client connects. It asks the device for its current data, tells the
        /// page with code 700, then queues the green LED to the dispatcher because this is not the
        /// UI thread.
        /// </summary>
        void onCommuteConnected(string conIP, EventArgs e)
        {
            Debug.WriteLine("DSP 窗口连接到设备.... ");

            CMatrixData.matrixData.sendCMD_recallCurrence( false ); 

            sendMSG_note_MatrixAVIII(700, 0);  // DSP page connect..
            dtInvoke(setLedConnect);
        }

        #region ledConnect 通知Page
        /// <summary>
        /// Sets the connection LED; it must run on the UI thread, so onCommuteConnected calls it
        /// through dtInvoke.
        /// </summary>
        public void setLedConnect()
        {

            conLed.LedStatus = Lib.Controls.LED_Status.LED_Green;
        }

        //连接断开 , 通知Page..
        public void setLedDisconnect()
        {
 
            // Runs on the UI thread, from SeachDevice or from the dispatcher work in
            // onCommuteDisconnected. Besides turning the LED red, it always sends 0xFFFD so the
            // page can react to the lost connection.
            conLed.LedStatus = Lib.Controls.LED_Status.LED_Red;
            // DSP 网络断开 ， DSP 清理动作  
            sendMSG_note_MatrixAVIII(0xFFFD, 0); // DSP page 断开 Commux 
        }
        #endregion 

        #region 状态消息发送


        /// <summary>
        /// hcmd ranges from device command codes such as 0x51 to the window's own event codes, 700
        /// for connected and 0xFFFD for disconnected.
        /// </summary>
        public void sendMSG_note_MatrixAVIII(int hcmd, int lcmd)
        {
            // Both overloads send to DSPPageGUIClass with the message DSPPageGUIClass. The first parameter
            // is the device command, and the second carries an index or flag despite its name.
            CMDSender.sendMsgWithoutData(MatrixCMD.DSPPageGUIClass, MatrixCMD.DSPPageGUIClass, hcmd, lcmd, 0);
        }

        /// <summary>
        /// Used when the page needs more than one value, such as the EQ case's output channel and
        /// band pair.
        /// </summary>
        public void sendMSG_note_MatrixAVIII(int hcmd, byte[] data)
        {
            CMDSender.sendMsgWithData(MatrixCMD.DSPPageGUIClass, MatrixCMD.DSPPageGUIClass, data, hcmd, 0, 0);
        }
        #endregion

        /// <summary>
        /// Set true when the window loads and false when it unloads.
        /// </summary>
        bool pageActive = false;
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            pageActive = true;
        }

        private void mItemExit_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process at once with exit code -1; windows are not closed in the
            // usual order.
            Environment.Exit(-1);
        }

        /// <summary>
        /// The menu item's Tag must hold a culture name string. A null Tag makes CultureInfo throw
        /// ArgumentNullException, and an unknown name throws CultureNotFoundException.
        /// </summary>
        private void LanguageSwich_Click(object sender, RoutedEventArgs e)
        { WPFLocalization.LocalizationManager.UICulture = new System.Globalization.CultureInfo((sender as FrameworkElement).Tag as string); }

        /// <summary>
        /// Opened modally, so this window waits until the about window closes.
        /// </summary>
        private void iVersion_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow wnd = new AboutWindow();

            wnd.ShowDialog();
        }

        /// <summary>
        /// Clears the flag that MetroWindow_Loaded set.
        /// </summary>
        void un_loaded(object sender, RoutedEventArgs e)
        {
            pageActive = false;
        }
    }
}
