/*
 * Reassembles split device responses. Each part frame is parsed and stored under a key made of the
 * sender IP and the command. Once every part index has arrived, the data are joined in part order
 * between the header and tail of the last frame received. A static dictionary behind a lock holds
 * the incomplete sets, so parts from different devices or commands never mix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 设备回应太长时分成多个分包帧发出，这里按 (发送 IP, 命令) 收齐后拼回一个完整的回应。
    /// 分包帧：0-10 帧头 (9-10 为命令)，11 分包数，12 分包序号 (从 0 起)，13-14 总数据长度，
    /// 15-16 本包数据长度，17-20 发送方 IP，21 起为本包数据，最后 4 字节为帧尾。
    /// </summary>
    public static class CutDataManager
    {
        private const int HEAD_LEN = 11;
        private const int PART_DATA = 21;
        private const int TAIL_LEN = 4;
        private static readonly Dictionary<string, List<CutInfo>> m_parts = new Dictionary<string, List<CutInfo>>();

        private static string keyOf(string remoteIP, int cmd)
        {
            return remoteIP + ":" + cmd;
        }

        // 收到一个分包；收齐所有分包时返回拼好的回应，否则返回 null
        public static List<byte> AddPackage(List<byte> package, string remoteIP)
        {
            CutInfo part = new CutInfo
            {
                CMD = package[9] * 256 + package[10],
                TotalIndex = package[11],
                PartIndex = package[12],
                TotalLength = package[13] * 256 + package[14],
                PartLength = package[15] * 256 + package[16],
            };
            // PartLength comes from the frame itself; if it runs past the bytes received, GetRange
            // throws.
            part.Data = package.GetRange(PART_DATA, part.PartLength).ToArray();

            lock (m_parts)
            {
                string key = keyOf(remoteIP, part.CMD);
                if (!m_parts.ContainsKey(key))
                {
                    m_parts[key] = new List<CutInfo>();
                }
                List<CutInfo> parts = m_parts[key];
                // A repeated part index replaces the earlier copy, so a resent part does not raise
                // the count.
                parts.RemoveAll(p => p.PartIndex == part.PartIndex);
                parts.Add(part);
                // Completion counts distinct part indexes; TotalLength is not checked.
                if (parts.Count < part.TotalIndex)
                {
                    return null;
                }
                m_parts.Remove(key);

                List<byte> whole = package.GetRange(0, HEAD_LEN);
                foreach (CutInfo p in parts.OrderBy(p => p.PartIndex))
                {
                    whole.AddRange(p.Data);
                }
                whole.AddRange(package.GetRange(package.Count - TAIL_LEN, TAIL_LEN));
                int size = whole.Count;
                // Bytes 3-4 receive the rebuilt frame length, high byte first. Example: parts of
                // 100, 100 and 50 bytes give 11 + 250 + 4 = 265 = 0x0109, so the bytes are 0x01
                // and 0x09.
                whole[3] = (byte)(size >> 8);
                whole[4] = (byte)(size & 0xFF);
                return whole;
            }
        }

        // 丢弃某个命令已收到的分包 (重新读取或保存前调用)
        public static void ClearCMD_Data(int cmd)
        {
            lock (m_parts)
            {
                // Matches the command for every IP, and the colon keeps command 2 from matching a
                // key ending in :12. ToList copies the keys first, so the dictionary is not
                // changed while it is being enumerated.
                foreach (string key in m_parts.Keys.Where(k => k.EndsWith(":" + cmd)).ToList())
                {
                    m_parts.Remove(key);
                }
            }
        }
    }
}
