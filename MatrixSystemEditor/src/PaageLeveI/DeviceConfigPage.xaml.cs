/*
 * Shows the devices from a network scan as a list of NewDeviceModule tiles in DeviceList, and
 * shows the settings page for the selected tile in DeviceFrame. refreshDevList rebuilds the tiles
 * from a scan and makes sure CMatrixData has one data object per DeviceID, in the dictionary for
 * that device's machine type. deviceClick and refreshFrame then point CMatrixData's current-device
 * object and provision record at the chosen device and load the matching page. selectedIndex, an
 * index into DeviceList.Children, is the state these methods share; doubleClickJump can also set
 * it from the static clickAppID and clickDeviceID. In TCP mode, choosing a device while not
 * connected can open a connection to its address.
 */
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.PageLeveII;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace MatrixSystemEditor.PaageLeveI {
    /// <summary>
    /// DeviceConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConfigPage : Page {
        /// <summary>
        /// Set by deviceClick to the machine type of the clicked tile and read by doubleClickJump.
        /// Being static, it is shared by every instance of this page. A value of 0 makes
        /// doubleClickJump skip its tile search.
        /// </summary>
        public static int clickAppID;
        /// <summary>
        /// Compared with each tile's devID in doubleClickJump to find the tile to select. This
        /// class only reads it.
        /// </summary>
        public static int clickDeviceID;
        public static string clickIP;

        bool firstLoaded = true;

        /// <summary>
        /// A copy of the device list from the last refreshDevList call. The rebuild loop walks this
        /// copy rather than the caller's list. clearList empties it.
        /// </summary>
        List<NDevInfo> tempList = new List<NDevInfo>();

        /// <summary>
        /// Must be assigned before the page loads or the refresh button is pressed, because
        /// Page_Loaded and Button_Click call RefreshDevicePageList on it. Its value is also handed
        /// to every DSPPage as ParentMainWindow.
        /// </summary>
        public MainWindow _parentWin;

        //保存所有打开的DSP界面
        public Dictionary<int, DSPPage> dspPageDictionary;

        /// <summary>
        /// Position of the selected tile in DeviceList.Children, not its iTag. It starts at 0, so
        /// the first tile is marked selected after the first scan. deviceClick sets it with
        /// IndexOf, which gives -1 when the tile is not in the list.
        /// </summary>
        public int selectedIndex = 0;

        /// <summary>
        /// Each non-decoder device type has a single page instance that is reused for every device
        /// of that type. Switching devices only changes the page's newDeviceModule and the matching
        /// CMatrixData cover object; no new page is built.
        /// </summary>
        RVC100DPage rvc100dPage;
        PagingZonesSettingPage zonePage;
        RPMPage rpmPage;
        RemoteVolumeControlSettingPage remoteVolumePage;
        RemoteVolumeControlAndAudio remoteVolumeAduioPage;
        RIOConfigPage rioConfigPage;
        /// <summary>
        /// Builds the shared pages once, so their state lasts for the whole life of this page.
        /// Decoder pages are built later, one per DeviceID, in refreshDevList.
        /// </summary>
        public DeviceConfigPage() {
            InitializeComponent();
            dspPageDictionary = new Dictionary<int, DSPPage>();
            rvc100dPage = new RVC100DPage();
            zonePage = new PagingZonesSettingPage();
            rpmPage = new RPMPage();
            // Gives the zones page a back-reference to this page; no other page built here gets
            // one.
            zonePage._parentwin = this;

            remoteVolumePage = new RemoteVolumeControlSettingPage();
            remoteVolumeAduioPage = new RemoteVolumeControlAndAudio();
            rioConfigPage = new RIOConfigPage();
        }
        /// <summary>
        /// Unlike clearDevices, this also forgets the stored scan copy in tempList.
        /// </summary>
        public void clearList() {
            tempList.Clear();
            DeviceList.Children.Clear();
        }
        /// <summary>
        /// Reselects and, where possible, connects to the device named by clickAppID and
        /// clickDeviceID, falling back to the current selectedIndex when clickAppID is 0 or no tile
        /// matches.
        /// </summary>
        public void doubleClickJump() {
            // Sent before any lookup, so it goes out even when no tile matches or no connection is
            // made.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
            if (clickAppID != 0) {
                for (int i = 0; i < DeviceList.Children.Count; i++) {
                    // The direct cast relies on DeviceList holding only NewDeviceModule tiles,
                    // which is true because refreshDevList adds nothing else.
                    NewDeviceModule clickModule = (NewDeviceModule)DeviceList.Children[i];
                    System.Diagnostics.Debug.WriteLine(clickAppID + " : " + clickModule.appID);
                    System.Diagnostics.Debug.WriteLine(clickDeviceID + " : " + clickModule.devID);
                    if (clickAppID == clickModule.appID && clickDeviceID == clickModule.devID) {
                        selectedIndex = i;
                        break;
                    }
                }
            }
            //如果是切换设备，则必须在没连接的情况下才能切换
            if (CMatrixData.IsTcpMode && selectedIndex < DeviceList.Children.Count
               && !CMatrixData.OXLoadSaveOffLine
                && !CommLibrary.NetCilent.netCilent.isNetConnected
                && CommLibrary.NetCilent.netCilent.isCouldSwitchToThisIP((DeviceList.Children[selectedIndex] as NewDeviceModule).DevAddr)
                && DeviceList.Children.Count > selectedIndex
                && (DeviceList.Children[selectedIndex] as NewDeviceModule).isA8MachineValid) {
                // Reached only in TCP mode, outside offline load/save, while no connection is
                // open, when the client accepts this address and the tile's isA8MachineValid flag
                // is set. The selectedIndex < Count test comes first, so && stops before any
                // indexed access when the index is past the end.
                CommLibrary.NetCilent.netCilent.connect((DeviceList.Children[selectedIndex] as NewDeviceModule).DevAddr);
            }
            DispatcherHelper.DoEvents();
        }
        /// <summary>
        /// Rebuilds the tile list from a scan. Each device with a supported MachineID gets a new
        /// tile wired to deviceClick and, if it has none yet, a data object in the CMatrixData
        /// dictionary for its type. Existing data objects are reused, so settings survive a rescan,
        /// and only their IsLocalDevice flag, plus IsVirtual for decoders, is refreshed.
        /// </summary>
        public void refreshDevList(List<NDevInfo> nDevInfos) {
            int i = 0;
            // Tiles are created from scratch on every call, so click handlers attached to the old
            // tiles are dropped along with them.
            DeviceList.Children.Clear();
            tempList.Clear();
            foreach (NDevInfo s in nDevInfos) {
                tempList.Add(s);
            }
            foreach (NDevInfo singleDevice in tempList) {
                // Any MachineID not listed here gets no tile, and the device is skipped silently.
                switch (singleDevice.MachineID) {
                    case (int)MatrixDevice.StreamingAudioDecoder://6
                        // DevId is DeviceID as four upper-case hex digits, e.g. DeviceID 26 gives
                        // "001A". deviceClick and refreshFrame parse it back with
                        // AllowHexSpecifier to get 26.
                        NewDeviceModule dsp = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.StreamingAudioDecoder,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber=singleDevice.pDevSNONumber,
                            pFirmwareVer= singleDevice.pFirmwareVer
                        };
                        // iTag is the device's position in the scan. Because skipped devices still
                        // advance i, it can be larger than the tile's index in DeviceList.
                        dsp.iTag = i;
                        DeviceList.Children.Add(dsp);
                        // A decoder's DSPPage and its IOMatrixA8 data are created only the first
                        // time its DeviceID is seen. A rescan keeps the existing page and data,
                        // and only refreshes the flags below; data loaded before the first scan
                        // is kept too.
                        if (!dspPageDictionary.ContainsKey(singleDevice.DeviceID)) {
                            dspPageDictionary[singleDevice.DeviceID] = new DSPPage(singleDevice.DeviceID) { ParentMainWindow = _parentWin };

                            if (!CMatrixData.matrixData.IOMatrixA8Dictionary.ContainsKey(singleDevice.DeviceID))
                                CMatrixData.matrixData.IOMatrixA8Dictionary[singleDevice.DeviceID] = new IOMatrixA8() {
                                    DevID = singleDevice.DeviceID,
                                    m_DeviceName=CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName,(int)MatrixFieldLength.NameLen),
                                    IsLocalDevice=singleDevice.IsLocalDevice
                                };
                        }
                        // Runs on every scan, including for data that came from before the first
                        // scan, so any decoder that shows up in a scan is marked as not virtual.
                        CMatrixData.matrixData.IOMatrixA8Dictionary[singleDevice.DeviceID].IsVirtual = false;
                        CMatrixData.matrixData.IOMatrixA8Dictionary[singleDevice.DeviceID].IsLocalDevice = singleDevice.IsLocalDevice;
                        dsp.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                    case (int)MatrixDevice.RemoteVolumeControl100D://33
                        NewDeviceModule rvc100d = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.RemoteVolumeControl100D,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber=singleDevice.pDevSNONumber,
                            pFirmwareVer = singleDevice.pFirmwareVer
                        };
                        rvc100d.iTag = i;
                        DeviceList.Children.Add(rvc100d);
                        // The data object is created only the first time a DeviceID appears. Later
                        // scans keep the stored object and update only IsLocalDevice below.
                        if (!CMatrixData.matrixData.IORVC100DDictionary.ContainsKey(singleDevice.DeviceID)) {
                            CMatrixData.matrixData.IORVC100DDictionary[singleDevice.DeviceID] = new IORVC100D {
                                DevID = singleDevice.DeviceID,
                                m_DeviceName = CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName, (int)MatrixFieldLength.NameLen),
                                IsLocalDevice = singleDevice.IsLocalDevice
                            };
                        }
                        CMatrixData.matrixData.IORVC100DDictionary[singleDevice.DeviceID].IsLocalDevice = singleDevice.IsLocalDevice;
                        rvc100d.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                    case (int)MatrixDevice.RemoteParameterManagement://8
                        NewDeviceModule rpm200 = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.RemoteParameterManagement,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber = singleDevice.pDevSNONumber,
                            pFirmwareVer = singleDevice.pFirmwareVer
                        };
                        rpm200.iTag = i;
                        DeviceList.Children.Add(rpm200);
                        if (!CMatrixData.matrixData.IORPM200Dictionary.ContainsKey(singleDevice.DeviceID)) {
                            // The name goes through the same NameLen conversion as the other
                            // device types. The stored name is not updated on later scans, even if
                            // the device reports a new one.
                            CMatrixData.matrixData.IORPM200Dictionary[singleDevice.DeviceID] = new commom.IORPM200 {
                                DevID = singleDevice.DeviceID,
                                m_DeviceName = CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName, (int)MatrixFieldLength.NameLen),
                                IsLocalDevice = singleDevice.IsLocalDevice
                            };
                        }
                        CMatrixData.matrixData.IORPM200Dictionary[singleDevice.DeviceID].IsLocalDevice= singleDevice.IsLocalDevice;
                        rpm200.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                    case (int)MatrixDevice.RemoteVolumeControlAndAudio://10
                        NewDeviceModule rva200 = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.RemoteVolumeControlAndAudio,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber=singleDevice.pDevSNONumber,
                            pFirmwareVer=singleDevice.pFirmwareVer
                        };
                        rva200.iTag = i;
                        DeviceList.Children.Add(rva200);
                        if (!CMatrixData.matrixData.IORVA200Dictionary.ContainsKey(singleDevice.DeviceID)) {
                            // The two remote-volume types both use the IORVC1000 class. This one
                            // is built with constructor argument 1 and its own AppID, and it is
                            // stored in a separate dictionary from the type-9 objects.
                            CMatrixData.matrixData.IORVA200Dictionary[singleDevice.DeviceID] = new commom.IORVC1000(1) {
                                AppID = (int)MatrixDevice.RemoteVolumeControlAndAudio,
                                DevID = singleDevice.DeviceID,
                                m_DeviceName = CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName, (int)MatrixFieldLength.NameLen),
                                IsLocalDevice = singleDevice.IsLocalDevice
                            };
                        }
                        CMatrixData.matrixData.IORVA200Dictionary[singleDevice.DeviceID].IsLocalDevice = singleDevice.IsLocalDevice;
                        rva200.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                    case (int)MatrixDevice.RemoteVolumeControl://9
                        NewDeviceModule rvc1000 = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.RemoteVolumeControl,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber = singleDevice.pDevSNONumber,
                            pFirmwareVer = singleDevice.pFirmwareVer
                        };
                        rvc1000.iTag = i;
                        DeviceList.Children.Add(rvc1000);
                        if (!CMatrixData.matrixData.IORVC1000Dictionary.ContainsKey(singleDevice.DeviceID)) {
                            // The same class as the type-10 case, built with argument 0 and stored
                            // in IORVC1000Dictionary.
                            CMatrixData.matrixData.IORVC1000Dictionary[singleDevice.DeviceID] = new commom.IORVC1000(0) {
                                AppID = (int)MatrixDevice.RemoteVolumeControl,
                                DevID = singleDevice.DeviceID,
                                m_DeviceName = CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName, (int)MatrixFieldLength.NameLen),
                                IsLocalDevice = singleDevice.IsLocalDevice
                            };
                        }
                        CMatrixData.matrixData.IORVC1000Dictionary[singleDevice.DeviceID].IsLocalDevice = singleDevice.IsLocalDevice;
                        rvc1000.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                    case (int)MatrixDevice.RioConfig://11
                        NewDeviceModule rio200 = new NewDeviceModule {
                            DeviceName = singleDevice.strDevName,
                            DevAddr = singleDevice.IpAddress,
                            DevId = singleDevice.DeviceID.ToString("X4"),
                            appID = (int)MatrixDevice.RioConfig,
                            devID = singleDevice.DeviceID,
                            pDevSNONumber = singleDevice.pDevSNONumber,
                            pFirmwareVer = singleDevice.pFirmwareVer
                        };
                        rio200.iTag = i;
                        DeviceList.Children.Add(rio200);
                        if (!CMatrixData.matrixData.IORIO200Dictionary.ContainsKey(singleDevice.DeviceID)) {
                            // RIO devices use the generic IOCommon data object instead of a
                            // type-specific class.
                            CMatrixData.matrixData.IORIO200Dictionary[singleDevice.DeviceID] = new commom.IOCommon {
                                AppID = (int)MatrixDevice.RioConfig,
                                DevID = singleDevice.DeviceID,
                                m_DeviceName = CommLibrary.UtilCover.StringToBytes(singleDevice.strDevName, (int)MatrixFieldLength.NameLen),
                                IsLocalDevice = singleDevice.IsLocalDevice
                            };
                        }
                        CMatrixData.matrixData.IORIO200Dictionary[singleDevice.DeviceID].IsLocalDevice = singleDevice.IsLocalDevice;
                        rio200.onclickEvent += new NewDeviceModule.onClick(deviceClick);
                        break;
                }
                // Incremented for every scanned device, including skipped ones, which is why iTag
                // and the child index can differ.
                i++;
            }
            // Restores the highlight to the tile at selectedIndex. If the new list is shorter, no
            // tile is highlighted, but selectedIndex keeps its old value, so refreshFrame does
            // nothing until another tile is chosen.
            if (selectedIndex >= 0) {
                foreach (var item in DeviceList.Children) {
                    (item as NewDeviceModule).isSelected = false;
                }
                if (DeviceList.Children.Count > selectedIndex)
                    (DeviceList.Children[selectedIndex] as NewDeviceModule).isSelected = true;
            }
        }
        /// <summary>
        /// 设备列表界面的清除
        /// </summary>
        public void clearDevices() {
            // Clears only the tiles and leaves tempList as it is, unlike clearList.
            this.DeviceList.Children.Clear();
        }
        /// <summary>
        /// Shows the page for the tile at selectedIndex and points the CMatrixData provision and
        /// cover objects at that device. With isRefreshPage false, a page is reloaded only if it is
        /// already loaded. With true, every page's refresh and PageLoad also run. Page_Loaded calls
        /// it with true.
        /// </summary>
        public void refreshFrame(bool isRefreshPage = false) {
            // When selectedIndex is past the end, for example after the list shrank, the frame and
            // selection stay as they are.
            if (this.DeviceList.Children.Count > selectedIndex) {
                Debug.WriteLine("連接狀態：" + CMatrixData.isConnected());
                NewDeviceModule module = (NewDeviceModule)this.DeviceList.Children[selectedIndex];
                //IP地址转换。
                byte[] bIP = new byte[4];
                if (!string.IsNullOrEmpty(module.DevAddr)) {
                    string[] sIP = module.DevAddr.Split('.');
                    bIP = new byte[] { byte.Parse(sIP[0]), byte.Parse(sIP[1]), byte.Parse(sIP[2]), byte.Parse(sIP[3]) };
                }
                switch (module.appID) {
                    case (int)MatrixDevice.StreamingAudioDecoder:
                        // Hex DevId back to a number, e.g. "001A" gives 26, stored as ushort.
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        CMatrixData.matrixData.matrixDevProvision.pIP = bIP;
                        Debug.WriteLine(module.devID);

                        // Needs the dspPageDictionary entry that refreshDevList creates the first
                        // time a decoder's DeviceID is seen; the lookup throws
                        // KeyNotFoundException when it is missing.
                        dspPageDictionary[module.devID].newDeviceModule = module;
                        // Makes the selected decoder's stored data the current decoder data in
                        // CMatrixData. Each decoder keeps its own entry, so switching devices only
                        // moves this reference.
                        CMatrixData.matrixData.m_A8Cover = CMatrixData.matrixData.IOMatrixA8Dictionary[module.devID];
                        DeviceFrame.Content = dspPageDictionary[module.devID];
                        if (isRefreshPage)
                            dspPageDictionary[module.devID].refreshAllpages();
                        break;
                    case (int)MatrixDevice.RemoteVolumeControl100D:
                        CMatrixData.matrixData.rvc100DDevProvision.pIP = bIP;
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        rvc100dPage.newDeviceModule = module;
                        CMatrixData.matrixData.m_RVC100DCover= CMatrixData.matrixData.IORVC100DDictionary[module.devID];
                        if (isRefreshPage)
                            rvc100dPage.RefreshPage();
                        DeviceFrame.Content = rvc100dPage;

                        // The non-short-circuit | evaluates both sides. PageLoad runs when the
                        // page is already loaded, or when a full refresh is asked for even if it
                        // is not.
                        if (rvc100dPage.IsLoaded | isRefreshPage) {
                            rvc100dPage.PageLoad();
                        }
                        break;
                    case (int)MatrixDevice.RemoteParameterManagement:
                        CMatrixData.matrixData.rpmDevProvision.pIP = bIP;
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID= (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        DeviceFrame.Content = rpmPage;
                        rpmPage.newDeviceModule = module;
                        CMatrixData.matrixData.m_RPMCover = CMatrixData.matrixData.IORPM200Dictionary[module.devID];
                        if (isRefreshPage)
                            rpmPage.RefreshPage();
                        if (rpmPage.IsLoaded | isRefreshPage) {
                            rpmPage.PageLoad();
                        }
                        break;
                    case (int)MatrixDevice.RemoteVolumeControlAndAudio:
                        CMatrixData.matrixData.m_RVACover = CMatrixData.matrixData.IORVA200Dictionary[module.devID];
                        if (isRefreshPage)
                            remoteVolumeAduioPage.RefreshPage();
                        // These three types get a complete DeviceProvision: the name converted
                        // with length 16, MachineID taken from appID and the tile's connection
                        // state. It is copied into the shared provision record with
                        // devProvisionCopy.
                        CommLibrary.DeviceProvision rvacapabilityData = new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)module.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(module.DeviceName, 16),
                            pFirmwareVer = module.pFirmwareVer,
                            pDevSNONumber=module.pDevSNONumber,
                            isModuleConnect=module.isConnected
                        };
                        remoteVolumeAduioPage.newDeviceModule = module;
                        CMatrixData.matrixData.rvaDevProvision.devProvisionCopy(rvacapabilityData);
                        // pIP is set after devProvisionCopy, so whatever the copy does, the record
                        // ends up with this tile's address.
                        CMatrixData.matrixData.rvaDevProvision.pIP = bIP;
                        DeviceFrame.Content = remoteVolumeAduioPage;

                        if (remoteVolumeAduioPage.IsLoaded | isRefreshPage) {
                            remoteVolumeAduioPage.PageLoad();
                        }

                        break;
                    case (int)MatrixDevice.RemoteVolumeControl:
                        remoteVolumePage.newDeviceModule = module;
                        CMatrixData.matrixData.m_RVCover = CMatrixData.matrixData.IORVC1000Dictionary[module.devID];
                        if (isRefreshPage)
                            remoteVolumePage.RefreshPage();
                        CommLibrary.DeviceProvision capabilityData = new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)module.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(module.DeviceName, 16),
                            pFirmwareVer = module.pFirmwareVer,
                            pDevSNONumber = module.pDevSNONumber,
                            isModuleConnect=module.isConnected
                        };
                        CMatrixData.matrixData.rvcDevProvision.devProvisionCopy(capabilityData);
                        // As in the other cases, the address is assigned after the copy so it is
                        // the last value written.
                        CMatrixData.matrixData.rvcDevProvision.pIP = bIP;
                        DeviceFrame.Content = remoteVolumePage;

                        if (remoteVolumePage.IsLoaded | isRefreshPage) {
                            remoteVolumePage.PageLoad();
                        }
                        break;
                    case (int)MatrixDevice.RioConfig:
                        CommLibrary.DeviceProvision devPro = new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(module.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)module.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(module.DeviceName, 16),
                            pFirmwareVer = module.pFirmwareVer,
                            pDevSNONumber = module.pDevSNONumber,
                            isModuleConnect=module.isConnected
                        };
                        CMatrixData.matrixData.rioDevProvision.devProvisionCopy(devPro);
                        CMatrixData.matrixData.rioDevProvision.pIP = bIP;
                        rioConfigPage.newDeviceModule = module;
                        CMatrixData.matrixData.m_Rio200Cover= CMatrixData.matrixData.IORIO200Dictionary[module.devID];
                        // The RIO page uses Refresh where the other shared pages use RefreshPage.
                        if (isRefreshPage)
                            rioConfigPage.Refresh();
                        DeviceFrame.Content = rioConfigPage;

                        if (rioConfigPage.IsLoaded | isRefreshPage) {
                            rioConfigPage.PageLoad();
                        }
                        break;
                }
                // Moves the highlight to the shown tile only after its page has been switched in.
                foreach (var item in DeviceList.Children) {
                    (item as NewDeviceModule).isSelected = false;
                }
                module.isSelected = true;
            }
        }
        public bool isIPValid(string sIP) {
            return !string.IsNullOrEmpty(sIP) && Regex.IsMatch(sIP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$") && !sIP.Equals("127.0.0.1");
        }
        /// <summary>
        /// Asks the main window to rebuild the device list, which can come back here through
        /// refreshDevList.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            _parentWin.RefreshDevicePageList();
        }
        /// <summary>
        /// Click handler attached to every tile. It makes the clicked tile the selection, may start
        /// a connection, loads the clicked device's data and provision into CMatrixData, and always
        /// runs a full refresh and PageLoad on its page. Any exception is logged and swallowed.
        /// </summary>
        private void deviceClick(object sender,RoutedEventArgs e) {
            try {
                NewDeviceModule deviceModule = sender as NewDeviceModule;

                // The module's place in DeviceList: iTag is its scan position, which runs ahead of
                // it once refreshDevList has skipped an unsupported device.
                selectedIndex = DeviceList.Children.IndexOf(deviceModule);
                //切换状态的时候必须暂定所有定时器的刷新
                if (!CMatrixData.OXLoadSaveOffLine) {
                    // BeginInvoke queues the work, so it runs only after this handler has
                    // finished, and only at Background priority. The page switch below therefore
                    // happens before the tiles are stopped and re-highlighted.
                    this.DeviceList.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {
                        foreach (NewDeviceModule module in DeviceList.Children) {
                            module.isSelected = false;
                            // Each tile's ReadyStopDevice runs and its stopTimer is enabled,
                            // including the tile that was just clicked.
                            module.ReadyStopDevice();
                            module.stopTimer.IsEnabled = true;
                        }
                        deviceModule.isSelected = true;
                    }));
                }

                // The bounds check keeps clickAppID unchanged when selectedIndex is past the end of
                // the list.
                if (DeviceList.Children.Count > selectedIndex) {
                    clickAppID = (DeviceList.Children[selectedIndex] as NewDeviceModule).appID;
                }

                //如果是切換设备，则必须在没连接的情况下才能切换
                if (CMatrixData.IsTcpMode
                    && !CMatrixData.OXLoadSaveOffLine
                    && !CommLibrary.NetCilent.netCilent.isNetConnected
                    && CommLibrary.NetCilent.netCilent.isCouldSwitchToThisIP(deviceModule.DevAddr)
                        && clickAppID == (int)MatrixDevice.StreamingAudioDecoder ) {
                    // Unlike doubleClickJump, a click opens a connection only for decoder tiles,
                    // using clickAppID as just updated. It happens only in TCP mode, outside
                    // offline load/save, while no connection is open and when the client accepts
                    // the address.
                    System.Diagnostics.Debug.WriteLine("begin connect to device now.");
                    CommLibrary.NetCilent.netCilent.connect(deviceModule.DevAddr);
                }
                //IP地址转换。
                byte[] bIP = new byte[4];
                if (!string.IsNullOrEmpty(deviceModule.DevAddr)&&isIPValid(deviceModule.DevAddr)) {
                    string[] sIP = deviceModule.DevAddr.Split('.');
                    for (int i = 0; i < 4; i++) {
                        bIP[i] = byte.Parse(sIP[i]);
                    }
                }
    // In each case, the provision record and CMatrixData cover are set and the page's
    // newDeviceModule is assigned before its refresh and PageLoad. A click always reloads the
    // page, whether or not it was already showing.
    switch (deviceModule.appID) {
                    case (int)MatrixDevice.StreamingAudioDecoder:
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        CMatrixData.matrixData.matrixDevProvision.pIP = bIP;
                        CMatrixData.matrixData.m_A8Cover = CMatrixData.matrixData.IOMatrixA8Dictionary[deviceModule.devID];
                        dspPageDictionary[deviceModule.devID].newDeviceModule = deviceModule;
                        DeviceFrame.Content = dspPageDictionary[deviceModule.devID];
                        // A decoder page is refreshed after it has been placed in the frame. The
                        // shared pages below are refreshed before being placed.
                        dspPageDictionary[deviceModule.devID].refreshAllpages();
                        break;
                    case (int)MatrixDevice.RemoteVolumeControl100D:
                        CMatrixData.matrixData.rvc100DDevProvision.pIP = bIP;
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        CMatrixData.matrixData.m_RVC100DCover = CMatrixData.matrixData.IORVC100DDictionary[deviceModule.devID];
                        rvc100dPage.newDeviceModule = deviceModule;
                        rvc100dPage.RefreshPage();
                        DeviceFrame.Content = rvc100dPage;
                        
                        // Runs on every click, whether or not the page was already loaded;
                        // refreshFrame is more selective.
                        rvc100dPage.PageLoad();
                        break;
                    case (int)MatrixDevice.RemoteParameterManagement:
                        CMatrixData.matrixData.rpmDevProvision.pIP = bIP;
                        rpmPage.newDeviceModule = deviceModule;

                        CMatrixData.matrixData.m_RPMCover = CMatrixData.matrixData.IORPM200Dictionary[deviceModule.devID];
                        rpmPage.RefreshPage();
                        DeviceFrame.Content = rpmPage;
                        // Here pDeviceID is written only after RefreshPage and the frame switch,
                        // just before PageLoad. In refreshFrame it is written first.
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier);
                        
                        rpmPage.PageLoad();
                        break;
                    case (int)MatrixDevice.RemoteVolumeControlAndAudio:
                         CommLibrary.DeviceProvision devPro = new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)deviceModule.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(deviceModule.DeviceName, 16),
                            pFirmwareVer = deviceModule.pFirmwareVer,
                            pDevSNONumber=deviceModule.pDevSNONumber,
                             isModuleConnect=deviceModule.isConnected
                        };
                        CMatrixData.matrixData.rvaDevProvision.devProvisionCopy(devPro);
                        // Set after the provision copy, so the record keeps this tile's address.
                        CMatrixData.matrixData.rvaDevProvision.pIP = bIP;
                        remoteVolumeAduioPage.newDeviceModule = deviceModule;
                        CMatrixData.matrixData.m_RVACover = CMatrixData.matrixData.IORVA200Dictionary[deviceModule.devID];
                        remoteVolumeAduioPage.RefreshPage();
                        DeviceFrame.Content = remoteVolumeAduioPage;
                        
                        remoteVolumeAduioPage.PageLoad();
                        break;
                    case (int)MatrixDevice.RemoteVolumeControl:
                        CommLibrary.DeviceProvision rvcDevPro = new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)deviceModule.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(deviceModule.DeviceName, 16),
                            pFirmwareVer = deviceModule.pFirmwareVer,
                            pDevSNONumber = deviceModule.pDevSNONumber,
                            isModuleConnect=deviceModule.isConnected
                        };
                        CMatrixData.matrixData.rvcDevProvision.devProvisionCopy(rvcDevPro);
                        CMatrixData.matrixData.rvcDevProvision.pIP = bIP;
                        remoteVolumePage.newDeviceModule = deviceModule;
                        CMatrixData.matrixData.m_RVCover = CMatrixData.matrixData.IORVC1000Dictionary[deviceModule.devID];
                        remoteVolumePage.RefreshPage();
                        DeviceFrame.Content = remoteVolumePage;
                        remoteVolumePage.PageLoad();
                        break;
                    case (int)MatrixDevice.RioConfig:
                        CommLibrary.DeviceProvision rio200Dev= new CommLibrary.DeviceProvision {
                            pDeviceID = (ushort)int.Parse(deviceModule.DevId, System.Globalization.NumberStyles.AllowHexSpecifier),
                            pMachineID = (ushort)deviceModule.appID,
                            pDeviceName = CommLibrary.UtilCover.StringToBytes(deviceModule.DeviceName, 16),
                            pFirmwareVer = deviceModule.pFirmwareVer,
                            pDevSNONumber = deviceModule.pDevSNONumber,
                            isModuleConnect=deviceModule.isConnected
                            
                        };
                        CMatrixData.matrixData.rioDevProvision.devProvisionCopy(rio200Dev);
                        CMatrixData.matrixData.rioDevProvision.pIP = bIP;
                        CMatrixData.matrixData.m_Rio200Cover = CMatrixData.matrixData.IORIO200Dictionary[deviceModule.devID];
                        rioConfigPage.newDeviceModule = deviceModule;
                        // The RIO page uses Refresh where the other shared pages use RefreshPage.
                        rioConfigPage.Refresh();
                        DeviceFrame.Content = rioConfigPage;
                        rioConfigPage.PageLoad();
                        break;
                }
            }
            catch(Exception ec) {
                // The log is written on a thread-pool thread so the click handler does not wait
                // for it. Whatever was assigned before the failure, such as selectedIndex or a
                // cover object, stays as it was.
                ThreadPool.QueueUserWorkItem(o => {
                    CommLibrary.LogHelper.WriteLog(ec,"");
                });
                
                
            }
            
        }
        /// <summary>
        /// On every load, re-links the decoder pages to the main window, rebuilds the device list
        /// through it, then reloads the selected device's page in full.
        /// </summary>
        private void Page_Loaded(object sender,RoutedEventArgs e) {
            foreach (KeyValuePair<int, DSPPage> kvp in this.dspPageDictionary) {
                // Runs on every load, so decoder pages created while _parentWin was still
                // unassigned get the current window.
                kvp.Value.ParentMainWindow = _parentWin;
            }
            if (firstLoaded) {
                firstLoaded = false;

            }

            // The list is rebuilt before refreshFrame, so refreshFrame reads the tiles and
            // selectedIndex that result from that rebuild.
            _parentWin.RefreshDevicePageList();
            refreshFrame(true);
            // The same message doubleClickJump sends, sent here after the page has been reloaded.
            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 0);
        }

        private void Page_Unloaded(object sender,RoutedEventArgs e) {
        }
    }
}
