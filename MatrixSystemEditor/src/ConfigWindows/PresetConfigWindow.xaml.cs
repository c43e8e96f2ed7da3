/*
 * Sends preset data to scanned devices, or reads each device's current settings for export, and
 * shows progress rows in DeviceList. The window moves forward through messages it posts to itself:
 * stage 0 then 1 for a load, stage 3 then 4 for an export, each handled on the dispatcher.
 * onlineDeviceInfoList holds the devices still waiting, and CMatrixData.matrixData.ioCommons holds
 * the data. In a load, saveFinishedData drops a finished device from the waiting list and drops
 * the head of ioCommons. In an export, loadPresetData drops the device that answered and appends
 * its parsed data to ioCommons. A retry timer asks the current device again when no answer comes,
 * a short one-shot timer moves on after a success, and the finished events fire once the waiting
 * list is empty.
 */
using CommLibrary;
using static CommLibrary.NetCilent;
using DanteLib;
using Lib.Controls;
using MatrixSystemEditor.common;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.Language;
using MatrixSystemEditor.PageLeveII;
using MatrixSystemEditor.PaageLeveI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MatrixSystemEditor.ConfigWindows
{
    /// <summary>
    /// PresetConfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PresetConfigWindow : Window
    {
        /// <summary>
        /// Raised when recalling device data has no devices left to wait for. It comes from
        /// loadPresetData, exportExecuteBegin or the offline branch of ExportToFileStart, and
        /// carries presetName.
        /// </summary>
        public delegate void onRecallAllFinished(object sender, string presetName);
        public event onRecallAllFinished OnRecallAllFinishedEvent = null;

        /// <summary>
        /// Raised by saveFinishedData when no devices remain waiting, and by check_byWatchDog on
        /// timeout. It carries presetName.
        /// </summary>
        public delegate void onSaveAllFinished(object sender, string presetName);
        public event onSaveAllFinished onSaveAllFinishedEvent = null;

        /// <summary>
        /// Picks the export path (reading data from devices) instead of the load path.
        /// Window_Loaded, FExportBegin, resendTimer_Tick and the row and summary texts all branch
        /// on it.
        /// </summary>
        public bool isExportToFileMode = false;
        public bool isOneDevice = false;
        /// <summary>
        /// True only while check_byWatchDog runs the row checks and the save-finished handlers.
        /// GstrLoadFinished and GstrSaveFinished return the overtime text only when they are called
        /// inside that span.
        /// </summary>
        public bool overtimeLoadinSaving = false;
        /// <summary>
        /// Rows bound to DeviceList. Each row is a new NDevInfo built here from the IDs and name,
        /// not the scan list's object, so status text set on a row does not change the search
        /// page's entries.
        /// </summary>
        public ObservableCollection<NDevInfo> m_DevListItems = new ObservableCollection<NDevInfo>();
        /// <summary>
        /// Must be set before loading starts. setBitmapImage, LoadPresetData_c, AddOffineDevice,
        /// saveFinishedData and ShowFinished use it without a null check.
        /// </summary>
        public MainWindow parentWin;
        /// <summary>
        /// Written into the first 16 name bytes of A8 data before sending or offline export, and
        /// passed with both finished events.
        /// </summary>
        public string presetName;

        /// <summary>
        /// A8 data being built from two reply packets in loadPresetData. A new object replaces it
        /// on each command-96 packet.
        /// </summary>
        private IOMatrixA8 a8;
        /// <summary>
        /// Set when the A8 command-96 packet arrives. Together with a8TwoPartReceive it decides
        /// when the A8 entry is filed in ioCommons; both flags are reset after filing.
        /// </summary>
        private bool a8OnePartReceive = false;
        private bool a8TwoPartReceive = false;
        /// <summary>
        /// Receives the window messages that carry this window's stage commands. initMwdParameter
        /// creates it once.
        /// </summary>
        private MessageReceiver presetMSGR = null;
        /// <summary>
        /// Devices still waiting, in order. RecallMainDevices always asks index 0, while
        /// Save_PcToDevice searches the list for the device matching the head of ioCommons. Entries
        /// leave through loadPresetData, saveFinishedData or removeTheDevice, and an empty list is
        /// the finish condition in both modes.
        /// </summary>
        private readonly List<NDevInfo> onlineDeviceInfoList = new List<NDevInfo>();

        /// <summary>
        /// The name of every scanned device, recorded when an export starts, so restoreDeviceNames
        /// can put the names back after reply packets. ShowFinished clears it.
        /// </summary>
        private readonly List<RefreshDeviceNameInfo> RefreshDeviceNameList = new List<RefreshDeviceNameInfo>();

        private readonly List<string> Namelist = new List<string>();


        /// <summary>
        /// preWpl values sent with PCMD_Presets_loading. Begin builds the rows and queues recall;
        /// recall starts sending after a delay.
        /// </summary>
        public const int LoadingBegin = 0;

        public const int LoadingRecall = 1;


        /// <summary>
        /// preWpl values sent with PCMD_Presets_Export. Begin sorts the devices and builds the
        /// rows; execute starts asking devices after a delay.
        /// </summary>
        public const int ExportBegin = 3;

        public const int ExportExecute = 4;
        /// <summary>
        /// Set for a single-device load. saveFinishedData then leaves the search page's local flags
        /// unchanged.
        /// </summary>
        public bool isLoadOneDevice = false;
        /// <summary>
        /// Guard for ShowFinished: while it is true, a further call returns without queuing a
        /// second dialog.
        /// </summary>
        public bool isShowMessage;
        /// <summary>
        /// One flag each for the RPM200 name, zone setting and zone setting 2 packets. The device
        /// is filed only when all three are set, and then all three are reset. The flags belong to
        /// the window, not to one device ID.
        /// </summary>
        private readonly bool[] rpmPartReceive = new bool[3];


        /// <summary>
        /// Three-second one-shot timer, started after a device finishes so the next one begins
        /// soon. It shares resendTimer_Tick, which stops it on every tick.
        /// </summary>
        private DispatcherTimer tempOnceTimer = new DispatcherTimer();
        /// <summary>
        /// Retry timer. The interval is 8 seconds at first, 11 in Save_PcToDevice, 16 after some
        /// sends, and 1 in an offline export. Each tick sends again to, or asks again, the current
        /// head device.
        /// </summary>
        private DispatcherTimer resendTimer = new DispatcherTimer();

        /// <summary>
        /// The RPM200 address last used in TCP mode, or the main device address that ensureTcpLink
        /// picked. ExceptionHappen reconnects to it. It starts empty, so the first ensureTcpLink in
        /// TCP mode falls back to getMainDevIP.
        /// </summary>
        private string tempIp = "";

        /// <summary>
        /// Local (offline) devices collected by ExportToFileStart. Only its offline branch reads
        /// them back.
        /// </summary>
        private List<NDevInfo> OffLineNDevInfo = new List<NDevInfo>();
        /// <summary>
        /// True from ensureTcpLink in the constructor until Window_Closed.
        /// </summary>
        public bool IsShow = false;

        /// <summary>
        /// Handles the PCMD_FinalCheck watchdog stage at Background priority on the UI thread. It
        /// calls isStillLoading_orSavingProces on every row, then raises onSaveAllFinishedEvent
        /// while overtimeLoadinSaving is set, so the handlers can build the overtime summary. With
        /// no rows it returns early and the flag stays true.
        /// </summary>
        public void check_byWatchDog()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                overtimeLoadinSaving = true;
                if (m_DevListItems.Count < 1)
                {
                    return;
                }

                var devListCount = m_DevListItems.Count;
                if (devListCount < 1)
                {
                    return;
                }

                for (var i = 0; i < devListCount; i++)
                {
                    m_DevListItems[i].isStillLoading_orSavingProces();
                }
                onSaveAllFinishedEvent?.Invoke(this, presetName);
                overtimeLoadinSaving = false;
            }));
        }

        /// <summary>
        /// The order here matters. Client events are hooked only in TCP mode, and the messenger
        /// lets other code stop the retry timer. Both timers are created stopped and share one tick
        /// handler. ensureTcpLink runs last, so the link is already being opened before
        /// Window_Loaded posts the first stage.
        /// </summary>
        public PresetConfigWindow()
        {
            InitializeComponent();
            DeviceList.ItemsSource = m_DevListItems;
            if (CMatrixData.IsTcpMode)
            {
                netCilent.onDisconnectEvent += Disconnected;
                netCilent.onExceptionEvent += ExceptionHappen;
            }

            // PCMD_CloseResendTimer messages reach timerCheck, which stops the retry timer only
            // once ioCommons is empty.
            localAVS.ViewModels.VMSGModule.Messenger.Register(1, 1, LConst.PCMD_CloseResendTimer, timerCheck);
            if (resendTimer == null)
            {
                resendTimer = new DispatcherTimer();
            }

            resendTimer.Interval = new TimeSpan(0, 0, 8);
            resendTimer.Tick += resendTimer_Tick;
            resendTimer.Stop();

            if (tempOnceTimer == null)
            {
                tempOnceTimer = new DispatcherTimer();
            }

            tempOnceTimer.Interval = new TimeSpan(0, 0, 3);
            // Same handler as resendTimer, so whichever timer fires first triggers the next send
            // or recall, and that handler then stops tempOnceTimer.
            tempOnceTimer.Tick += resendTimer_Tick;
            tempOnceTimer.Stop();
            initMwdParameter();
            ensureTcpLink();
        }


        /// <summary>
        /// Each call adds the handler to the same receiver again, so a second call would run every
        /// stage twice.
        /// </summary>
        void initMwdParameter()
        {
            if (presetMSGR == null)
            {
                presetMSGR = new MessageReceiver(LConst.PresetConfigGUIClass);
            }

            presetMSGR.WndProc += WindowMsg_presetMSGR;
        }

        /// <summary>
        /// Only message PresetConfig_MSG_Transfer is handled, and its lParam must point to a
        /// COPYDATASTRUCT. preWph PCMD_FinalCheck is the watchdog timeout. PCMD_Presets_loading and
        /// PCMD_Presets_Export are the load and export steps this window posts to itself. preWpl selects the stage: 0/1 (LoadingBegin/LoadingRecall)
        /// or 3/4 (ExportBegin/ExportExecute).
        /// </summary>
        void WindowMsg_presetMSGR(object sender, MessageEventArgs e)
        {
            if (e.Message != LConst.PresetConfig_MSG_Transfer)
            {
                return;
            }

            // The struct is copied out of lParam at once, so the queued lambdas below read only
            // the copy in cds and never lParam.
            var cds = new COPYDATASTRUCT();
            var t = cds.GetType();
            cds = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, t);
            switch (cds.preWph)
            {
                case LConst.PCMD_FinalCheck:
                    check_byWatchDog();
                    break;
                case LConst.PCMD_Presets_loading:
                    // Load stages run on the UI thread. Stage 0 builds the rows and, when online,
                    // posts stage 1. Stage 1 waits two seconds and then calls Save_PcToDevice, or
                    // closes the window in offline mode.
                    DeviceList.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            if (cds.preWpl == LoadingBegin)
                            {
                                Save_PcToDevice_Start();
                                // With false this only sets the in-progress text. It is queued at
                                // Background, so it runs after the row work queued before it.
                                processLoadingFinish(false);
                            }
                            else if (cds.preWpl == LoadingRecall)
                            {
                                if (!CMatrixData.OXLoadSaveOffLine)
                                {
                                    sDelayTime(2000, Save_PcToDevice);
                                }
                                else
                                {
                                    Close();
                                }
                            }
                        }));
                    break;
                case LConst.PCMD_Presets_Export:
                    // Export stages: stage 3 sorts the devices and, when online, posts stage 4.
                    // Stage 4 starts asking devices after a one-second delay.
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            if (cds.preWpl == ExportBegin)
                            {
                                FExportBegin();
                                processLoadingFinish(false);
                            }
                            else if (cds.preWpl == ExportExecute)
                            {
                                sDelayTime(1000, exportExecuteBegin);
                            }
                        }));
                    break;
            }
        }



        /// <summary>
        /// Messenger callback; the byte payload is ignored.
        /// </summary>
        public void timerCheck(byte[] obj)
        {
            doResendTimerCheck();
        }

        /// <summary>
        /// Takes one reply packet, or a packet that LoadPresetData_c rebuilt from local data when
        /// isLocalDevice is true, and files the device's data in ioCommons. The command word is at
        /// bytes 9 and 10, high byte first, and the payload starts at byte 11. Multi-part devices
        /// return early until all parts are in, which skips the row and finish steps. Otherwise the
        /// row gets its success text. For a real reply, an empty waiting list then raises
        /// OnRecallAllFinishedEvent, and a non-empty one starts the one-shot timer.
        /// </summary>
        public void loadPresetData(byte[] data, int appID, int deviceID, bool isLocalDevice = false)
        {
            // A reply has arrived, so the pending retry is cancelled. The one-shot timer or the
            // finish event decides what happens next.
            resendTimer.Stop();

            // Example: bytes 9 and 10 holding 0x00 and 0x60 give 0x0060, which is 96.
            var cmd = data[9] << 8 | data[10];
            // Only the first matching waiting entry is removed. For multi-part devices this
            // happens on whichever part arrives first, even though the data is filed only when all
            // parts are in.
            for (var i = 0; i < onlineDeviceInfoList.Count; i++)
            {
                var nDevInfo = onlineDeviceInfoList[i];
                if (nDevInfo.MachineID == appID && nDevInfo.DeviceID == deviceID)
                {
                    onlineDeviceInfoList.Remove(nDevInfo);
                    break;
                }
            }

            switch (appID)
            {
                // A8 (machine 6): command 96 parses the scene into a new IOMatrixA8, and command
                // 97 only sets the second flag. A local device skips the flags and files the
                // object already in IOMatrixA8Dictionary, so any command word files it, including
                // the default 0 from LoadPresetData_c.
                case 6:
                    if (cmd == 96)
                    {
                        a8 = new IOMatrixA8();
                        a8.iRead_CurrentScene(data, false, false);
                        a8.DevID = deviceID;
                        a8OnePartReceive = true;
                    }
                    else if (cmd == 97)
                    {
                        a8TwoPartReceive = true;
                    }

                    // && binds before ||, so this reads as (both parts received) or local.
                    if (a8OnePartReceive && a8TwoPartReceive || isLocalDevice)
                    {
                        a8TwoPartReceive = false;
                        a8OnePartReceive = false;
                        if (isLocalDevice)
                        {
                            CMatrixData.matrixData.ioCommons.Add(CMatrixData.matrixData.IOMatrixA8Dictionary[deviceID]);
                        }
                        else if (a8 != null)
                        {
                            CMatrixData.matrixData.ioCommons.Add(a8);
                        }
                    }
                    else
                    {
                        return;
                    }

                    break;
                // RPM200 (machine 8): each of the three commands sets its own flag, and only real
                // replies are parsed into the IORPM200 in the dictionary. For a local device that
                // object is already filled. This is why SavePcToOneDevice and ExportToFileStart
                // pass each RPM part with its own command: the default command 0 would set no
                // flag, and the device would never be filed.
                case 8:
                    if (!CMatrixData.matrixData.IORPM200Dictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORPM200Dictionary[deviceID] = new IORPM200();
                    }

                    var iorpM200 = CMatrixData.matrixData.IORPM200Dictionary[deviceID];
                    if (cmd == MatrixCMD.F_RPM200_Name)
                    {
                        rpmPartReceive[0] = true;
                        if (!isLocalDevice)
                        {
                            iorpM200.loadPacakgeI(data, true);
                        }
                    }
                    else if (cmd == MatrixCMD.F_RPM200_ZoneSetting)
                    {
                        if (!isLocalDevice)
                        {
                            iorpM200.loadPacakgeII(data, true, cmd);
                        }

                        rpmPartReceive[1] = true;
                    }
                    else if (cmd == MatrixCMD.F_RPM200_ZoneSetting2)
                    {
                        if (!isLocalDevice)
                        {
                            iorpM200.loadPacakgeII(data, true, cmd);
                        }

                        rpmPartReceive[2] = true;
                    }

                    // Counts the set flags. With the name and one zone part in, the sum is 2 and
                    // the method returns. The third part makes 3, and the flags are cleared before
                    // the entry is filed.
                    if (rpmPartReceive.Sum(i => i ? 1 : 0) == 3)
                    {
                        for (var i = 0; i < rpmPartReceive.Length; i++)
                        {
                            rpmPartReceive[i] = false;
                        }

                        if (!isLocalDevice)
                        {
                            // Real replies wait one second before the entry is filed; local
                            // packets do not.
                            Thread.Sleep(1000);
                        }

                        CMatrixData.matrixData.ioCommons.Add(iorpM200);
                    }
                    else
                    {
                        return;
                    }

                    break;
                // RVC1000 (machine 9), RVA200 (10) and RVC100D (33) each arrive as one packet. The
                // dictionary entry is created if missing, filled from the packet unless the device
                // is local, and then filed.
                case 9:
                    {
                        if (!CMatrixData.matrixData.IORVC1000Dictionary.ContainsKey(deviceID))
                        {
                            CMatrixData.matrixData.IORVC1000Dictionary[deviceID] = new IORVC1000();
                        }

                        var iorvc1000 = CMatrixData.matrixData.IORVC1000Dictionary[deviceID];
                        if (!isLocalDevice)
                        {
                            iorvc1000.loadPacakge(data, true);
                            iorvc1000.DevID = deviceID;
                            CMatrixData.matrixData.ioCommons.Add(iorvc1000);
                        }
                        else
                        {
                            CMatrixData.matrixData.ioCommons.Add(iorvc1000);
                        }

                        break;
                    }
                case 10:
                    {
                        // RVA200 entries are IORVC1000 objects built with argument 1 and AppID 10.
                        // AppID and DevID are set again before each parse.
                        if (!CMatrixData.matrixData.IORVA200Dictionary.ContainsKey(deviceID))
                        {
                            CMatrixData.matrixData.IORVA200Dictionary[deviceID] = new IORVC1000(1) {AppID = 10};
                        }

                        var iorva200 = CMatrixData.matrixData.IORVA200Dictionary[deviceID];
                        if (!isLocalDevice)
                        {
                            iorva200.AppID = 10;
                            iorva200.DevID = deviceID;
                            iorva200.loadPacakge(data, true, 2);
                            CMatrixData.matrixData.ioCommons.Add(iorva200);
                        }
                        else
                        {
                            CMatrixData.matrixData.ioCommons.Add(iorva200);
                        }

                        break;
                    }
                case 33:
                    {
                        if (!CMatrixData.matrixData.IORVC100DDictionary.ContainsKey(deviceID))
                        {
                            CMatrixData.matrixData.IORVC100DDictionary[deviceID] = new IORVC100D();
                        }

                        var iorvc100D = CMatrixData.matrixData.IORVC100DDictionary[deviceID];
                        if (!isLocalDevice)
                        {
                            iorvc100D.DevID = deviceID;
                            iorvc100D.loadPacakge(data, true);

                            CMatrixData.matrixData.ioCommons.Add(iorvc100D);
                        }
                        else
                        {
                            CMatrixData.matrixData.ioCommons.Add(iorvc100D);
                        }

                        break;
                    }
                // RIO200 (machine 11) keeps only its name: the 16 bytes from offset 11, the
                // payload start, go into m_DeviceName. The packet must therefore be at least 27
                // bytes long.
                case 11:
                    {
                        if (!CMatrixData.matrixData.IORIO200Dictionary.ContainsKey(deviceID))
                        {
                            CMatrixData.matrixData.IORIO200Dictionary[deviceID] = new IOCommon {AppID = 11};
                        }

                        var packageIo = CMatrixData.matrixData.IORIO200Dictionary[deviceID];
                        if (!isLocalDevice)
                        {
                            packageIo.AppID = 11;
                            packageIo.DevID = deviceID;
                            Array.Copy(data, 11, packageIo.m_DeviceName, 0, 16);
                            CMatrixData.matrixData.ioCommons.Add(packageIo);
                        }
                        else
                        {
                            CMatrixData.matrixData.ioCommons.Add(packageIo);
                        }

                        break;
                    }
            }

            // Only the first row with this machine and device ID is updated. It gets the save text
            // in export mode and the load text otherwise.
            foreach (var deviceInfo in m_DevListItems)
            {
                if (deviceInfo.MachineID == appID && deviceInfo.DeviceID == deviceID)
                {
                    deviceInfo.status = isExportToFileMode
                        ? LocalizationXamlManager.GetString("SaveDuccessfullyName")
                        : LocalizationXamlManager.GetString("LoadSuccessfullyName");
                    break;
                }
            }

            // Only real replies drive the finish check and the timer, never local packets. An
            // offline export therefore raises its event itself in ExportToFileStart.
            if (!isLocalDevice)
            {
                if (onlineDeviceInfoList.Count == 0)
                {
                    foreach (var o in CMatrixData.matrixData.ioCommons)
                    {
                        Debug.WriteLine($"OnRecallAllFinishedEvent {o.AppID} {o.DevID}");
                    }

                    OnRecallAllFinishedEvent?.Invoke(this, presetName);
                }
                else
                {
                    tempOnceTimer.Start();
                }
            }

            // Device names are restored on the UI thread after each packet. See restoreDeviceNames.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(restoreDeviceNames));
        }

        /// <summary>
        /// Asks the head of the waiting list for its current data, then starts the retry timer so
        /// the same head is asked again if no reply comes. Offline mode sends nothing. In TCP mode,
        /// an A8 at another valid address may first drop the current link; the link is then
        /// reopened to netCilent.strConnectedIP if it is down, and nothing is sent while it stays
        /// down. The retry timer still starts in that case.
        /// </summary>
        public void RecallMainDevices()
        {
            if (onlineDeviceInfoList.Count < 1)
            {
                return;
            }

            // item is the same object as onlineDeviceInfoList[0]. The lambda below captures item
            // because the head can change before the lambda runs.
            var item = onlineDeviceInfoList[0];
            resendTimer.Stop();
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                Thread.Sleep(500);
            }

            onlineDeviceInfoList[0].doTimeStep();
            var isFNeedContrinue = true;
            if (CMatrixData.ConfigWindProcing && onlineDeviceInfoList[0].MachineID != 34 &&
                onlineDeviceInfoList[0].isInvalid())
            {
                // Such a device is not recalled: isFNeedContrinue is cleared before the check
                // below, and the offline marking runs later on the dispatcher.
                isFNeedContrinue = item.MachineID <= 0 || item.MachineID == 6;
                // Queued, so removeTheDevice and saveFinishedData run after this method returns,
                // and the device stays at the head until then.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    if (item.MachineID > 0 && item.MachineID != 6 && item.MachineID != 34)
                    {
                        parentWin.searchDevPage.setOfflineWitthDebinfo(item);
                        setOfflineWitthDebinfo(item);
                        removeTheDevice(item);
                        CMatrixData.load_OpenDataNotFullyFinished = true;
                        saveFinishedData(item.MachineID, item.DeviceID);
                    }
                }));
            }

            if (!isFNeedContrinue || CMatrixData.OXLoadSaveOffLine)
            {
                return;
            }

            // The disconnect runs only while ConfigWindProcing is clear, and errors from it are
            // ignored. The half-second pause follows either way.
            if (CMatrixData.IsTcpMode)
            {
                if (item.MachineID == 6 && isIPValid(item.IpAddress) &&
                    !netCilent.strConnectedIP.Equals(item.IpAddress))
                {
                    try
                    {
                        if (!CMatrixData.ConfigWindProcing && netCilent.isConnected())
                        {
                            netCilent.disConnect();
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (!CMatrixData.ConfigWindProcing && netCilent.isConnected())
                        {
                            netCilent.disConnect();
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    Thread.Sleep(500);
                }

                // Reconnects to the last connected address, not to item.IpAddress, and waits one
                // second before the link is checked.
                if (!CMatrixData.OXLoadSaveOffLine && !netCilent.isNetConnected)
                {
                    netCilent.connect(netCilent.strConnectedIP);
                    Thread.Sleep(1000);
                }

                // Each case puts the device ID into its provision object before the matching
                // recall command. An unknown machine ID sends nothing, but the retry timer still
                // starts below.
                if (netCilent.isConnected())
                {
                    switch (item.MachineID)
                    {
                        case 6:
                            CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallCurrence(false);
                            break;
                        case 8:
                            CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRPMCurrence();
                            break;
                        case 9:
                            CMatrixData.matrixData.rvcDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRPVCurrence(1);
                            break;
                        case 10:
                            CMatrixData.matrixData.rvaDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRPVCurrence(2);
                            break;
                        case 33:
                            CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRPVC300urrence();
                            break;
                        case 11:
                            CMatrixData.matrixData.rioDevProvision.pDeviceID = (ushort)item.DeviceID;
                            CMatrixData.matrixData.sendCMD_recallRIOCurrence();
                            break;
                    }
                }
            }
            else
            {
                // Without TCP the same recall commands go out with no link checks.
                switch (item.MachineID)
                {
                    case 6:
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallCurrence(false);
                        break;
                    case 8:
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallRPMCurrence();
                        break;
                    case 9:
                        CMatrixData.matrixData.rvcDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallRPVCurrence(1);
                        break;
                    case 10:
                        CMatrixData.matrixData.rvaDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallRPVCurrence(2);
                        break;
                    case 33:
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallRPVC300urrence();
                        break;
                    case 11:
                        CMatrixData.matrixData.rioDevProvision.pDeviceID = (ushort)item.DeviceID;
                        CMatrixData.matrixData.sendCMD_recallRIOCurrence();
                        break;
                }
            }

            Thread.Sleep(500);

            // Every path that reaches here starts a new retry window. loadPresetData stops it when
            // a reply arrives.
            resendTimer.Start();
        }

        /// <summary>
        /// Wraps a payload in an LCommand frame 15 bytes longer than the payload. It writes two
        /// fixed bytes at length-4 and length-3, and stores at length-2 the XOR of every other
        /// byte, including the last one. Example: a 5-byte payload gives a 20-byte frame; bytes 16
        /// and 17 are fixed, and byte 18 holds the XOR of bytes 0 to 17 and byte 19.
        /// </summary>
        private byte[] GetPackage(byte[] localDatas, int appId, int deviceId, int cmd)
        {
            var length = localDatas.Length + 15;
            var lCommand = new LCommand(length, cmd) {ID_Machine = appId, Device_ID = deviceId};
            var newMsg = new byte[length];
            newMsg = lCommand.getPackage_withDataArray(localDatas);
            newMsg[length - 4] = 0x0A;
            newMsg[length - 3] = 0xF4;
            var nCheck = newMsg[0];
            for (var j = 1; j < length; j++)
            {
                if (j != length - 2)
                {
                    nCheck ^= newMsg[j];
                }
            }

            newMsg[length - 2] = nCheck; /* XOR  */

            return newMsg;
        }




        /// <summary>
        /// Sets the row's device picture by machine ID from parentWin's image stream, and returns
        /// the same object so callers can add it in one step. Unknown IDs leave the picture
        /// unchanged.
        /// </summary>
        public NDevInfo setBitmapImage(NDevInfo devInfo)
        {
            BitmapImage image = null;
            switch (devInfo.MachineID)
            {
                case 6:
                    image = CDefine.getImageFromStream(parentWin, "A8.png");
                    break;
                case 11:
                    image = CDefine.getImageFromStream(parentWin, "RIO200.png");
                    break;
                case 8:
                    image = CDefine.getImageFromStream(parentWin, "RPM200.png");
                    break;
                case 10:
                    image = CDefine.getImageFromStream(parentWin, "RVA200.png");
                    break;
                case 9:
                    image = CDefine.getImageFromStream(parentWin, "RVC1000.png");
                    break;
                case 33:
                    image = CDefine.getImageFromStream(parentWin, "RVC100D.png");
                    break;
                case 34:
                    image = CDefine.getImageFromStream(parentWin, "RD-100EX.png");
                    break;
            }

            if (image != null)
            {
                devInfo.devOutLook.Source = image;
            }

            return devInfo;
        }


        /// <summary>
        /// Waits on a task off the UI thread, then runs the action on this window's dispatcher at
        /// Normal priority; a null action is skipped. Example: sDelayTime(1000, exportExecuteBegin)
        /// returns at once and starts asking devices about a second later on the UI thread.
        /// </summary>
        public void sDelayTime(int times, Action acDO)
        {
            Task.Factory.StartNew(() => { Thread.Sleep(times); }).ContinueWith(_ =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (acDO != null)
                    {
                        acDO();
                    }
                }));
            });
        }

        /// <summary>
        /// Starts an export. The target lists and ioCommons are cleared first, and every scanned
        /// device except ID LConst.InvalidID and machine 34 is sorted into local (offline) or online. Online
        /// devices get a separate row object, so row status changes do not touch the scan list's
        /// objects.
        /// </summary>
        public void ExportToFileStart()
        {
            CMatrixData.matrixData.ioCommons.Clear();
            OffLineNDevInfo.Clear();
            m_DevListItems.Clear();
            foreach (var nDevInfo in SingleTon<SeachDevicePage>.GetInstance().m_devInfoList)
            {
                var temp = new RefreshDeviceNameInfo
                {
                    DeviceID = nDevInfo.DeviceID,
                    MachineID = nDevInfo.MachineID,
                    DevName = nDevInfo.strDevName
                };
                // Every scanned device's name is recorded for restoreDeviceNames, including
                // devices skipped below.
                RefreshDeviceNameList.Add(temp);
                Debug.WriteLine("isLocate is : " + nDevInfo.IsLocalDevice + " is online " + nDevInfo.IsLocalDevice);
                if (nDevInfo.DeviceID != LConst.InvalidID && nDevInfo.MachineID != 34)
                {
                    if (nDevInfo.IsLocalDevice)
                    {
                        nDevInfo.status = LocalizationXamlManager.GetString("OffLineName");
                        OffLineNDevInfo.Add(nDevInfo);
                    }
                    else
                    {
                        // The scan list's own object joins the waiting list, while the row gets
                        // the copy nDevInfo2. In offline mode no status text is set on these
                        // online rows.
                        onlineDeviceInfoList.Add(nDevInfo);
                        var nDevInfo2 = new NDevInfo
                        {
                            MachineID = nDevInfo.MachineID,
                            DeviceID = nDevInfo.DeviceID,
                            strDevName = nDevInfo.strDevName
                        };
                        if (!CMatrixData.OXLoadSaveOffLine)
                        {
                            nDevInfo2.status = LocalizationXamlManager.GetString("SavingName");
                        }

                        m_DevListItems.Add(setBitmapImage(nDevInfo2));
                    }
                }
            }

            // An offline export reads each local device from its dictionary and feeds it through
            // LoadPresetData_c as if the device had replied. RPM200 goes through as three parts,
            // each with its own command. For A8, the first 16 bytes of the scene packet are
            // overwritten with presetName. Every local device must have a dictionary entry, or the
            // indexer throws.
            if (CMatrixData.OXLoadSaveOffLine)
            {
                foreach (var nDevInfo in OffLineNDevInfo)
                {
                    byte[] srcArray = null;
                    switch (nDevInfo.MachineID)
                    {
                        case 6:
                            srcArray = CMatrixData.matrixData.IOMatrixA8Dictionary[nDevInfo.DeviceID]
                                .getPackageOfCurrentScene();
                            Array.Copy(CommLibrary.UtilCover.StringToBytes(presetName, 16), srcArray, 16);
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID);
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 33:
                            srcArray = CMatrixData.matrixData.IORVC100DDictionary[nDevInfo.DeviceID]
                                .getPacakgeOfData();
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID);

                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 11:
                            srcArray = CMatrixData.matrixData.IORIO200Dictionary[nDevInfo.DeviceID].getPacakgeOfData();
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID);
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 8:
                            srcArray = CMatrixData.matrixData.IORPM200Dictionary[nDevInfo.DeviceID].getPacakgeIOfData();
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID, MatrixCMD.F_RPM200_Name);
                            srcArray = CMatrixData.matrixData.IORPM200Dictionary[nDevInfo.DeviceID]
                                .getPacakgeIIOfData(0);
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID, MatrixCMD.F_RPM200_ZoneSetting);
                            srcArray = CMatrixData.matrixData.IORPM200Dictionary[nDevInfo.DeviceID]
                                .getPacakgeIIOfData(1);
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID, MatrixCMD.F_RPM200_ZoneSetting2);
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 10:
                            srcArray = CMatrixData.matrixData.IORVA200Dictionary[nDevInfo.DeviceID].getPacakgeOfData();
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID);
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 9:
                            srcArray = CMatrixData.matrixData.IORVC1000Dictionary[nDevInfo.DeviceID].getPacakgeOfData();
                            LoadPresetData_c(srcArray, nDevInfo.MachineID, nDevInfo.DeviceID);
                            if (!CMatrixData.OXLoadSaveOffLine)
                            {
                                Thread.Sleep(10);
                            }

                            break;
                        case 34:
                            CMatrixData.matrixData.ioCommons.Add(new IOCommon
                            {
                                AppID = 34,
                                DevID = nDevInfo.DeviceID,
                                m_DeviceName = UtilCover.StringToBytes(nDevInfo.strDevName, 16)
                            });
                            break;
                    }

                    var nDevInfo2 = new NDevInfo
                    {
                        MachineID = nDevInfo.MachineID,
                        DeviceID = nDevInfo.DeviceID,
                        strDevName = nDevInfo.strDevName
                    };
                    // Only machine 34 rows get a success text here; the other rows keep their
                    // default status.
                    if (nDevInfo.MachineID == 34)
                    {
                        nDevInfo2.status = LocalizationXamlManager.GetString("SaveDuccessfullyName");
                    }

                    m_DevListItems.Add(setBitmapImage(nDevInfo2));
                }

                // An offline export finishes here at once, since no reply will come.
                OnRecallAllFinishedEvent?.Invoke(this, presetName);
            }
            else
            {
                // An online export continues through stage 4, which starts RecallMainDevices after
                // a one-second delay.
                CMDSender.sendMSG_WithoutData_toPresetConfigWin(LConst.PCMD_Presets_Export, ExportExecute);
            }
        }

        /// <summary>
        /// Online only. Asks the first waiting device, and raises OnRecallAllFinishedEvent at once
        /// if there was nothing to wait for.
        /// </summary>
        public void exportExecuteBegin()
        {
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                RecallMainDevices();
                if (onlineDeviceInfoList.Count == 0)
                {
                    OnRecallAllFinishedEvent?.Invoke(this, presetName);
                }
            }
        }

        /// <summary>
        /// Rebuilds a buffer shaped like a reply from local data. The payload goes to offset 11 and
        /// CMD to bytes 9 and 10, high byte first, which are the places loadPresetData reads.
        /// Example: a 100-byte payload with CMD 0x0123 gives a 115-byte buffer with byte 9 = 0x01,
        /// byte 10 = 0x23 and the payload in bytes 11 to 110. Null data does nothing.
        /// </summary>
        public void LoadPresetData_c(byte[] data, int appID, int deviceID, int CMD = 0)
        {
            if (data != null)
            {
                var newPackage = new byte[data.Length + 15];
                Array.Copy(data, 0, newPackage, 11, data.Length);
                newPackage[9] = (byte)((CMD & 0xFF00) >> 8);
                newPackage[10] = (byte)(CMD & 0x00FF);
                parentWin.LoadPresetData(newPackage, appID, deviceID, true);
            }
        }

        /// <summary>
        /// Prepares a single-device load. ioCommons is cleared, and the device's stored data is
        /// passed through LoadPresetData_c, RPM200 in three parts. If an ioCommons entry and a
        /// scanned device then match the IDs, the scanned device becomes a waiting device and one
        /// row is added. With no match nothing is added. Machine IDs without a case pass no data,
        /// and a missing dictionary key throws.
        /// </summary>
        public void SavePcToOneDevice(int appId, int deviceId)
        {
            CMatrixData.matrixData.ioCommons.Clear();
            byte[] data = null;
            switch (appId)
            {
                case 6:
                    data = CMatrixData.matrixData.IOMatrixA8Dictionary[deviceId].getPackageOfCurrentScene();
                    LoadPresetData_c(data, appId, deviceId);
                    break;
                case 33:
                    data = CMatrixData.matrixData.IORVC100DDictionary[deviceId].getPacakgeOfData();
                    LoadPresetData_c(data, appId, deviceId);
                    break;
                case 11:
                    data = CMatrixData.matrixData.IORIO200Dictionary[deviceId].getPacakgeOfData();
                    LoadPresetData_c(data, appId, deviceId);
                    break;
                case 8:
                    data = CMatrixData.matrixData.IORPM200Dictionary[deviceId].getPacakgeIOfData();
                    LoadPresetData_c(data, appId, deviceId, MatrixCMD.F_RPM200_Name);
                    data = CMatrixData.matrixData.IORPM200Dictionary[deviceId].getPacakgeIIOfData(0);
                    LoadPresetData_c(data, appId, deviceId, MatrixCMD.F_RPM200_ZoneSetting);
                    data = CMatrixData.matrixData.IORPM200Dictionary[deviceId].getPacakgeIIOfData(1);
                    LoadPresetData_c(data, appId, deviceId, MatrixCMD.F_RPM200_ZoneSetting2);
                    break;
                case 10:
                    data = CMatrixData.matrixData.IORVA200Dictionary[deviceId].getPacakgeOfData();
                    LoadPresetData_c(data, appId, deviceId);
                    break;
                case 9:
                    data = CMatrixData.matrixData.IORVC1000Dictionary[deviceId].getPacakgeOfData();
                    LoadPresetData_c(data, appId, deviceId);
                    break;
            }

            foreach (var ioCommon in CMatrixData.matrixData.ioCommons)
            {
                if (ioCommon.AppID == appId && ioCommon.DevID == deviceId)
                {
                    foreach (var nDevInfo in CMatrixData.matrixData.allScanDevList)
                    {
                        if (nDevInfo.MachineID == ioCommon.AppID && nDevInfo.DeviceID == ioCommon.DevID)
                        {
                            var nDevInfo2 = new NDevInfo
                            {
                                MachineID = ioCommon.AppID,
                                DeviceID = ioCommon.DevID,
                                strDevName = ioCommon.nameofDevice()
                            };
                            // The scan list's object is queued and the row is a copy. The return
                            // stops at the first match.
                            onlineDeviceInfoList.Add(nDevInfo);
                            nDevInfo2.status = LocalizationXamlManager.GetString("LoadingDataName");
                            m_DevListItems.Add(setBitmapImage(nDevInfo2));
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stage 0 of a load: builds one row per ioCommons entry and looks for a live scanned
        /// device with the same machine and device ID that is not marked local. A match is queued
        /// as waiting, and AddOffineDevice later puts the entry into the dictionaries. Unmatched
        /// entries other than machine 34 also get AddOffineDevice and set
        /// load_OpenDataNotFullyFinished, while machine 34 is shown as loaded. In offline mode rows
        /// and matches are marked local, and the window closes instead of posting stage 1.
        /// </summary>
        public void Save_PcToDevice_Start()
        {
            Debug.WriteLine(CMatrixData.matrixData.ioCommons.Count);
            foreach (IOCommon ioData in CMatrixData.matrixData.ioCommons)
            {
                Thread.Sleep(1);
                Debug.WriteLine($"ioData {ioData.AppID} , {ioData.DevID}");
                var nDevInfo2 = new NDevInfo
                {
                    MachineID = ioData.AppID,
                    DeviceID = ioData.DevID,
                    strDevName = ioData.nameofDevice(),
                    status = LocalizationXamlManager.GetString("NoDevName")
                };
                if (CMatrixData.OXLoadSaveOffLine)
                {
                    nDevInfo2.IsLocalDevice = true;
                }

                var isOnline = false;
                foreach (var nDevInfo in CMatrixData.matrixData.allScanDevList)
                {
                    Thread.Sleep(1);
                    Debug.WriteLine($"nDevInfo {nDevInfo.MachineID} , {nDevInfo.DeviceID}");
                    if (nDevInfo.MachineID != ioData.AppID || nDevInfo.DeviceID != ioData.DevID ||
                        nDevInfo.IsLocalDevice)
                    {
                        continue;
                    }

                    isOnline = true;
                    nDevInfo2.status = LocalizationXamlManager.GetString("LoadingDataName");
                    m_DevListItems.Add(setBitmapImage(nDevInfo2));
                    if (CMatrixData.OXLoadSaveOffLine)
                    {
                        nDevInfo.IsLocalDevice = true;
                    }

                    onlineDeviceInfoList.Add(nDevInfo);
                    // ioData is the foreach variable, so each queued lambda captures its own
                    // entry.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        AddOffineDevice(ioData.AppID, ioData.DevID, ioData);
                    }));
                    break;
                }

                if (isOnline)
                {
                    continue;
                }

                if (ioData.AppID == 34)
                {
                    nDevInfo2.status = LocalizationXamlManager.GetString("LoadSuccessfullyName");
                    m_DevListItems.Add(setBitmapImage(nDevInfo2));
                }
                else
                {
                    CMatrixData.load_OpenDataNotFullyFinished = true;
                    m_DevListItems.Add(setBitmapImage(nDevInfo2));
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        AddOffineDevice(ioData.AppID, ioData.DevID, ioData);
                    }));
                }
            }

            // Queued at the same priority after all the AddOffineDevice calls above, so the search
            // page is resorted after they have run.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new ThreadStart(() => SingleTon<SeachDevicePage>.GetInstance().resortDeviceAndRefresh()));
            if (!CMatrixData.OXLoadSaveOffLine)
            {
                CMDSender.sendMSG_WithoutData_toPresetConfigWin(LConst.PCMD_Presets_loading, LoadingRecall);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Stops retries once no data is left to send. While entries remain, the timer keeps
        /// running.
        /// </summary>
        public void doResendTimerCheck()
        {
            if (CMatrixData.matrixData.ioCommons.Count == 0)
            {
                resendTimer.Stop();
            }
        }

        /// <summary>
        /// List.Remove compares with NDevInfo's Equals. Callers pass the object taken from the
        /// waiting list itself.
        /// </summary>
        public void removeTheDevice(NDevInfo ndev)
        {
            if (ndev != null)
            {
                onlineDeviceInfoList.Remove(ndev);
            }
        }

        public void setOfflineWitthDebinfo(NDevInfo ndev)
        {
            if (ndev.MachineID == 34 || ndev.MachineID == 6)
            {
                return;
            }

            if (ndev != null)
            {
                for (var j = 0; j < m_DevListItems.Count; j++)
                {
                    if (ndev.MachineID != m_DevListItems[j].MachineID || ndev.DeviceID != m_DevListItems[j].DeviceID ||
                        ndev.MachineID == 6)
                    {
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Sends the head of ioCommons to its waiting device. It first restarts the retry timer at
        /// 11 seconds, so every path below, early returns included, is retried on the next tick. A
        /// head with no waiting device is dropped, and so is an invalid one for machines other than
        /// 6 and 34 after it is marked offline. The method then recurses on the next head, so a run
        /// of such entries is skipped in one call. A head that was sent stays in ioCommons until
        /// saveFinishedData removes it.
        /// </summary>
        public void Save_PcToDevice()
        {
            if (CMatrixData.matrixData.ioCommons.Count == 0 || onlineDeviceInfoList.Count == 0)
            {
                return;
            }

            resendTimer.Interval = new TimeSpan(0, 0, 11);
            resendTimer.Start();
            var ioData = CMatrixData.matrixData.ioCommons[0];
            CMatrixData.matrixData.ioCommons[0].doTimeStep();
            Debug.WriteLine($"appid {ioData.AppID} devid {ioData.DevID}");
            var nDevInfo = new NDevInfo {MachineID = 0};
            // Only the first waiting entry with the head's machine and device ID is used. If none
            // is found, the blank entry with machine 0 remains.
            foreach (var pending in onlineDeviceInfoList.Where(p =>
                p.MachineID == ioData.AppID && p.DeviceID == ioData.DevID))
            {
                nDevInfo = pending;
                break;
            }

            Debug.WriteLine("MachineID " + nDevInfo.MachineID);
            Debug.WriteLine("DeviceID " + nDevInfo.DeviceID);
            if (nDevInfo.MachineID > 0 && nDevInfo.MachineID != 6 &&
                nDevInfo.MachineID != 34 && ioData.isInvalid())
            {
                removeTheDevice(nDevInfo);
                setOfflineWitthDebinfo(nDevInfo);
                CMatrixData.load_OpenDataNotFullyFinished = true;
                // A blank entry with ID 0, in place of the scan list's own device, sends flow into
                // the skip branch below, so the head entry is removed and the next one is tried.
                nDevInfo = new NDevInfo {MachineID = 0, DeviceID = nDevInfo.DeviceID};
                // The finish check in saveFinishedData runs here too: an emptied waiting list
                // raises onSaveAllFinishedEvent, and otherwise the one-shot timer starts.
                saveFinishedData(nDevInfo.MachineID, nDevInfo.DeviceID);
            }

            // Example: ioCommons holds X then Y, and X has no waiting device. X is removed, and
            // the recursive call handles Y.
            if (nDevInfo.MachineID == 0)
            {
                CMatrixData.matrixData.ioCommons.RemoveAt(0);
                Save_PcToDevice();
                return;
            }

            // IpAddress must be a dotted IPv4 string. byte.Parse throws on anything else, such as
            // an empty value or a part above 255.
            var strArray = nDevInfo.IpAddress.Split('.');
            var destAddr = new byte[]
            {
                byte.Parse(strArray[0]), byte.Parse(strArray[1]), byte.Parse(strArray[2]), byte.Parse(strArray[3])
            };

            if (CMatrixData.IsTcpMode)
            {
                // Only an A8 may open a new link here. Other devices are sent only over a link
                // that is already up.
                if (!CMatrixData.OXLoadSaveOffLine && !netCilent.isNetConnected &&
                    netCilent.isCouldSwitchToThisIP(nDevInfo.IpAddress) && nDevInfo.MachineID == 6)
                {
                    netCilent.connect(nDevInfo.IpAddress);
                }

                // In TCP mode each send is followed by a one-second pause on the calling thread.
                const int sendPause = 1000;
                // When not connected, it returns with the retry timer running, so the next tick
                // tries the same head again.
                if (!netCilent.isConnected())
                {
                    return;
                }

                switch (nDevInfo.MachineID)
                {
                    case 6:
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.matrixDevProvision.pIP = destAddr;
                        var ioMatrixA8 = (IOMatrixA8)ioData;
                        // The first preset name is reset to 20 spaces, and then its first 16 bytes
                        // take presetName as StringToBytes encodes it. Bytes 16 to 19 stay spaces.
                        ioMatrixA8.m_presetName[0] = Enumerable.Repeat((byte)' ', 20).ToArray();
                        Array.Copy(CommLibrary.UtilCover.StringToBytes(presetName, 16), ioMatrixA8.m_presetName[0], 16);
                        CMatrixData.matrixData.sendCMD_loadFromPC(ioMatrixA8);
                        Thread.Sleep(sendPause);
                        break;
                    case 8:
                        // ExceptionHappen reconnects to this address.
                        tempIp = nDevInfo.IpAddress;
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rpmDevProvision.pIP = destAddr;
                        // The device data is copied into the matching cover object of matrixData
                        // before the save command is sent.
                        CMatrixData.matrixData.m_RPMCover.copy((IORPM200)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RPM100Sence();
                        Thread.Sleep(sendPause);
                        break;
                    case 9:
                        CMatrixData.matrixData.rvcDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvcDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVCover.copy((IORVC1000)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);
                        Thread.Sleep(sendPause);
                        break;
                    case 10:
                        CMatrixData.matrixData.rvaDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvaDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVACover.copy((IORVC1000)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                        // This send gets a 16-second retry window instead of 11.
                        resendTimer.Interval = new TimeSpan(0, 0, 16);
                        Thread.Sleep(sendPause);
                        break;
                    case 33:
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvc100DDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVC100DCover.copy((IORVC100D)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
                        Thread.Sleep(sendPause);
                        break;
                    case 11:
                        CMatrixData.matrixData.rioDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rioDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.setRVASDeviceName(ModuleRVAS.MRIO, ioData.nameofDevice());
                        CMatrixData.matrixData.sendCMD_submitToChangeRVASDevName(ModuleRVAS.MRIO);
                        Thread.Sleep(sendPause);
                        break;
                }
            }
            else
            {
                // Without TCP the same sends go out with no link check and no pause. Here RPM200
                // gets the 16-second retry window.
                switch (nDevInfo.MachineID)
                {
                    case 6:
                        CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.matrixDevProvision.pIP = destAddr;
                        var ioMatrixA8 = (IOMatrixA8)ioData;
                        ioMatrixA8.m_presetName[0] = Enumerable.Repeat((byte)' ', 20).ToArray();
                        Array.Copy(CommLibrary.UtilCover.StringToBytes(presetName, 16), ioMatrixA8.m_presetName[0], 16);
                        CMatrixData.matrixData.sendCMD_loadFromPC(ioMatrixA8);
                        break;
                    case 8:
                        CMatrixData.matrixData.rpmDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rpmDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RPMCover.copy((IORPM200)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RPM100Sence();
                        resendTimer.Interval = new TimeSpan(0, 0, 16);
                        break;
                    case 9:
                        CMatrixData.matrixData.rvcDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvcDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVCover.copy((IORVC1000)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(1);
                        break;
                    case 10:
                        CMatrixData.matrixData.rvaDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvaDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVACover.copy((IORVC1000)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC1000Sence(2);
                        break;
                    case 33:
                        CMatrixData.matrixData.rvc100DDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rvc100DDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.m_RVC100DCover.copy((IORVC100D)ioData, byte.MaxValue);
                        CMatrixData.matrixData.sendCMD_Save_RVC100DSence();
                        break;
                    case 11:
                        CMatrixData.matrixData.rioDevProvision.pDeviceID = (ushort)nDevInfo.DeviceID;
                        CMatrixData.matrixData.rioDevProvision.pIP = destAddr;
                        CMatrixData.matrixData.setRVASDeviceName(ModuleRVAS.MRIO, ioData.nameofDevice());
                        CMatrixData.matrixData.sendCMD_submitToChangeRVASDevName(ModuleRVAS.MRIO);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores preset data in the per-type dictionaries and lists the device on the search page
        /// as local, at the client's current address. A non-null iOCommon replaces the stored
        /// object. For A8, a missing DSPPage is created together with a blank entry, and the entry
        /// is marked not virtual. The name comes from the dictionary entry, except for machines 8,
        /// 10 and 34, where it is read from iOCommon, which must then be non-null.
        /// </summary>
        private void AddOffineDevice(int appID, int deviceID, IOCommon iOCommon)
        {
            var ndev = new NDevInfo
            {
                DeviceID = deviceID,
                IsLocalDevice = true,
                MachineID = appID,
                IpAddress = netCilent.strConnectedIP,
                Status = new StatusControl()
            };
            Debug.WriteLine("ndev connectip is " + ndev.IpAddress);

            switch (appID)
            {
                case 6:
                    if (!parentWin.deviceConfigPage.dspPageDictionary.ContainsKey(deviceID))
                    {
                        parentWin.deviceConfigPage.dspPageDictionary[deviceID] = new DSPPage(deviceID) { ParentMainWindow = parentWin };
                        CMatrixData.matrixData.IOMatrixA8Dictionary[deviceID] = new IOMatrixA8 {DevID = deviceID};
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IOMatrixA8Dictionary[deviceID] = (IOMatrixA8)iOCommon;
                    }

                    CMatrixData.matrixData.IOMatrixA8Dictionary[deviceID].IsVirtual = false;
                    ndev.strDevName = CMatrixData.matrixData.IOMatrixA8Dictionary[deviceID].nameofDevice();
                    break;
                case 8:
                    if (!CMatrixData.matrixData.IORPM200Dictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORPM200Dictionary[deviceID] = new IORPM200();
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IORPM200Dictionary[deviceID] = (IORPM200)iOCommon;
                    }

                    ndev.strDevName = iOCommon.nameofDevice();
                    break;
                case 10:
                    if (!CMatrixData.matrixData.IORVA200Dictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORVA200Dictionary[deviceID] = new IORVC1000(1);
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IORVA200Dictionary[deviceID] = (IORVC1000)iOCommon;
                    }

                    ndev.strDevName = iOCommon.nameofDevice();
                    break;
                case 11:
                    if (!CMatrixData.matrixData.IORIO200Dictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORIO200Dictionary[deviceID] = new IOCommon();
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IORIO200Dictionary[deviceID] = iOCommon;
                    }

                    ndev.strDevName = CMatrixData.matrixData.IORIO200Dictionary[deviceID].nameofDevice();
                    break;
                case 9:
                    if (!CMatrixData.matrixData.IORVC1000Dictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORVC1000Dictionary[deviceID] = new IORVC1000();
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IORVC1000Dictionary[deviceID] = (IORVC1000)iOCommon;
                    }

                    ndev.strDevName = CMatrixData.matrixData.IORVC1000Dictionary[deviceID].nameofDevice();
                    break;
                case 33:
                    if (!CMatrixData.matrixData.IORVC100DDictionary.ContainsKey(deviceID))
                    {
                        CMatrixData.matrixData.IORVC100DDictionary[deviceID] = new IORVC100D();
                    }

                    if (iOCommon != null)
                    {
                        CMatrixData.matrixData.IORVC100DDictionary[deviceID] = (IORVC100D)iOCommon;
                    }

                    ndev.strDevName = CMatrixData.matrixData.IORVC100DDictionary[deviceID].nameofDevice();
                    break;
                case 34:
                    ndev.strDevName = iOCommon.nameofDevice();
                    break;
            }

            // This runs for every call, including a machine ID that no case handles, in which case
            // the name is left unset.
            parentWin.searchDevPage.AddDevInfoTo_DbGridList(ndev, false, false);
        }

        /// <summary>
        /// Marks one device as done. The first waiting entry with these IDs is removed, together
        /// with index 0 of ioCommons, the entry Save_PcToDevice sends; with no match neither list
        /// changes. When parentWin.IsFirstLoad is false, the first matching row gets its success
        /// text unless it is local and not machine 34. Finally an empty waiting list raises
        /// onSaveAllFinishedEvent, and otherwise the one-shot timer starts the next step.
        /// </summary>
        public void saveFinishedData(int appID, int deviceID)
        {
            for (var i = 0; i < onlineDeviceInfoList.Count; i++)
            {
                var nDevInfo = onlineDeviceInfoList[i];
                if (nDevInfo.MachineID == appID && nDevInfo.DeviceID == deviceID)
                {
                    onlineDeviceInfoList.Remove(nDevInfo);
                    if (CMatrixData.matrixData.ioCommons.Count > 0)
                    {
                        CMatrixData.matrixData.ioCommons.RemoveAt(0);
                    }

                    break;
                }
            }

            if (!parentWin.IsFirstLoad)
            {
                foreach (var deviceInfo in m_DevListItems)
                {
                    if (deviceInfo.MachineID != appID || deviceInfo.DeviceID != deviceID)
                    {
                        continue;
                    }

                    if (!deviceInfo.IsLocalDevice || deviceInfo.MachineID == 34)
                    {
                        deviceInfo.status = isExportToFileMode
                            ? LocalizationXamlManager.GetString("SaveDuccessfullyName")
                            : LocalizationXamlManager.GetString("LoadSuccessfullyName");
                    }

                    // Export and single-device runs stop here. A normal load goes on to clear
                    // IsLocalDevice on the matching scanned devices.
                    if (isExportToFileMode || isLoadOneDevice)
                    {
                        break;
                    }

                    foreach (var nDevInfo in parentWin.searchDevPage.m_devInfoList)
                    {
                        if (nDevInfo.MachineID == appID && nDevInfo.DeviceID == deviceID)
                        {
                            nDevInfo.IsLocalDevice = false;
                        }
                    }

                    break;
                }
            }

            if (onlineDeviceInfoList.Count == 0)
            {
                onSaveAllFinishedEvent?.Invoke(this, presetName);
            }
            else
            {
                tempOnceTimer.Start();
            }
        }

        /// <summary>
        /// Picks the load summary: the timeout text first, then the partial text if
        /// load_OpenDataNotFullyFinished is set, otherwise the load-name and finished texts joined
        /// by a space.
        /// </summary>
        public string GstrLoadFinished()
        {
            var str = string.Empty;
            if (overtimeLoadinSaving)
            {
                str = LocalizationXamManager.GetString("overtime_msgload");
            }
            else if (CMatrixData.load_OpenDataNotFullyFinished)
            {
                str = LocalizationXamManager.GetString("Load_notAllGood");
            }
            else
            {
                str = $"{LocalizationXamManager.GetString("LoadName")} {LocalizationXamManager.GetString("adf2Name")}";
            }

            return str;
        }

        /// <summary>
        /// Same order as GstrLoadFinished, with the save texts.
        /// </summary>
        public string GstrSaveFinished()
        {
            var str = string.Empty;
            if (overtimeLoadinSaving)
            {
                str = LocalizationXamManager.GetString("overtime_msgsave");
            }
            else if (CMatrixData.load_OpenDataNotFullyFinished)
            {
                str = LocalizationXamManager.GetString("Save_notAllGood");
            }
            else
            {
                str = $"{LocalizationXamManager.GetString("SaveName")} {LocalizationXamManager.GetString("adf2Name")}";
            }

            return str;
        }

        /// <summary>
        /// Shows the end of a run once; the guard flag blocks repeat calls until the queued work
        /// has run. Online, a modal box shows the summary and the window closes after OK. Offline,
        /// the window closes at once. The summary is built inside the queued work, so it reads the
        /// flags as they are at that moment.
        /// </summary>
        public void ShowFinished()
        {
            if (isShowMessage)
            {
                return;
            }

            isShowMessage = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                finishedText.Foreground = new SolidColorBrush(Colors.Green);
                var str = isExportToFileMode ? GstrSaveFinished() : GstrLoadFinished();
                finishedText.Text = isExportToFileMode ? LocalizationXamManager.GetString("SaveFinishName") : LocalizationXamManager.GetString("LoadFinishName");
                parentWin.stopWatchTimer();
                if (!CMatrixData.OXLoadSaveOffLine)
                {
                    Topmost = false;
                    if (MessageBox.Show(str, LocalizationXamManager.GetString("FinishedName"), MessageBoxButton.OK,
                        MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                    {
                        isShowMessage = false;
                        CMatrixData.isLoadingSaving = false;
                        Close();
                    }
                }
                else
                {
                    Close();
                }

                isShowMessage = false;
            }));
            // This runs right after queuing, before the queued work, so the recorded names are
            // already gone when the dialog shows.
            RefreshDeviceNameList.Clear();
        }

        private void Disconnected(string addr, EventArgs e)
        {
        }

        /// <summary>
        /// On a client error in TCP mode with the link down, reconnects to tempIp if the client
        /// allows switching to it.
        /// </summary>
        private void ExceptionHappen(Exception e)
        {
            if (CMatrixData.IsTcpMode && !netCilent.isNetConnected && netCilent.isCouldSwitchToThisIP(tempIp))
            {
                netCilent.connect(tempIp);
            }
        }

        /// <summary>
        /// Shared by both timers. In export mode it asks the head device again and stops retrying
        /// once nothing is waiting; in load mode it sends the head of ioCommons again. The one-shot
        /// timer is stopped either way, so it fires at most once per start.
        /// </summary>
        private void resendTimer_Tick(object sender, EventArgs e)
        {
            if (isExportToFileMode)
            {
                // Export waits on the devices still to answer; ioCommons only fills as they do.
                RecallMainDevices();
                if (onlineDeviceInfoList.Count == 0)
                {
                    resendTimer.Stop();
                }
            }
            else
            {
                Save_PcToDevice();
            }

            tempOnceTimer.Stop();
        }

        /// <summary>
        /// Stops both timers so no retry ticks after closing, and lets go of the shared client's
        /// events and the messenger. Then clears the running flags on the main window and, for
        /// online runs, notifies it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            IsShow = false;
            resendTimer.Stop();
            tempOnceTimer.Stop();
            netCilent.onDisconnectEvent -= Disconnected;
            netCilent.onExceptionEvent -= ExceptionHappen;
            localAVS.ViewModels.VMSGModule.Messenger.Unregister(1, 1, LConst.PCMD_CloseResendTimer, timerCheck);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                // With no parentWin, none of the running flags are cleared and no acknowledgement
                // is sent.
                if (parentWin != null)
                {
                    parentWin.isRecallAllRunning = false;
                    parentWin.isLoadAllRunning = false;
                    CMatrixData.isLoadingSaving = false;
                    if (!CMatrixData.OXLoadSaveOffLine)
                    {
                        CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 1);
                    }
                }
            }));
        }

        /// <summary>
        /// Accepts only four dot-separated decimal parts from 0 to 255, with leading zeros allowed
        /// up to three digits, and rejects the IPv4 loopback text. Null or empty gives false.
        /// Example: a part of 256 fails the pattern, while 007 passes.
        /// </summary>
        public bool isIPValid(string sIP)
        {
            if (string.IsNullOrEmpty(sIP))
            {
                return false;
            }

            var isOK = Regex.IsMatch(sIP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            if (!isOK)
            {
                return false;
            }

            return sIP != IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// Opens the TCP link before work starts, only in TCP mode when not offline. tempIp is
        /// tried first, with getMainDevIP as the fallback; since tempIp starts empty, the first
        /// call uses the main device address. With no valid address the user is told, the loading
        /// flag is cleared and the main window gets its acknowledgement. Any exception in this
        /// block is ignored.
        /// </summary>
        public void ensureTcpLink()
        {
            IsShow = true;
            if (CMatrixData.IsTcpMode && !CMatrixData.OXLoadSaveOffLine)
            {
                if (!CMatrixData.OXLoadSaveOffLine && !netCilent.isNetConnected)
                {
                    try
                    {
                        if (!isIPValid(tempIp))
                        {
                            tempIp = CMatrixData.matrixData.getMainDevIP();
                        }

                        if (!isIPValid(tempIp))
                        {
                            MessageBox.Show("No main matrix  device could be used!");
                            CMatrixData.isLoadingSaving = false;
                            CMDSender.sendMSG_WithoutData_toMainWin(LConst.PCMD_AckLoopTrigger, 1);
                            return;
                        }

                        if (!netCilent.isNetConnected && netCilent.isCouldSwitchToThisIP(tempIp))
                        {
                            netCilent.connect(tempIp);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Stage 3 of an export; it does nothing unless export mode is set. Offline, both timers
        /// drop to one second before ExportToFileStart. processLoadingFinish runs with its default
        /// false, so it only sets the in-progress text, which the caller sets again right after.
        /// </summary>
        public void FExportBegin()
        {
            if (!isExportToFileMode)
            {
                return;
            }

            if (!CMatrixData.OXLoadSaveOffLine)
            {
                ExportToFileStart();
            }
            else
            {
                resendTimer.Interval = new TimeSpan(0, 0, 1);
                tempOnceTimer.Interval = new TimeSpan(0, 0, 1);
                ExportToFileStart();
            }

            processLoadingFinish();
        }

        /// <summary>
        /// False sets the in-progress text. True sets the all-finished text and then calls
        /// ShowFinished. Text changes are queued at Background, so they land after work already
        /// queued.
        /// </summary>
        public void processLoadingFinish(bool isFinished = false)
        {
            if (!isFinished)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new ThreadStart(() => { finishedText.Text = LocalizationXamManager.GetString("DLName"); }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new ThreadStart(() => { finishedText.Text = LocalizationXamManager.GetString("AllLoadFinishedName"); }));
                ShowFinished();
            }
        }

        /// <summary>
        /// Starts the message-driven sequence: load posts PCMD_Presets_loading with stage 0, and
        /// export posts PCMD_Presets_Export with stage 3.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isExportToFileMode)
            {
                CMDSender.sendMSG_WithoutData_toPresetConfigWin(LConst.PCMD_Presets_loading, LoadingBegin);
            }
            else
            {
                CMDSender.sendMSG_WithoutData_toPresetConfigWin(LConst.PCMD_Presets_Export, ExportBegin);
            }
        }

        /// <summary>
        /// Runs on the UI thread after each reply. Every scanned device whose IDs match a recorded
        /// entry gets that entry's name back; if several entries match, the last one wins. Once
        /// ShowFinished has cleared the list, it changes nothing.
        /// </summary>
        private void restoreDeviceNames()
        {
            foreach (var nDevInfo in SingleTon<SeachDevicePage>.GetInstance().m_devInfoList)
            {
                for (var i = 0; i < RefreshDeviceNameList.Count; i++)
                {
                    if (nDevInfo.MachineID == RefreshDeviceNameList[i].MachineID && nDevInfo.DeviceID == RefreshDeviceNameList[i].DeviceID)
                    {
                        nDevInfo.setDeviceName(RefreshDeviceNameList[i].DevName);
                    }
                }
            }
        }
    }
}
