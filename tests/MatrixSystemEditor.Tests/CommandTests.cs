/*
 * Checks that the command frames the program sends have the layout that the parsers and reply
 * handlers read back. A loopback TCP device, shared by every test in the class, receives them.
 * LoopbackDevice puts the shared CMatrixData and NetCilent singletons into TCP mode and connects
 * the client to a local listener. It then reads whole frames by the length in bytes 3–4. Each test
 * sends through the shared state, reads the frames, checks the header bytes, and feeds the frame
 * into the matching model's parser. The frames show machine ID in bytes 5–6, device ID in 7–8 and
 * command in 9–10.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CommLibrary;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.common;
using MatrixSystemEditor.PageLeveII;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    /// <summary> A device on 127.0.0.1 that NetCilent.netCilent is connected to, in TCP mode. </summary>
    public class LoopbackDevice : IDisposable
    {
        /// <summary>
        /// The device's end of the connection. Its ReceiveTimeout of 5000 ms makes a read throw
        /// instead of hanging when no frame comes.
        /// </summary>
        public readonly TcpClient socket;
        /// <summary>
        /// Bytes that the program's NetCilent receives, one entry per receive event, each cut to
        /// that event's length.
        /// </summary>
        public readonly BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();

        public LoopbackDevice()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Both singletons must exist before their fields are set, and shareCilent must run
            // before NetCilent.netCilent is used.
            CMatrixData.shareData();
            CMatrixData.IsTcpMode = true;
            CDefine.LocalAddress = "127.0.0.1";
            NetCilent.shareCilent();
            NetCilent.netCilent.connectPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            NetCilent.netCilent.ReceiveByteEvent += (ip, data, len, e) => received.Add(data.Take(len).ToArray());
            NetCilent.netCilent.connect("127.0.0.1");
            socket = listener.AcceptTcpClient();
            socket.ReceiveTimeout = 5000;
            // Only the listener stops. The accepted socket stays open for the fixture's whole
            // lifetime.
            listener.Stop();
        }

        /// <summary> The next frame the program sent, cut at the length in bytes 3-4. </summary>
        public List<byte> Frame()
        {
            byte[] head = Read(5);
            // For a header 01 20 03 00 1B, the length is 27, so 22 more bytes are read after the 5
            // already read.
            return head.Concat(Read(head[3] * 256 + head[4] - 5)).ToList();
        }

        private byte[] Read(int n)
        {
            byte[] buf = new byte[n];
            // A stream read may return fewer bytes than asked, so the loop reads until all n bytes
            // have arrived.
            for (int got = 0; got < n;)
            {
                got += socket.GetStream().Read(buf, got, n - got);
            }
            return buf;
        }

        public void Dispose()
        {
            NetCilent.netCilent.disConnect();
            socket.Close();
        }
    }

    public class CommandTests : IClassFixture<LoopbackDevice>
    {
        private readonly LoopbackDevice device;
        private static CMatrixData data => CMatrixData.matrixData;

        /// <summary>
        /// xUnit builds the class anew for every test, so the device ID is back at 0x0300 before
        /// each one.
        /// </summary>
        public CommandTests(LoopbackDevice device)
        {
            this.device = device;
            data.matrixDevProvision.pDeviceID = 0x0300;
        }

        [Fact]
        public void A8FaderGain_EchoedBackByTheDevice_ReadsBackThroughTheParser()
        {
            // Channels 12–23 get gains 112–123, which the parser must read back below.
            for (int i = 12; i < 24; i++)
            {
                data.m_A8Cover.setChGain(i, (byte)(100 + i));
            }
            data.sendCMD_FaderGain(15);
            List<byte> frame = device.Frame();
            // The frame is 27 bytes long, with machine 6, device 0x0300 from the constructor, and
            // command 0x7C.
            Assert.Equal(new byte[] { 0x01, 0x20, 0x03, 0, 27, 0, 6, 3, 0, 0, 0x7C }, frame.Take(11));
            Assert.Equal(new byte[] { 0x0A, 0xF4 }, frame.Skip(23).Take(2));
            // The frame ends with 0x0A 0xF4, one more byte, and 0x40 at index 26, the last of its
            // 27 bytes.
            Assert.Equal(0x40, frame[26]);

            // A device answers a set with the same frame; it arrives through NetCilent's receive event.
            device.socket.GetStream().Write(frame.ToArray(), 0, frame.Count);
            List<byte> reply = new List<byte>();
            // The echoed frame can arrive split over several receive events, so chunks are joined
            // until the whole length is in.
            while (reply.Count < frame.Count)
            {
                byte[] part;
                Assert.True(device.received.TryTake(out part, 5000));
                reply.AddRange(part);
            }
            Assert.True(CMatrixData.CheckSum(reply));
            IOMatrixA8 model = new IOMatrixA8();
            model.iRead_FaderGain(reply);
            Assert.Equal(Enumerable.Range(112, 12).Select(i => (byte)i), model.m_ChanelEdit.Skip(12).Select(c => c.chGain));
        }

        [Fact]
        public void RpmSceneSave_GoesInPartsThatReassembleForTheParser()
        {
            data.m_RPMCover.setDevName("Paging 7");
            data.m_RPMCover.m_zoneName[63][0] = (byte)'Z';
            data.sendCMD_Save_RPM100Sence();
            Assert.True(data.m_RPMCover.isSaving);

            List<byte> whole = null;
            // The save sends part 0 itself. Each later part is requested by CutMemoryDataI, as the
            // device's ack would request it. The loop ends when AddPackage returns the reassembled
            // frame instead of null.
            for (int part = 0; whole == null; part++)
            {
                if (part > 0)
                {
                    data.CutMemoryDataI(null, part);   // what MainWindow does on the device's ack 165
                }
                List<byte> frame = device.Frame();
                // Every part carries command 150 and has 0x55 as its second-to-last byte.
                Assert.Equal(150, frame[10]);
                Assert.Equal(0x55, frame[frame.Count - 2]);
                Assert.True(CMatrixData.CheckSum(frame));
                whole = CutDataManager.AddPackage(frame, "127.0.0.1");
            }
            IORPM200 model = new IORPM200();
            model.loadPacakgeI(whole.ToArray(), true);
            Assert.Equal("Paging 7", model.nameofDevice());
            Assert.Equal((byte)'Z', model.m_zoneName[63][0]);
        }

        [Fact]
        public void RvcAndRvc100DSceneSaves_ReadBackThroughTheirParsers()
        {
            data.m_RVCover.setDevName("Wall 1");
            data.sendCMD_Save_RVC1000Sence(1);
            List<byte> frame = device.Frame();
            Assert.Equal(93, frame[10]);
            IORVC1000 rvc = new IORVC1000(0);
            rvc.loadPacakge(frame.ToArray(), true, 1);
            Assert.Equal("Wall 1", rvc.nameofDevice());

            data.m_RVC100DCover.setDevName("Wall 2");
            data.sendCMD_Save_RVC100DSence();
            frame = device.Frame();
            // RVC-100D frames carry machine ID 33, the same number the scan list uses for this
            // device.
            Assert.Equal(new byte[] { 0, 33 }, frame.Skip(5).Take(2));
            Assert.Equal(155, frame[10]);
            IORVC100D rvc100D = new IORVC100D();
            rvc100D.loadPacakge(frame.ToArray(), true);
            Assert.Equal("Wall 2", rvc100D.nameofDevice());
        }

        [Fact]
        public void RioName_ReadsBackThroughTheNameParser()
        {
            // The search page renames device 2 while device 1 is the one shown.
            data.setRIO100DevName("Rack A");
            // Entry 1 is the cover the page shows, and entry 2 is a separate model. pDeviceID 2
            // selects which entry the rename goes to.
            data.IORIO200Dictionary[1] = data.m_Rio200Cover;
            data.IORIO200Dictionary[2] = new IOCommon { AppID = 11 };
            data.rioDevProvision.pDeviceID = 2;
            data.setRVASDeviceName(ModuleRVAS.MRIO, "Rack IO");
            data.sendCMD_submitToChangeRVASDevName(ModuleRVAS.MRIO);
            List<byte> frame = device.Frame();
            // Machine 11, the RIO's AppID; device 2; command 88.
            Assert.Equal(new byte[] { 0, 11, 0, 2, 0, 88 }, frame.Skip(5).Take(6));
            IOMatrixA8 model = new IOMatrixA8();
            model.iRead_DeviceName(frame);
            Assert.Equal("Rack IO", model.nameofDevice());
            Assert.Equal("Rack IO", data.IORIO200Dictionary[2].nameofDevice());
            // The shown cover keeps its own name; only device 2's entry was renamed.
            Assert.Equal("Rack A", data.m_Rio200Cover.nameofDevice());
        }

        [Fact]
        public void ScanRecallAndIdChange_SendWhatTheirReplyHandlersExpect()
        {
            // Scan: MainWindow takes function 3 replies from machine 0xFFFF; Generate code records the frame.
            data.generateCodeViewModel.IsShow = true;
            CMDSender.sendCMD_scanDevicesID(NetCilent.netCilent);
            data.generateCodeViewModel.IsShow = false;
            List<byte> scan = device.Frame();
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0, 3 }, scan.Skip(5).Take(6));
            Assert.EndsWith(Environment.NewLine + BitConverter.ToString(scan.ToArray()).Replace('-', ' '), data.generateCodeViewModel.Code);

            // Recall: the scene (0x60) and the preset list (0x61), both of which PresetConfigWindow waits for.
            data.sendCMD_recallCurrence(false);
            // The recall sends two frames in order: scene 0x60, then preset list 0x61.
            Assert.Equal(new byte[] { 0, 6, 3, 0, 0, 0x60 }, device.Frame().Skip(5).Take(6));
            Assert.Equal(0x61, device.Frame()[10]);

            // ID change: the layout DeviceIDConfigWindow.refreshDevice reads from the 0x9C confirmation.
            data.sendCMD_submitToChangeDevId(5, "127.0.0.1", "00-11-22-33-44-AB");
            List<byte> frame = device.Frame();
            Assert.Equal(6, frame[5] * 256 + frame[6]);
            Assert.Equal(0x9C, frame[10]);
            // Bytes 11–12 are printed as hex, padded to four digits, and the first two digits are
            // checked. For example, 0x05 0x00 gives "500", then "0500", then "05". Byte 12 is not
            // checked.
            Assert.Equal("05", (frame[11] * 256 + frame[12]).ToString("X2").PadLeft(4, '0').Substring(0, 2));
            Assert.Equal(new byte[] { 127, 0, 0, 1, 0x00, 0x11, 0x22, 0x33, 0x44, 0xAB }, frame.Skip(13).Take(10));
        }

        [Fact]
        public void CheckSum_RejectsAFrameWhoseTailOrBodyChanged()
        {
            byte[] frame = new LCommand(18, 0x59) { ID_Machine = 11, Device_ID = 2 }.getPackage_withDataArray(new byte[] { 1, 2, 3 });
            Assert.True(CMatrixData.CheckSum(frame.ToList()));
            // First one body bit is flipped. It is restored before the byte before last is
            // changed, so each CheckSum failure comes from a single change.
            frame[12] ^= 0x10;
            Assert.False(CMatrixData.CheckSum(frame.ToList()));
            frame[12] ^= 0x10;
            frame[frame.Length - 2] ^= 1;
            Assert.False(CMatrixData.CheckSum(frame.ToList()));
        }
    }
}
