/*
 * Lists the devices found by a network search, lets the user give each one a new one-byte hex ID,
 * and sends the change commands. On load, rows are built from the search page's device list.
 * Replies arrive byte by byte from the TCP or UDP client events. recByte assembles them into
 * frames, and convertData routes each frame by its function code. Code 0x03 adds a device row, and
 * code 0x9C confirms an ID change, marks the row finished and starts a new scan. Rows are matched
 * by a Name of "_" plus the IP with dots turned into underscores, and by a deviceIp of "ip:mac".
 */
#region using...

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CommLibrary;
using DanteLib;
using localAVS;
using localAVS.ViewModels.VMSGModule;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Controls;
using MatrixSystemEditor.Language;
using MatrixSystemEditor.PaageLeveI;
using MatrixSystemEditor.Scanner;
using MatrixSystemEditor.ViewModels;
using MahApps.Metro.Controls;

#endregion

namespace MatrixSystemEditor.ConfigWindows
{
    public partial class DeviceIdConfigWindow : MetroWindow
    {
        /// <summary>
        /// Plain holder for one device's ID, IP, MAC and control name, kept as strings.
        /// </summary>
        public class IDControlInfo
        {
            public string strDevID;

            public string IPAddr;

            public string MacAddr;

            public string controlName;
        }

        /// <summary>
        /// Parameterless callback that dtInvoke runs on the window's dispatcher.
        /// </summary>
        public delegate void updateDo(); 

        /// <summary>
        /// Must be set by whoever opens the window before device data arrives, because the row
        /// builders and refreshDevice dereference it.
        /// </summary>
        public MainWindow _parentWindow;

        /// <summary>
        /// tempDeviceId, tempMac and tempIP carry one pending ID change from SaveBtn_Click to
        /// onTcpConnected; a null tempMac means nothing is pending.
        /// </summary>
        private byte tempDeviceId;
        private string tempMac;
        private string tempIP;
        /// <summary>
        /// Shared framing buffer for every TCP and UDP source, so bytes from two senders arriving
        /// at once would mix in it.
        /// </summary>
        private List<byte> m_recCmd = new List<byte>();
        private int type;

        private DispatcherTimer refreshTimer;

        private void refreshTimerTick(object sender, EventArgs e)
        {
            Thread.Sleep(500);
            this.keepAlive();
        }

        private void keepAlive()
        {
            byte[] sendAry = new byte[] { 0x04 };
        }

        public static byte[] getMacByIPAddress(IPAddress ip)
        {
            long mac = 0;
            int len = 6;
            // The IPv4 bytes are read as an Int32 in memory order, which is the network order that
            // SendARP takes, and len is the room offered for the MAC.
            int nResult = SendARP(BitConverter.ToInt32(ip.GetAddressBytes(), 0), 0, ref mac, ref len);
            if (nResult != 0)
            {
                Debug.WriteLine("IP不存在");
            }
            // On failure mac stays 0, so the result is six zero bytes, which the row builders
            // treat as "skip this device".
            byte[] saMac = new byte[6];
            // The MAC is held in the low six bytes of the long; on a little-endian machine
            // BitConverter.GetBytes puts them first, in wire order.
            Array.Copy(BitConverter.GetBytes(mac), saMac, 6);
            return saMac;
        }

        public static string getRemoteMac(string remoteIP)
        {
            byte[] bytes = getMacByIPAddress(IPAddress.Parse(remoteIP));
            // Gives the dash form, for example "00-1A-2B-3C-4D-5E", which has no ':' and so
            // survives the "ip:mac" split used by the rows.
            return BitConverter.ToString(bytes);
        }

        public void dtInvoke(updateDo fdo)
        {
            // Posts the callback without waiting, so the caller continues before it runs.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                fdo.Invoke();
            }));
        }

        /// <summary>
        /// Builds a row from a search-list entry; the MAC is looked up by ARP before switching to
        /// the UI thread.
        /// </summary>
        private void addNewDevControll(NDevInfo devinfo)
        {
            string mac = "";
            mac = getRemoteMac(devinfo.IpAddress);

            DeviceList.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                {
                    _parentWindow._connectIP = devinfo.IpAddress;
                    rotateSpin.IsIndeterminate = false;
                    DeviceIDControl control = new DeviceIDControl();
                    // Takes the high byte of a 16-bit ID as two hex digits: 0x0500 gives "500",
                    // padded to "0500", giving "05"; a value below 0x100 such as 0x05 gives "00".
                    control.deviceId = devinfo.DeviceID.ToString("X2").PadLeft(4, '0').Substring(0, 2);
                    control.deviceIp = devinfo.IpAddress + ":" + mac;
                    control.Name = "_" + devinfo.IpAddress.Replace('.', '_');
                    control.IdEnd.Visibility = Visibility.Visible;
                    bool found = false;
                    for (int i = 0; i < DeviceList.Children.Count; ++i)
                    {
                        // Rows whose deviceIp has no ':' are skipped in the duplicate check.
                        if ((DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':').Count() != 1)
                        {
                            string ModuleMac = (DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':')[1];
                            string ModuleIP = (DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':')[0];
                            // A row is dropped if ARP found no MAC or if a row with the same MAC
                            // and IP is already listed.
                            if (mac.Equals("00-00-00-00-00-00") || (mac.Equals(ModuleMac) && devinfo.IpAddress.Equals(ModuleIP)))
                            {
                                found = true;
                            }
                        }
                    }
                    if (!found)
                        DeviceList.Children.Add(control);
                }));
        }

        // 本地ip
        [DllImport("ws2_32.dll")]
        private static extern Int32 inet_addr(string ip);
        // 获取地址mac
        [DllImport("IpHlpApi.dll")]
        private static extern int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);

        /// <summary>
        /// Builds a row from a function 0x03 reply frame; the layout is checked before any bytes
        /// are read.
        /// </summary>
        private void addNewDevControl(String ip, byte[] data)
        {
            if (data == null || data.Length < 39)
            {
                return;
            }
            // Bytes 11 and 12 hold a big-endian length that must be 6 for this reply to be used.
            int length = data[11] * 256 + data[12];
            if (length != 6)
            {
                return;
            }

            // The device ID is big-endian in bytes 13 and 14, and is shown through the same
            // high-byte formatting as addNewDevControll.
            int devID = data[13] * 256 + data[14];
            byte[] remoteIP = new byte[6];
            byte[] remotePC = new byte[16];
            int posi = 15;
            // Sixteen bytes from offset 15 and six bytes from offset 33 are copied out; the
            // 39-byte minimum above covers both (33 + 6).
            Array.Copy(data, posi, remotePC, 0, 16);
            posi = 33;
            Array.Copy(data, posi, remoteIP, 0, 6);

            string mac = "";
            mac = getRemoteMac(ip);

            IPProces.printAryByte("addNewDevControl ip is " + ip + "    mac " + mac + "   data: ", data);

            DeviceList.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                {
                    _parentWindow._connectIP = ip;
                    rotateSpin.IsIndeterminate = false;
                    DeviceIDControl control = new DeviceIDControl();
                    control.deviceId = devID.ToString("X2").PadLeft(4, '0').Substring(0, 2);
                    control.deviceIp = ip + ":" + mac;
                    control.Name = "_" + ip.Replace('.', '_');
                    control.IdEnd.Visibility = Visibility.Visible;
                    bool found = false;
                    for (int i = 0; i < DeviceList.Children.Count; ++i)
                    {
                        if ((DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':').Count() != 1)
                        {
                            string ModuleMac = (DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':')[1];
                            string ModuleIP = (DeviceList.Children[i] as DeviceIDControl).deviceIp.Split(':')[0];
                            // Same duplicate rule as addNewDevControll, keyed on the sender's IP
                            // and its ARP MAC.
                            if (mac.Equals("00-00-00-00-00-00") || (mac.Equals(ModuleMac) && ip.Equals(ModuleIP)))
                            {
                                found = true;
                            }
                        }
                    }
                    if (!found)
                        DeviceList.Children.Add(control);

                }));

        }

        public DeviceIdConfigWindow()
        {
            InitializeComponent();
            // The first child is the column header row, so it is shown without an edit border and
            // does not take clicks.
            DeviceIDControl head = (DeviceIDControl)DeviceList.Children[0];
            head.devId.BorderThickness = new Thickness(0);
            head.IsHitTestVisible = false;
        }

        private void AutoBtn_Click(object sender, RoutedEventArgs e)
        {
            // The step is 1 in both branches, so rows are numbered 01, 02, 03 in list order, and
            // the tenth row gets "0A".
            int AtuoAddValue = 1;
            if(DeviceList.Children.Count >10)
            {
                AtuoAddValue = 1;
            }
            int Id = 1;
            foreach (DeviceIDControl id in DeviceList.Children)
            {
                // Only rows with a null Tag are treated as device rows, here and in SaveBtn_Click.
                if (id.Tag == null)
                {
                    id.devId.Text = Id.ToString("X2");
                    Id += AtuoAddValue;
                }
            }
        }

        private void refreshDevice()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                {
                    // Only writes each row's Name to the debug output.
                    foreach (DeviceIDControl idcontrol in DeviceList.Children)
                    {
                        Debug.WriteLine(idcontrol.Name);
                    }
                }));
        }


        private void addToDeviList()
        {
            // Reads the device list kept by the search page's singleton instance.
            int count = SingleTon<SeachDevicePage>.GetInstance().m_devInfoList.Count;
            for (int i = 0; i < count; ++i)
            {
                if (SingleTon<SeachDevicePage>.GetInstance().m_devInfoList[i].isValidA8Machine)
                {
                    addNewDevControll(SingleTon<SeachDevicePage>.GetInstance().m_devInfoList[i]);
                    // Waits half a second after each queued row; when called from refreshDevList
                    // this runs on the UI thread, so the queued rows are added only after the loop
                    // ends.
                    Thread.Sleep(500);
                }
            }

        }

        /// <summary>
        /// Routes one complete frame from recByte by the big-endian function code in bytes 9 and
        /// 10; other codes are ignored.
        /// </summary>
        private void convertData(string ip, List<byte> Package)
        {
            if (Package.Count < 13)
            {
                return;
            }

            int funcId = Package[9] * 256 + Package[10];

            if (funcId == 0x03)
            {
                addNewDevControl(ip, Package.ToArray());
            }
            else if (funcId == 0x9C)
            {
                // Code 0x9C is the reply that confirms a changed device ID.
                refreshDevice(Package.ToArray());
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            rotateSpin.IsIndeterminate = false;
            // Unsubscribes from the same client that MetroWindow_Loaded subscribed to, chosen by
            // the same mode flag.
            if (CMatrixData.IsTcpMode)
            {
                NetCilent.netCilent.ReceiveByteEvent -= onReceiveByte;
                NetCilent.netCilent.onConnectedEvent -= onTcpConnected;
            }
            else
            {
                NetUdpClient.netUdpClient.DataReceiveEvent -= UdpByteReceive;
            }
            // Tells the command module, with payload 0x05, that this window has closed.
            byte[] data = new byte[] { 0x05 };
            Messenger.Notify((int)ViewModelID.cmdModule, (int)UIHeader.CmdModuleMsg, LConst.PCMD_ONConnectCheck, data);
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            refreshDevList();
            // The confirmation of an ID change comes back on the connection of the current mode.
            if (CMatrixData.IsTcpMode)
            {
                NetCilent.netCilent.ReceiveByteEvent += onReceiveByte;
                NetCilent.netCilent.onConnectedEvent += onTcpConnected;
            }
            else
            {
                NetUdpClient.netUdpClient.DataReceiveEvent += UdpByteReceive;
            }
        }

        /// <summary>
        /// Feeds the first dlen bytes of the TCP buffer one at a time into the shared frame parser.
        /// </summary>
        private void onReceiveByte(String conIP, byte[] m_rData, int dlen, EventArgs e)
        {
            for (int i = 0; i < dlen; ++i)
            {
                recByte(conIP, m_rData[i]);
            }
        }

        private void onTcpConnected(String conIP, EventArgs e)
        {
            // This resends, once, the ID and MAC of the row whose Save started this connection.
            string mac = tempMac;
            if (mac == null || conIP != tempIP)
            {
                return;
            }
            // Clearing the MAC first makes the resend happen once; a later connect to the same IP
            // sends nothing.
            tempMac = null;
            CMatrixData.matrixData.sendCMD_submitToChangeDevId(tempDeviceId, conIP, mac);
        }

        /// <summary>
        /// Works the same as onReceiveByte, passing each of the dlen bytes to recByte.
        /// </summary>
        private void onVerifyReceiveByte(String conIP, byte[] m_rData, int dlen, EventArgs e)
        {
            for (int i = 0; i < dlen; ++i)
            {
                recByte(conIP, m_rData[i]);
            }
        }

        /// <summary>
        /// Collects bytes until a frame is complete. A frame starts with 0x01 0x20 0x03, holds its
        /// total length big-endian in bytes 3 and 4, and ends with 0x40.
        /// </summary>
        private void recByte(string ip, byte ch)
        {
            // A wrong byte at any of the three header positions empties the buffer and drops that
            // byte.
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
            // No frame is judged until 18 bytes are held. For example, length bytes 0x00 0x27 mean
            // 39, so the frame is passed on when the 39th byte arrives and is 0x40.
            if (m_recCmd.Count() >= 18)//每次命令返回的最低长度，不能低于此值
            {
                int length = m_recCmd[3] * 256 + m_recCmd[4] ;
                if (m_recCmd.Count() == length && m_recCmd[length - 1] == 0x40)
                {
                    IPProces.printAryByte("Return ", m_recCmd.ToArray());
                    convertData(ip, m_recCmd);
                    m_recCmd.Clear();
                    return;
                }
                else
                {
                    // A frame that grows past its stated length, or reaches it without the 0x40
                    // end byte, is thrown away.
                    if (m_recCmd.Count() > length)
                    {
                        m_recCmd.Clear();
                    }
                }

            }

        }
        void refreshDevList()
        {
            // The spinner is shown only while a connection exists, and it is turned off again
            // after the rows are queued.
            if (CMatrixData.isConnected())
            {
                rotateSpin.IsIndeterminate = true;
            }
            DeviceList.Children.Clear();
            // Puts the header row back first, so it stays at index 0 as the constructor and
            // SaveBtn_Click expect.
            DeviceList.Children.Add(head);
            addToDeviList();
            rotateSpin.IsIndeterminate = false;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            refreshDevList();
        }

        /// <summary>
        /// Handles the 0x9C confirmation: it finds the row by IP, shows its new ID and starts a new
        /// scan.
        /// </summary>
        private void refreshDevice(byte[] data)
        {
            if (data == null || data.Length < 23)
            {
                return;
            }
            // This reply keeps its length check in bytes 5 and 6, not bytes 11 and 12 as in the
            // 0x03 reply, and it must also be 6.
            int length = data[5] * 256 + data[6];
            if (length != 6)
            {
                return;
            }
            IPProces.printAryByte("refreshDevice ", data);
            // The new ID is big-endian in bytes 11 and 12; the IPv4 address follows in bytes 13 to
            // 16 and six MAC bytes in 17 to 22.
            int devID = data[11] * 256 + data[12];
            byte[] remoteIP = new byte[4];
            byte[] remotePC = new byte[6];
            int posi = 13;
            Array.Copy(data, posi, remoteIP, 0, 4);
            posi += 4;
            Array.Copy(data, posi, remotePC, 0, 6);
            string ipString = "";
            string name = "";
            for (int i = 0; i < remoteIP.Length; i++)
            {
                byte info = remoteIP[i];
                ipString = ipString + info;
                if (i < remoteIP.Length - 1)
                {
                    ipString += ".";
                }
            }
            name = "_" + ipString.Replace('.', '_');
            Debug.WriteLine(name);
            DeviceList.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(() =>
                {
                    foreach (DeviceIDControl item in DeviceList.Children)
                    {
                        Debug.WriteLine(item.Name);
                        if (item.Name == name)
                        {
                            item.deviceId = devID.ToString("X2").PadLeft(4, '0').Substring(0, 2);
                            item.progress.Visibility = System.Windows.Visibility.Hidden;
                            item.finished.Visibility = System.Windows.Visibility.Visible;
                        }
                    } 
                    // The parent's device lists are cleared so the scan that follows fills them
                    // again.
                    _parentWindow.clearAllDevices();
                    _parentWindow.searchDevPage.ClearListUpdate();
                    // Waits one second on a worker task, then sends the ID scan over the UDP
                    // client in both modes.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1000);
                    }).ContinueWith((task) =>
                    {
                        CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
                    });
                }));

        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            bool IsNullId = false;

            // Every ID below is read as 16-bit hex: an empty, non-hex or too large one is refused here.
            foreach (DeviceIDControl idcontrol in DeviceList.Children)
            {
                if (idcontrol.Tag == null && !short.TryParse(idcontrol.devId.Text, NumberStyles.AllowHexSpecifier, null, out _))
                {
                    MessageBox.Show(LocalizationXamlManager.GetString("InvalidIDName"), LocalizationXamlManager.GetString("WarningName"));
                    return;
                }
            }

            foreach (DeviceIDControl idcontrol in DeviceList.Children)
            {
                if (idcontrol.Tag == null)
                {
                    // Convert.ToInt16 with base 16 accepts the "0x" prefix. The byte cast keeps
                    // only the low eight bits, so "1FF" becomes 0xFF.
                    byte id = (byte)Convert.ToInt16("0x" + idcontrol.devId.Text, 16);
                    // For a byte this is true only when id is 1, so the next check goes on only if
                    // some row's new ID is 01.
                    if ((id << 8) == 256)
                    {
                        IsNullId = true;
                        break;
                    }
                }
            }
            // With no row set to 01, the warning is shown and nothing is sent, whatever the user
            // answers.
            if (!IsNullId)
            {
                MessageBox.Show(LocalizationXamlManager.GetString("Warn100IDName"),
                    LocalizationXamlManager.GetString("WarningName"), MessageBoxButton.YesNo);
                return;
            }

            // Each pair is compared by the low byte of its parsed ID, so "1FF" and "FF" count as
            // the same ID and stop the save.
            foreach (DeviceIDControl idcontrol1 in DeviceList.Children)
            {
                if (idcontrol1.Tag == null)
                {
                    foreach (DeviceIDControl idcontrol2 in DeviceList.Children)
                    {
                        if (idcontrol2.Tag == null && idcontrol2 != idcontrol1)
                        {
                            byte id1 = (byte)Convert.ToInt16("0x" + idcontrol1.devId.Text, 16);
                            byte id2 = (byte)Convert.ToInt16("0x" + idcontrol2.devId.Text, 16);
                            if (id1 == id2)
                            {
                                MessageBox.Show(LocalizationXamlManager.GetString("SameIpName"),
                                    LocalizationXamlManager.GetString("WarningName"), MessageBoxButton.YesNo);
                                return;
                            }
                        }
                    }
                }
            }
            rotateSpin.IsIndeterminate = true;

            foreach (DeviceIDControl control in DeviceList.Children)
            {
                if (control.Tag == null)
                {
                    byte id = (byte)Convert.ToInt16("0x" + control.devId.Text, 16);
                    string connectIp = control.deviceIp.Split(':')[0];
                    Debug.WriteLine(connectIp);
                    string connectMac = control.deviceIp.Split(':')[1];
                    // deviceId is the row's current ID, not the edited text, and it is placed in
                    // the high byte: "05" becomes 0x0500.
                    CMatrixData.matrixData.matrixDevProvision.pDeviceID = (ushort)(Convert.ToInt16("0x" + control.deviceId, 16) * 256);
                    // In TCP mode with no open connection, it tries to connect to this row's
                    // device first.
                    if (!CMatrixData.OXLoadSaveOffLine&&CMatrixData.IsTcpMode&&!CommLibrary.NetCilent.netCilent.isNetConnected)
                    {
                        if (CommLibrary.NetCilent.netCilent.isCouldSwitchToThisIP(connectIp))
                        {
                            // These are kept so onTcpConnected can send the same change again
                            // once this connection opens.
                            tempDeviceId = id;
                            tempMac = connectMac;
                            tempIP = connectIp;
                            CommLibrary.NetCilent.netCilent.connect(connectIp);
                        }
                    }
                    // The change is sent at once whatever the connection state; onTcpConnected
                    // sends it again if the connect above succeeds later.
                    CMatrixData.matrixData.sendCMD_submitToChangeDevId(id, connectIp, connectMac);
                    control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            control.finished.Visibility = System.Windows.Visibility.Hidden;
                            control.progress.Visibility = System.Windows.Visibility.Visible;
                        }));
                    // Waits one second on the UI thread after each row before the next command.
                    Thread.Sleep(1000);
                }
            }
            // After sending, only the header row is left; confirmed devices come back through the
            // 0x9C reply and the scan it starts.
            DeviceIDControl head = (DeviceIDControl)DeviceList.Children[0];
            DeviceList.Children.Clear();
            DeviceList.Children.Add(head);
        }

        /// <summary>
        /// Feeds every byte of a UDP datagram into the shared frame parser, tagged with the
        /// sender's address.
        /// </summary>
        private void UdpByteReceive(String ipaddress, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                recByte(ipaddress, data[i]);
            }
        }

        private void MetroWindow_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

    }
}
