/*
 * Runs a timed broadcast scan on a background thread. The constructor binds a UDP socket to an
 * ephemeral port on LocalAddress, or on every interface when LocalAddress is empty. startScan
 * rebinds if needed, clears scanedIpList and hands the current socket to scan. scan raises the
 * begin event, sends the request through CMDSender.sendCMD_scanDevicesID, and collects each new
 * sender address with its MAC until the deadline. It raises the stop event whatever happened.
 * clearSocket may be called from another thread to close the socket and end a running scan early.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MatrixSystemEditor.common;
using MatrixSystemEditor.ConfigWindows;

namespace CommLibrary
{
    /// <summary> 扫描到的一个地址 </summary>
    public class RouterInfo
    {
        public string RouterAddr;
        public string RouterMac;
    }

    /// <summary>
    /// 局域网扫描：从 LocalAddress 向端口 3333 广播扫描请求，ScanTime 内回复的地址记入 scanedIpList。
    /// 事件在扫描线程上引发。
    /// </summary>
    public class DeviceScaner : Cilent
    {
        public delegate void onDeviceBeginScan(object sender, EventArgs e);
        public delegate void onDeviceStopScan(object sender, EventArgs e);
        public delegate void onDeviceScanChanged(object sender, RouterInfo rpinfo, EventArgs e);

        public static string LocalAddress;
        private const int ScanPort = 3333;
        private const int ScanTime = 2000;  //ms

        public List<RouterInfo> scanedIpList = new List<RouterInfo>();
        /// <summary> 扫描用的套接字建立失败 </summary>
        public bool isLoadedFailure;

        public event onDeviceBeginScan onUDPBeinScanEvent;
        public event onDeviceStopScan onUDPStopScanEvent;
        public event onDeviceScanChanged onScanChangedEvent;

        private UdpClient udp;
        /// <summary> udp 绑定时的 LocalAddress </summary>
        private string boundAddress;

        public DeviceScaner()
        {
            openSocket();
        }

        private void openSocket()
        {
            // The address is recorded before binding, even when binding fails, so startScan
            // compares against the address last tried.
            boundAddress = LocalAddress;
            try
            {
                IPAddress local = string.IsNullOrEmpty(LocalAddress) ? IPAddress.Any : IPAddress.Parse(LocalAddress);
                // Port 0 lets the system pick a free port, and replies to the broadcast come back
                // to that port.
                udp = new UdpClient(new IPEndPoint(local, 0));
                udp.EnableBroadcast = true;
                isLoadedFailure = false;
            }
            catch (Exception)
            {
                // On failure udp stays null, so a scan started afterwards ends in its catch block
                // and still raises the stop event.
                isLoadedFailure = true;
            }
        }

        public void startScan()
        {
            // 网卡在构造之后才选定 (FirstWindow.enter) 时，从选定的地址重新绑定
            if (udp == null || boundAddress != LocalAddress)
            {
                clearSocket();
                openSocket();
            }
            // The thread keeps the socket it started with, even if clearSocket or a later
            // startScan replaces udp.
            UdpClient u = udp;
            scanedIpList.Clear();
            Thread t = new Thread(() => scan(u));
            t.IsBackground = true;
            t.Start();
        }

        public int indexOfScanedIP(string ip)
        {
            return scanedIpList.FindIndex(r => r.RouterAddr == ip);
        }

        public void clearSocket()
        {
            // This takes the socket and nulls the field in one step, so concurrent callers close
            // it only once.
            UdpClient u = Interlocked.Exchange(ref udp, null);
            if (u != null)
            {
                u.Close();
            }
        }

        /// <summary> 扫描请求（CMDSender.sendCMD_scanDevicesID 组帧）以广播发出 </summary>
        public override void sendData(byte[] frame, DeviceProvision target)
        {
            udp.Send(frame, frame.Length, new IPEndPoint(IPAddress.Broadcast, ScanPort));
        }

        private void scan(UdpClient u)
        {
            onUDPBeinScanEvent?.Invoke(this, EventArgs.Empty);
            DateTime end = DateTime.Now.AddMilliseconds(ScanTime);
            try
            {
                CMDSender.sendCMD_scanDevicesID(this);
                // Poll takes microseconds, so with 1500 ms left it waits up to 1,500,000. Math.Max
                // keeps the wait non-negative, since a negative value would block indefinitely.
                // The loop ends at the deadline or when a wait passes with nothing to read.
                while (DateTime.Now < end && u.Client.Poll(Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds * 1000), SelectMode.SelectRead))
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    // Only the sender address is used, and the reply payload is discarded.
                    u.Receive(ref from);
                    string ip = from.Address.ToString();
                    // Repeated replies from one address are recorded once.
                    if (indexOfScanedIP(ip) < 0)
                    {
                        RouterInfo info = new RouterInfo { RouterAddr = ip, RouterMac = DeviceIdConfigWindow.getRemoteMac(ip) };
                        scanedIpList.Add(info);
                        onScanChangedEvent?.Invoke(this, info, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // clearSocket 关闭了套接字，或发送失败
                LogHelper.WriteLog(ex, "DeviceScaner");
            }
            // The stop event is raised after a normal end and after a caught failure alike.
            onUDPStopScanEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
