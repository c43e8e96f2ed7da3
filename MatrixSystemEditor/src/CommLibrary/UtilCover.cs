using System;
using System.Net;
using System.Text;

namespace CommLibrary
{
    public static class UtilCover
    {
        /// <summary>
        /// 取前 len 个字节转为字符串。cutAtZero 为 true 时到第一个 0 字节为止，否则 0 字节变为空格
        /// </summary>
        public static string BytesToString(byte[] data, int len, bool cutAtZero)
        {
            int n = Math.Min(len, data.Length);
            if (cutAtZero)
            {
                int end = Array.IndexOf(data, (byte)0, 0, n);
                if (end >= 0) n = end;
            }
            return Encoding.Default.GetString(data, 0, n).Replace('\0', ' ');
        }

        /// <summary> 字符串转为正好 len 个字节，不足补 0，超出截断 </summary>
        public static byte[] StringToBytes(string s, int len)
        {
            byte[] res = new byte[len];
            byte[] src = Encoding.Default.GetBytes(s);
            Array.Copy(src, res, Math.Min(len, src.Length));
            return res;
        }

        /// <summary> 是否为 a.b.c.d 形式的 IPv4 地址 </summary>
        public static bool IPCheck(string ip)
        {
            IPAddress addr;
            return ip.Split('.').Length == 4 && IPAddress.TryParse(ip, out addr);
        }
    }
}
