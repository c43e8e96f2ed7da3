/*
 * Runs the UDP side of device traffic. ReceiveMulticast closes any previous socket and binds a new
 * one to mulcaticasPort on all addresses. When the address is multicast, it also joins the group
 * on the chosen interface, and it starts a receive thread tied to that socket. A loop quits once
 * udp no longer refers to its socket, so restarting leaves one live loop. sendData always uses the
 * current socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommLibrary;

namespace MatrixSystemEditor.Scanner
{
    /// <summary>
    /// UDP 模式的客户端：在本机网卡上加入组播 mulcaticastIP:mulcaticasPort，收到的数据报以 DataReceiveEvent 报出（在接收线程上）
    /// </summary>
    public class NetUdpClient : Cilent
    {
        /// <summary>
        /// Created when the type is first used, so every caller shares this single instance.
        /// </summary>
        public static NetUdpClient netUdpClient = new NetUdpClient();

        public static string mulcaticastIP = "239.255.10.10";
        public static int mulcaticasPort = 3333;

        /// <summary> 收到过设备的数据 </summary>
        public bool Connected;

        public event Action<string, byte[]> DataReceiveEvent;

        private string localIP;
        private UdpClient udp;

        /// <summary> 选定本机网卡地址，并在其上开始接收组播 </summary>
        public void SetLocalIP(string ip)
        {
            localIP = ip;
            ReceiveMulticast();
        }

        public void ReceiveMulticast()
        {
            ExitMulticast();
            // With no local address chosen, the group is joined on any interface.
            IPAddress local = string.IsNullOrEmpty(localIP) ? IPAddress.Any : IPAddress.Parse(localIP);
            IPAddress group = IPAddress.Parse(mulcaticastIP);
            UdpClient u = new UdpClient();
            // ReuseAddress lets another socket on this machine bind the same port without failing.
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            u.Client.Bind(new IPEndPoint(IPAddress.Any, mulcaticasPort));
            // 设置界面也可填单播地址，那时不入组
            byte first = group.GetAddressBytes()[0];
            // 224 to 239 is the IPv4 multicast range; other addresses skip the group join.
            if (first >= 224 && first <= 239)
            {
                u.JoinMulticastGroup(group, local);
                u.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                // Our own multicast datagrams are not looped back, so the receive loop sees only
                // datagrams from other hosts.
                u.MulticastLoopback = false;
            }
            // Published before the thread starts, so the first udp != u check in receive already
            // passes.
            udp = u;
            Thread t = new Thread(() => receive(u));
            t.IsBackground = true;
            t.Start();
        }

        public void ExitMulticast()
        {
            UdpClient u = Interlocked.Exchange(ref udp, null);
            if (u != null)
            {
                u.Close();
            }
        }

        /// <summary> 发往 target 的 IP，target 未知 (或全 0) 时发往组播地址；端口都是 mulcaticasPort </summary>
        public override void sendData(byte[] frame, DeviceProvision target)
        {
            UdpClient u = udp;
            if (u == null)
            {
                return;
            }
            // A null target, missing pIP or all-zero pIP sends to the group; otherwise pIP is used
            // directly, e.g. four address bytes for IPv4.
            IPAddress to = (target == null || target.pIP == null || target.pIP.All(b => b == 0)) ? IPAddress.Parse(mulcaticastIP) : new IPAddress(target.pIP);
            u.Send(frame, frame.Length, new IPEndPoint(to, mulcaticasPort));
        }

        private void receive(UdpClient u)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = u.Receive(ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue;   // Windows 报告上次发出的数据报无人接收，不影响接收
                }
                catch (Exception)
                {
                    return;     // ExitMulticast 关闭了套接字
                }
                // A socket replaced by a newer ReceiveMulticast also ends here, even if Receive
                // returned data.
                if (udp != u)
                {
                    return;     // 套接字已关闭：Linux 上关闭时 Receive 会返回一个来自 0.0.0.0 的空数据报
                }
                // Set on the first datagram received; nothing in this class clears it.
                Connected = true;
                DataReceiveEvent?.Invoke(from.Address.ToString(), data);
            }
        }
    }
}
