/*
 * Compares MultiNetwork's search results with a list built here directly from the system adapters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MultiNetworkInterfaceLib;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class MultiNetworkTests
    {
        [Fact]
        public void SearchListsTheIPv4AddressesOfUpAdaptersEveryTime()
        {
            // Only Ethernet and Wi-Fi adapters that are up are kept, and only their IPv4 unicast
            // addresses. Each one is written as "name/address", the same form used for the
            // results.
            var expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => (a.NetworkInterfaceType == NetworkInterfaceType.Ethernet || a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                            && a.OperationalStatus == OperationalStatus.Up)
                .SelectMany(a => a.GetIPProperties().UnicastAddresses
                    .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(u => a.Name + "/" + u.Address))
                .ToList();
            var network = new MultiNetwork();
            var seen = new List<List<string>>();
            // Results arrive only through the OnStopNetworkInterface event.
            network.OnStopNetworkInterface += list => seen.Add(list.Select(m => m.Name + "/" + m.Address).ToList());

            network.SearchNetwork();
            network.SearchNetwork();

            // Two searches give two events. Both lists matching the expected one shows that the
            // second search rebuilds the list rather than adding to the first.
            Assert.Equal(2, seen.Count);
            Assert.All(seen, found => Assert.Equal(expected, found));
            // The address is the text after the slash, and no loopback address may appear.
            Assert.DoesNotContain(seen[0], s => IPAddress.IsLoopback(IPAddress.Parse(s.Split('/')[1])));
        }
    }
}
