using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MatrixSystemEditor.common
{
    public static class Tools
    {
        /// <summary>
        /// 获取在线列表，刚启动如果大于1个代表有在线设备
        /// </summary>
        public static List<NDevInfo> GetOnlineList(ObservableCollection<NDevInfo> nDevInfo)
        {
            List<NDevInfo> list = new List<NDevInfo>();

            foreach (var item in nDevInfo)
            {
                // Local devices and DeviceID LConst.InvalidID are left out; an empty collection gives an
                // empty list.
                if (!item.IsLocalDevice
                    && item.DeviceID != LConst.InvalidID
                    && item.MachineID != 34) //排除同时启动MES与矩阵软件客户端
                {
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
