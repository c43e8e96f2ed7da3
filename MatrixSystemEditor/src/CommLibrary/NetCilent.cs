/*
 * Keeps one TCP link to a device. connect starts a background thread that connects, publishes
 * client and raises onConnectedEvent, then reads until the stream ends and passes each chunk to
 * ReceiveByteEvent. sendData writes through whatever client is published. disConnect and the read
 * loop both try to clear client with Interlocked, and which of them wins decides whether a read
 * error is reported. connecting is cleared after both success and failure, so
 * isCouldSwitchToThisIP turns true again either way.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace CommLibrary
{
    /// <summary>
    /// 到设备的 TCP 客户端。connect 在自己的线程上连接并接收，结果与收到的字节都以事件报出（在该线程上）。
    /// </summary>
    public class NetCilent : Cilent
    {
        /// <summary>
        /// Null until shareCilent is first called; later calls keep the same instance.
        /// </summary>
        public static NetCilent netCilent;

        /// <summary> 建立共享的 netCilent </summary>
        public static void shareCilent()
        {
            if (netCilent == null)
            {
                netCilent = new NetCilent();
            }
        }

        public int connectPort = 5000;
        /// <summary> 最近一次连上的设备 IP，断开后保留 </summary>
        public string strConnectedIP = "";

        public event onByteReceive ReceiveByteEvent;
        public event onConnected onConnectedEvent;
        public event onDisconnect onDisconnectEvent;
        public event Action<Exception> onExceptionEvent;

        private TcpClient client;       //已连上的链路
        private volatile bool connecting; //连接尚在进行

        /// <summary> 链路是否建立（连上后到断开前） </summary>
        public bool isNetConnected
        {
            get { return client != null; }
        }

        public bool isConnected()
        {
            TcpClient c = client;
            return c != null && c.Connected;
        }

        /// <summary> 没有连接正在进行时才可转向 ip </summary>
        public bool isCouldSwitchToThisIP(string ip)
        {
            // The ip argument is not consulted; only whether an attempt is running matters.
            return !connecting;
        }

        public void connect(string ip)
        {
            // Set before the thread starts, so a check made right after connect already sees the
            // attempt.
            connecting = true;
            Thread t = new Thread(() => run(ip, connectPort));
            t.IsBackground = true;
            t.Start();
        }

        public void disConnect()
        {
            // Closing the client unblocks the Read in run; run then finds client already cleared
            // and drops the read exception.
            TcpClient c = Interlocked.Exchange(ref client, null);
            if (c != null)
            {
                c.Close();
            }
        }

        public override void sendData(byte[] frame, DeviceProvision target)
        {
            TcpClient c = client;
            if (c == null)
            {
                return;
            }
            try
            {
                // Locks on the client so frames sent from several threads are written whole, one
                // after another.
                lock (c)
                {
                    c.GetStream().Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                onExceptionEvent?.Invoke(ex);
            }
        }

        private void run(string ip, int port)
        {
            TcpClient c = new TcpClient();
            try
            {
                // Connect blocks only this background thread, never the caller of connect.
                c.Connect(ip, port);
            }
            catch (Exception ex)
            {
                c.Close();
                // A failed connect raises the disconnect event and then the exception, and never
                // the connected event.
                onDisconnectEvent?.Invoke(ip, EventArgs.Empty);
                onExceptionEvent?.Invoke(ex);
                connecting = false;
                return;
            }
            client = c;
            strConnectedIP = ip;
            connecting = false;
            onConnectedEvent?.Invoke(ip, EventArgs.Empty);

            Exception fault = null;
            byte[] buf = new byte[4096];
            try
            {
                int n;
                // A read of 0 bytes means the peer closed the link; each chunk is copied into a
                // new array so handlers can keep it after buf is reused.
                while ((n = c.GetStream().Read(buf, 0, buf.Length)) > 0)
                {
                    byte[] data = new byte[n];
                    Array.Copy(buf, data, n);
                    ReceiveByteEvent?.Invoke(ip, data, n, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                fault = ex;
            }
            // 已被 disConnect 关闭时，读取的异常不算故障
            if (Interlocked.CompareExchange(ref client, null, c) != c)
            {
                fault = null;
            }
            c.Close();
            // Raised once per successful connect, whichever side ended the link.
            onDisconnectEvent?.Invoke(ip, EventArgs.Empty);
            if (fault != null)
            {
                onExceptionEvent?.Invoke(fault);
            }
        }
    }
}
