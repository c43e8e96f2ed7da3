using System;

namespace CommLibrary
{
    /// <summary>
    /// 客户端基类：TCP (NetCilent) 与 UDP (Scanner.NetUdpClient) 共用，设备命令经 sendData 发出
    /// </summary>
    public abstract class Cilent
    {
        public delegate void onByteReceive(string conIP, byte[] data, int dlen, EventArgs e);
        public delegate void onConnected(string conIP, EventArgs e);
        public delegate void onDisconnect(string addr, EventArgs e);

        /// <summary> 发送一帧到目标设备 </summary>
        public abstract void sendData(byte[] frame, DeviceProvision target);
    }
}
