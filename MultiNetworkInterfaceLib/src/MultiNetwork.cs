/*
 * Lists the IPv4 addresses of every Ethernet or Wi-Fi adapter that is up, as name/address pairs.
 * SearchNetwork rebuilds the shared list on each call, raising OnChangedNetworkInterface per
 * matching address and OnStopNetworkInterface once at the end with the full list. Attach handlers
 * before searching, since events without handlers are skipped.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace MultiNetworkInterfaceLib
{
    /// <summary>
    /// Класс работы с сетевыми подключения
    /// </summary>
    public class MultiNetwork
    {
        /// <summary>
        /// Событие смены интерфейса
        /// </summary>
        public event ChangedNetworkInterface OnChangedNetworkInterface;
        /// <summary>
        /// Событие остановки интерфейса
        /// </summary>
        public event StopNetworkInterface OnStopNetworkInterface;
        /// <summary>
        /// Список интерфейсов
        /// </summary>
        List<InterfaceModel> interfaceModels = new List<InterfaceModel>();
        /// <summary>
        /// Поиск интерфейсов в сети
        /// </summary>
        public void SearchNetwork()
        {
            // Clearing makes each search a fresh snapshot; without it, repeated calls would add
            // duplicate entries.
            interfaceModels.Clear();
            NetworkInterface[] NetInterface = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in NetInterface)
            {
                // Loopback, tunnel and other adapter types, and any adapter not Up, are skipped.
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    && adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection uniCast = adapterProperties.UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in uniCast)
                    {
                        // IPv6 addresses on the same adapter are ignored.
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // Raised per address, so an adapter with two IPv4 addresses fires this
                            // twice with the same adapter.
                            OnChangedNetworkInterface?.Invoke(adapter);
                            interfaceModels.Add(new InterfaceModel { Address = uni.Address.ToString(), Name = adapter.Name });
                        }
                    }
                }
            }
            // Fires even when nothing matched, passing an empty list; handlers get the same list
            // instance that the next search clears.
            OnStopNetworkInterface?.Invoke(interfaceModels);
        }
        /// <summary>
        /// Делегат смены интерфейса
        /// </summary>
        /// <param name="networkInterface">Выбранный интерфейс</param>
        public delegate void ChangedNetworkInterface(NetworkInterface networkInterface);
        /// <summary>
        /// Делегат остановки интерфейса
        /// </summary>
        /// <param name="interfaceModels">Список интерфейсов</param>
        public delegate void StopNetworkInterface(List<InterfaceModel> interfaceModels);
    }
}
