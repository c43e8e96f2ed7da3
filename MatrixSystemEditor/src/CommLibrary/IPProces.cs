/*
 * Network helpers: a debug dump of bytes as hyphenated hex, the IPv4 addresses registered for this
 * host name, and a subnet test that reads the mask from the interface owning the local address.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MatrixSystemEditor.common;

namespace CommLibrary
{
    public static class IPProces
    {
        /// <summary> 无网卡时本机地址只有它 </summary>
        public const string DefaultLocalIP = LConst.DefalutLocalIP;

        /// <summary> 调试输出字节数组 </summary>
        public static void printAryByte(string tag, byte[] data)
        {
            Debug.WriteLine(tag + BitConverter.ToString(data));
        }

        /// <summary> 本机的 IPv4 地址 </summary>
        public static IPAddress[] getLOcalIPAddressList()
        {
            // The addresses come from a DNS lookup of the host name, and only IPv4 ones are kept.
            return Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

        /// <summary> ip 是否与本机地址 localIp 在同一子网（按 localIp 所在网卡的掩码） </summary>
        public static bool isInSameSubnet(string ip, string localIp)
        {
            IPAddress local = IPAddress.Parse(localIp);
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation uni in ni.GetIPProperties().UnicastAddresses)
                {
                    if (uni.Address.Equals(local))
                    {
                        byte[] ipBytes = IPAddress.Parse(ip).GetAddressBytes();
                        byte[] localBytes = local.GetAddressBytes();
                        byte[] maskBytes = uni.IPv4Mask.GetAddressBytes();
                        for (int i = 0; i < 4; i++)
                        {
                            if ((ipBytes[i] & maskBytes[i]) != (localBytes[i] & maskBytes[i])) return false;
                        }
                        return true;
                    }
                }
            }
            // A localIp found on no interface gives false. An unparsable ip or localIp throws from
            // IPAddress.Parse.
            return false;
        }
    }
}
