/*
 * Exercises the communication classes over loopback sockets and in-process window messages. It
 * covers the TCP client's connect, send, receive and close events, a refused connection, and UDP
 * sends to the static group address. It also covers MessageReceiver delivery by class number and
 * registration, Messenger routing by three numbers, and UtilCover's fixed-length names. Events
 * raised on other threads are pushed into a BlockingCollection and taken back in order through
 * Next, so each assertion waits for the event it expects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using CommLibrary;
using localAVS.ViewModels.VMSGModule;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Scanner;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class CommTests
    {
        /// <summary>
        /// Blocks for up to 5000 ms. If nothing arrives, the test fails with "no event" rather than
        /// hanging. BlockingCollection's default queue is first-in first-out, so events come back
        /// in the order they were raised.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> events)
        {
            T item;
            Assert.True(events.TryTake(out item, 5000), "no event");
            return item;
        }

        [Fact]
        public void NetCilent_ConnectsSendsReceivesAndReportsTheClose()
        {
            // Port 0 lets the OS choose a free port. The chosen port is read from LocalEndpoint
            // and handed to the client before it connects.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var events = new BlockingCollection<string>();
            NetCilent client = new NetCilent { connectPort = ((IPEndPoint)listener.LocalEndpoint).Port };
            // Handlers are attached before connect because the events can fire on another thread
            // as soon as connect runs.
            client.onConnectedEvent += (ip, e) => events.Add("connected " + ip + " " + client.isConnected());
            client.ReceiveByteEvent += (ip, data, len, e) => events.Add("bytes " + BitConverter.ToString(data, 0, len));
            client.onDisconnectEvent += (ip, e) => events.Add("disconnected " + ip);

            client.connect("127.0.0.1");
            // Disposing the accepted socket at the end of this block closes the connection, and
            // that is what raises the disconnected event asserted after it.
            using (TcpClient device = listener.AcceptTcpClient())
            {
                Assert.Equal("connected 127.0.0.1 True", Next(events));
                Assert.Equal("127.0.0.1", client.strConnectedIP);
                client.sendData(new byte[] { 0x01, 0x20, 0x03 }, null);
                byte[] sent = new byte[3];
                Assert.Equal(3, device.GetStream().Read(sent, 0, 3));
                Assert.Equal(new byte[] { 0x01, 0x20, 0x03 }, sent);
                device.GetStream().Write(new byte[] { 5, 6, 7 }, 0, 3);
                Assert.Equal("bytes 05-06-07", Next(events));
            }
            Assert.Equal("disconnected 127.0.0.1", Next(events));
            Assert.False(client.isNetConnected);
            listener.Stop();
        }

        [Fact]
        public void NetCilent_RefusedConnectIsReportedThroughEventsNotThrown()
        {
            // Starting and then stopping a listener yields a port on which nothing listens, so the
            // connect attempt is refused.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            var events = new BlockingCollection<string>();
            NetCilent client = new NetCilent { connectPort = port };
            client.onConnectedEvent += (ip, e) => events.Add("connected");
            client.onDisconnectEvent += (ip, e) => events.Add("disconnected " + ip);
            client.onExceptionEvent += ex => events.Add(ex.GetType().Name);

            client.connect("127.0.0.1");

            // The refusal surfaces as a disconnect event followed by the exception event, in that
            // order, and connect itself does not throw.
            Assert.Equal("disconnected 127.0.0.1", Next(events));
            Assert.Equal("SocketException", Next(events));
            Assert.False(client.isNetConnected);
        }

        [Fact]
        public void NetUdpClient_SendsToTheGroupAddressAndRaisesWhatItReceives()
        {
            // Binding to port 0 and closing again yields a free port number for the client's own
            // socket.
            UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int clientPort = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            free.Close();
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var received = new BlockingCollection<string>();
                NetUdpClient client = new NetUdpClient();
                client.DataReceiveEvent += (ip, data) => received.Add(ip + " " + BitConverter.ToString(data));
                // Both settings are static, so they are shared by every NetUdpClient. They are set
                // before SetLocalIP, which then receives on clientPort, as the send from the
                // device proves.
                NetUdpClient.mulcaticastIP = "127.0.0.1";
                NetUdpClient.mulcaticasPort = clientPort;
                client.SetLocalIP("127.0.0.1");
                try
                {
                    device.Send(new byte[] { 9, 8 }, 2, new IPEndPoint(IPAddress.Loopback, clientPort));
                    Assert.Equal("127.0.0.1 09-08", Next(received));
                    Assert.True(client.Connected);

                    // Sends read the port at send time; a target without an IP goes to the group address.
                    NetUdpClient.mulcaticasPort = ((IPEndPoint)device.Client.LocalEndPoint).Port;
                    client.sendData(new byte[] { 1, 2, 3 }, new DeviceProvision());
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    device.Client.ReceiveTimeout = 5000;
                    Assert.Equal(new byte[] { 1, 2, 3 }, device.Receive(ref from));
                    // The reply comes from clientPort, so the client sends from the same socket it
                    // receives on.
                    Assert.Equal(clientPort, from.Port);

                    // An all-zero address is no address; Linux would deliver 0.0.0.0 to 127.0.0.1, so the group is on 127.0.0.2.
                    using (UdpClient group = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                    {
                        NetUdpClient.mulcaticastIP = "127.0.0.2";
                        NetUdpClient.mulcaticasPort = ((IPEndPoint)group.Client.LocalEndPoint).Port;
                        client.sendData(new byte[] { 4 }, new DeviceProvision { pIP = new byte[4] });
                        group.Client.ReceiveTimeout = 5000;
                        Assert.Equal(new byte[] { 4 }, group.Receive(ref from));
                    }

                    // The UDP settings window receives again, on the new port.
                    NetUdpClient.mulcaticastIP = "127.0.0.1";
                    // ReceiveMulticast picks up the port changed here. The device then sends to
                    // that new port, and the client must raise what arrives.
                    NetUdpClient.mulcaticasPort = ((IPEndPoint)device.Client.LocalEndPoint).Port + 1;
                    client.ReceiveMulticast();
                    device.Send(new byte[] { 7 }, 1, new IPEndPoint(IPAddress.Loopback, NetUdpClient.mulcaticasPort));
                    Assert.Equal("127.0.0.1 07", Next(received));
                }
                finally
                {
                    // ExitMulticast runs in finally so the client's socket is released even when
                    // an assertion fails.
                    client.ExitMulticast();
                }
            }
        }

        /// <summary>
        /// Counts calls to Send, then runs the callback at once through the base class. This shows
        /// whether a delivery was passed through the context a receiver captured.
        /// </summary>
        private class CountingContext : SynchronizationContext
        {
            public int sends;
            public override void Send(SendOrPostCallback d, object state)
            {
                sends++;
                base.Send(d, state);
            }
        }

        [Fact]
        public void MessageReceiver_GetsOnlyMessagesToItsClassWithTheValuesIntact()
        {
            var got = new List<string>();
            EventHandler<MessageEventArgs> record = (s, e) =>
            {
                COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(e.lParam, typeof(COPYDATASTRUCT));
                got.Add(string.Format("{0} {1} {2} {3} {4}", e.Message, cds.preWph, cds.preWpl, cds.midWPL, BitConverter.ToString(cds.getBitAry())));
            };
            CountingContext context = new CountingContext();
            // The context is installed only while the page receiver is built. So the page captures
            // it, and the preset receiver, built after the reset, does not.
            SynchronizationContext.SetSynchronizationContext(context);
            MessageReceiver page = new MessageReceiver(70001, null);
            SynchronizationContext.SetSynchronizationContext(null);
            page.WndProc += record;
            MessageReceiver preset = new MessageReceiver(LConst.PresetConfigGUIClass);
            preset.WndProc += record;

            // The handler prints message 1281, preWph 69, preWpl 3, midWPL 0x1234 = 4660 and the
            // data 04-05. Class 70002 has no receiver, so the next send adds nothing.
            CMDSender.sendMsgWithData(70001, 1281, new byte[] { 4, 5 }, 69, 3, 0x1234);
            CMDSender.sendMsgWithoutData(70002, 1281, 12, 1, 0);
            Assert.Equal(new[] { "1281 69 3 4660 04-05" }, got);
            // Exactly one Send: the delivery to the page went through the context it captured.
            Assert.Equal(1, context.sends);

            CMDSender.sendMSG_WithoutData_toPresetConfigWin(0x2b0b, 1);
            // The preset helper sends message 1298 with preWph 0x2b0b = 11019, preWpl 1, midWPL 0
            // and no data.
            Assert.Equal("1298 11019 1 0 ", got[1]);
        }

        [Fact]
        public void MessageReceiver_TheRegisteredPageGetsTheMessageAndKeepsItsFault()
        {
            var got = new List<string>();
            // Two receivers share class 70003, and Register decides which one gets its messages.
            MessageReceiver shown = new MessageReceiver(70003);
            shown.WndProc += (s, e) => got.Add("shown");
            MessageReceiver last = new MessageReceiver(70003);
            last.WndProc += (s, e) => throw new InvalidOperationException("page fault");

            shown.Register();
            CMDSender.sendMsgWithoutData(70003, 1281, 12, 1, 0);
            Assert.Equal(new[] { "shown" }, got);

            // The sender is NetCilent's receive thread: a receiver's exception must not reach it.
            last.Register();
            CMDSender.sendMsgWithoutData(70003, 1281, 12, 1, 0);
            // After last registers, shown gets nothing more, and the exception thrown by last's
            // handler does not escape sendMsgWithoutData.
            Assert.Single(got);
        }

        [Fact]
        public void Messenger_DeliversOnlyUnderTheSameThreeNumbers()
        {
            var got = new List<byte[]>();
            // Delivery needs all three numbers to match in order. (72, 71, 73) swaps the first
            // two, and nothing is registered under 75. The handler under 74 never runs, so no null
            // is added.
            Messenger.Register(71, 72, 73, got.Add);
            Messenger.Register(71, 72, 74, d => got.Add(null));

            Messenger.Notify(71, 72, 73, new byte[] { 5 });
            Messenger.Notify(72, 71, 73, new byte[] { 6 });
            Messenger.Notify(71, 72, 75, new byte[] { 7 });

            Assert.Equal(new[] { new byte[] { 5 } }, got);
        }

        [Fact]
        public void UtilCover_StringToBytesPadsToTheLengthAndBytesToStringReadsItBack()
        {
            // "A8 Hall" is 7 bytes, so bytes 7 to 15 are zero padding. Read back with true, the
            // padding is dropped; with false, the text only matches after Trim. A longer name is
            // cut to the given length: "longer name" at 4 gives "long".
            byte[] name = UtilCover.StringToBytes("A8 Hall", 16);
            Assert.Equal(16, name.Length);
            Assert.All(name.Skip(7), b => Assert.Equal(0, b));
            Assert.Equal("A8 Hall", UtilCover.BytesToString(name, 16, true));
            Assert.Equal("A8 Hall", UtilCover.BytesToString(name, 16, false).Trim());
            Assert.Equal("long", UtilCover.BytesToString(UtilCover.StringToBytes("longer name", 4), 4, true));
        }
    }
}
