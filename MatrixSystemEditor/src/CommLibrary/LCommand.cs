/*
 * Builds one device command frame of fixed length m_length: an 11-byte header with big-endian
 * length, machine ID, device ID and command, then the caller's data, then a 4-byte trailer whose
 * XOR byte covers every other byte. The length given to the constructor must equal the data length
 * plus 15, because the trailer is written at fixed offsets from the end.
 */
using System;

namespace CommLibrary
{
    /// <summary>
    /// 设备命令帧:
    /// 01 20 03 | 总长度(2) | 机器ID(2) | 设备ID(2) | 命令(2) | 数据 | 0A F4 XOR 40
    /// 所有多字节字段为大端；XOR 是除自身以外所有字节的异或。总长度 = 数据长度 + 15。
    /// </summary>
    public class LCommand
    {
        public int ID_Machine { get; set; }
        public int Device_ID { get; set; }

        private readonly int m_length;
        private readonly int m_cmd;

        public LCommand(int length, int cmd)
        {
            m_length = length;
            m_cmd = cmd;
        }

        public byte[] getPackage_withDataArray(byte[] data)
        {
            byte[] package = new byte[m_length];
            int index = 0;
            package[index++] = 0x01;
            package[index++] = 0x20;
            package[index++] = 0x03;
            package[index++] = (byte)(m_length >> 8);
            package[index++] = (byte)m_length;
            package[index++] = (byte)(ID_Machine >> 8);
            package[index++] = (byte)ID_Machine;
            package[index++] = (byte)(Device_ID >> 8);
            package[index++] = (byte)Device_ID;
            package[index++] = (byte)(m_cmd >> 8);
            package[index++] = (byte)m_cmd;
            // Data starts at offset 11; with m_length = data.Length + 15 it ends just before the
            // trailer, e.g. 5 data bytes give length 20, data at 11..15 and trailer at 16..19.
            Array.Copy(data, 0, package, index, data.Length);

            package[m_length - 4] = 0x0A;
            package[m_length - 3] = 0xF4;
            package[m_length - 1] = 0x40;
            byte check = 0;
            for (int i = 0; i < m_length; i++)
            {
                // The checksum slot is excluded so the XOR covers the other m_length - 1 bytes.
                if (i != m_length - 2)
                {
                    check ^= package[i];
                }
            }
            package[m_length - 2] = check;
            return package;
        }
    }
}
