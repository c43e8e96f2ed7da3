/*
 * Checks the device scene models and their helpers: packages that survive encode and decode,
 * copies, change reporting, a mixed preset in a binary file, split-reply reassembly, the scan
 * list, meters, ack-based offline detection and RPM zones. The builders set fields away from their
 * defaults, so a round trip that drops a field fails an equality check. Some tests write to the
 * static CMatrixData.matrixData, created once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CSFileIO;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.common;
using MatrixSystemEditor.PageLeveII;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// Runs once, before any test in this class. The ?? keeps an instance another test class
        /// may already have created.
        /// </summary>
        static DataModelTests()
        {
            // IOMatrixA8.iRead_CurrentScene writes to the shared A8 cover (shareData would also open the scan socket)
            CMatrixData.matrixData = CMatrixData.matrixData ?? new CMatrixData();
        }

        private static IORPM200 Rpm()
        {
            var rpm = new IORPM200 { DevID = 0x8110, m_micVolume = 5, m_priority = 3, m_maxZoneSetting = 40, lockflag = 1 };
            rpm.setDevName("Lobby");
            rpm.m_rpmData[3][0] = 1;
            rpm.m_rpmData[35][2] = 1;
            rpm.m_zoneName[50][0] = (byte)'X';
            return rpm;
        }

        private static IORVC1000 Rva()
        {
            var rva = new IORVC1000(1) { DevID = 0x8120, IsScreenSaver = 0, lockflag_A = 1 };
            rva.setDevName("Bar");
            rva.password_A = new byte[] { 1, 2, 3, 4 };
            rva.m_ChanControlFlag[5] = 0;
            rva.m_RoutingEnableFlag[11] = 0;
            return rva;
        }

        private static IORVC100D Rvc100D()
        {
            var rvc = new IORVC100D { DevID = 0x8131, IsScreenSaver = 0, language = 2 };
            rvc.setDevName("Room");
            rvc.m_ChanControlFlag[20] = 0;
            rvc.m_NETRoutingEnableFlag[3] = 0;
            rvc.m_ChanControlName[4][0] = (byte)'M';
            return rvc;
        }

        private static IOMatrixA8 A8()
        {
            var a8 = new IOMatrixA8 { DevID = 0x0101 };
            a8.setDevicename("Main");
            a8.setNameOfChannel(2, "Podium");
            a8.m_ChanelEdit[1].chGain = 100;
            a8.m_ChanelEdit[1].m_eqEdit[2].eq_gainindex = 40;
            a8.m_ChanelEdit[13].dynLimitData.limit_ratio = 4;
            return a8;
        }

        [Fact]
        public void EachDeviceSceneRoundTripsThroughItsPackage()
        {
            IORPM200 rpm = Rpm(), rpm2 = new IORPM200();
            rpm2.loadPacakgeI(rpm.getPacakgeIOfData());
            rpm2.loadPacakgeII(rpm.getPacakgeIIOfData(0), false, 151);
            rpm2.loadPacakgeII(rpm.getPacakgeIIOfData(1), false, 152);
            Assert.Equal(rpm.getPacakgeIOfData(), rpm2.getPacakgeIOfData());
            Assert.Equal(rpm.getPacakgeIIOfData(0), rpm2.getPacakgeIIOfData(0));
            Assert.Equal(rpm.getPacakgeIIOfData(1), rpm2.getPacakgeIIOfData(1));
            Assert.Equal("Lobby", rpm2.nameofDevice());
            Assert.Equal(1, rpm2.m_rpmData[35][2]);

            // RVA-200 keeps its lock in the _A fields, RVC-1000 in the _C fields.
            IORVC1000 rva = Rva(), rva2 = new IORVC1000(1);
            Assert.True(rva2.loadPacakge(rva.getPacakgeOfData(), false, 2));
            Assert.Equal(rva.getPacakgeOfData(), rva2.getPacakgeOfData());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, rva2.password_A);
            IORVC1000 rvc = new IORVC1000(0) { lockflag_C = 1 }, rvc2 = new IORVC1000();
            rvc2.loadPacakge(rvc.getPacakgeOfData());
            Assert.Equal(1, rvc2.lockflag_C);

            IORVC100D d = Rvc100D(), d2 = new IORVC100D();
            d2.loadPacakge(d.getPacakgeOfData());
            Assert.Equal(d.getPacakgeOfData(), d2.getPacakgeOfData());
            Assert.Equal(d.m_NETRoutingEnableFlag, d2.m_NETRoutingEnableFlag);

            IOMatrixA8 a8 = A8(), a82 = new IOMatrixA8();
            a8.m_FbcParam[1] = 1;
            a8.m_FbcParam[2] = 1;
            // Given a DevID different from a8's 0x0101, so the assertion below can tell whether
            // loading copied the ID.
            CMatrixData.matrixData.m_A8Cover.DevID = 0x0100;
            a82.iRead_CurrentScene(a8.getPackageOfCurrentScene(), true);
            Assert.Equal(a8.getPackageOfCurrentScene(), a82.getPackageOfCurrentScene());
            Assert.Equal(100, a82.m_ChanelEdit[1].chGain);
            // A file has the preset name where a frame has the device ID.
            Assert.Equal(0x0100, CMatrixData.matrixData.m_A8Cover.DevID);
            // No preset names were set on a8, so slot 24 reads back "Empty".
            Assert.Equal("Empty", a82.gPresetName(24));
        }

        [Fact]
        public void Rvc100DCopyKeepsItsOwnPasswordAndPageFlags()
        {
            IORVC100D source = Rvc100D(), copy = new IORVC100D();
            source.password = new byte[] { 1, 2, 3, 4 };
            copy.copy(source);
            // After the copy, the source is reloaded with a default package and its page flags are
            // changed. The copy must not see either change.
            source.loadPacakge(new IORVC100D().getPacakgeOfData());
            source.pageFlag[1] = 0;

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, copy.password);
            Assert.Equal(new byte[] { 1, 1, 1 }, copy.pageFlag);
        }

        [Fact]
        public void LoadReportsWhetherTheDataChanged()
        {
            IORPM200 rpm = Rpm(), same = Rpm(), fresh = new IORPM200();
            // The return value is true when the package equals what the model already held, as
            // with same, and false when loading changed the model, as with fresh.
            Assert.True(same.loadPacakgeI(rpm.getPacakgeIOfData(), false, true));
            Assert.False(fresh.loadPacakgeI(rpm.getPacakgeIOfData(), false, true));
        }

        [Fact]
        public void MixedPresetSurvivesTheBinaryFile()
        {
            // A plain IOCommon with AppID 11, the RIO's machine number, checks that the base type
            // also survives the file.
            var rio = new IOCommon { AppID = 11, DevID = 0x8140 };
            rio.setDevName("Stage box");
            var preset = new List<IOCommon> { Rpm(), Rva(), Rvc100D(), rio, A8() };
            string path = Path.GetTempFileName();
            try
            {
                FileIOUtility.WriteToBinaryFile(path, preset);
                List<IOCommon> back = FileIOUtility.ReadFromBinaryFile<List<IOCommon>>(path);
                Assert.Equal(preset.Select(p => p.GetType()), back.Select(p => p.GetType()));
                // The first four are compared by their package. The A8 at index 4 is compared by
                // its current scene.
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(preset[i].DevID, back[i].DevID);
                    Assert.Equal(preset[i].getPacakgeOfData(), back[i].getPacakgeOfData());
                }
                Assert.Equal(((IOMatrixA8)preset[4]).getPackageOfCurrentScene(), ((IOMatrixA8)back[4]).getPackageOfCurrentScene());
                // Open and offline load take an A8 by its AppID (case 6)
                Assert.Equal(6, back[4].AppID);
            }
            finally { File.Delete(path); }
        }

        private static List<byte> Part(int cmd, int count, int index, byte[] data)
        {
            var f = new List<byte> { 0x01, 0x20, 0x03, 0, 0, 0, 8, 0x81, 0x10, (byte)(cmd >> 8), (byte)cmd,
                (byte)count, (byte)index, 0, 9, 0, (byte)data.Length, 127, 0, 0, 1 };
            f.AddRange(data);
            f.AddRange(new byte[] { 0x0A, 0xF4, 0x55, 0x40 });
            f[4] = (byte)f.Count;
            return f;
        }

        [Fact]
        public void CutReplyIsWholeOnlyWhenTheLastPartArrives()
        {
            byte[][] data = { new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 6 }, new byte[] { 7, 8, 9 } };
            // Parts arrive out of order (2, 0, 1), and AddPackage returns null until the last one
            // is in.
            Assert.Null(CutDataManager.AddPackage(Part(151, 3, 2, data[2]), "127.0.0.1"));
            Assert.Null(CutDataManager.AddPackage(Part(151, 3, 0, data[0]), "127.0.0.1"));
            List<byte> whole = CutDataManager.AddPackage(Part(151, 3, 1, data[1]), "127.0.0.1");
            // The whole frame puts the data of all parts in index order right after the command at
            // byte 11. Its length bytes hold its own size.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => (byte)i), whole.Skip(11).Take(9));
            Assert.Equal(151, whole[9] * 256 + whole[10]);
            Assert.Equal(whole.Count, whole[3] * 256 + whole[4]);

            // A cleared command starts over: the part sent before the clear no longer counts.
            Assert.Null(CutDataManager.AddPackage(Part(152, 2, 0, data[0]), "127.0.0.1"));
            CutDataManager.ClearCMD_Data(152);
            Assert.Null(CutDataManager.AddPackage(Part(152, 2, 1, data[1]), "127.0.0.1"));
        }

        [Fact]
        public void ScannedRvc100DIsListedForItsPageUntilTheListsClear()
        {
            // A fresh CMatrixData keeps the shared lists untouched. A second scan of device 0x8131
            // (machine 33) replaces its entry instead of adding one.
            var data = new CMatrixData();
            data.AddtoOtherDevList("Wall", 33, 0x8131, "127.0.0.1");
            data.AddtoOtherDevList("Wall 2", 33, 0x8131, "127.0.0.1");
            Assert.Equal("Wall 2", Assert.Single(data.RVC_100DList).devName);
            data.ClearAllDeviceInfo();
            data.AddtoOtherDevList("Wall 3", 33, 0x8132, "127.0.0.1");
            Assert.Equal(0x8132, Assert.Single(data.RVC_100DList).devID);
        }

        [Fact]
        public void A8MetersFillEveryChannel()
        {
            var a8 = new IOMatrixA8();
            // Byte i holds the value i, so each meter value shows where it came from. The 24
            // values come from bytes 35–46 and then 59–70.
            List<byte> frame = Enumerable.Range(0, 11 + 60).Select(i => (byte)i).ToList();
            a8.iRead_sigMeters(frame);
            Assert.Equal(frame.Skip(35).Take(12).Concat(frame.Skip(59)), a8.compMeterLedvalue);
        }

        [Fact]
        public void DeviceGoesOfflineAfterMissedAcksAndBackOnAck()
        {
            var dev = new NDevInfo { MachineID = 8, DeviceID = 0x8110 };
            // MAX_ACK_TIMES − 1 missed steps still leave the device online. The next step takes it
            // offline, and resetAckTimes brings it back.
            for (int i = 1; i < NDevInfo.MAX_ACK_TIMES; i++)
            {
                dev.doAckTimeStep();
            }
            Assert.False(dev.isAckOffLine());
            dev.doAckTimeStep();
            Assert.True(dev.isAckOffLine());
            dev.resetAckTimes();
            Assert.False(dev.isAckOffLine());
        }

        [Fact]
        public void RpmZoneHelpersSetAndClearOneZone()
        {
            CMatrixData data = CMatrixData.matrixData;
            // A fresh RPM model starts with every zone at zero. So the check on the other zones
            // proves the helper set only zone 4, and only its first 3 entries.
            data.m_RPMCover = new IORPM200();
            data.SetAllZonedataWithIndex(4, 3);
            Assert.Equal(new byte[] { 1, 1, 1, 0 }, data.m_RPMCover.m_rpmData[4].Take(4));
            Assert.All(data.m_RPMCover.m_rpmData.Where((z, i) => i != 4), z => Assert.All(z, b => Assert.Equal(0, b)));
            data.ClearZonedataWithIndex(4, 3);
            Assert.All(data.m_RPMCover.m_rpmData[4], b => Assert.Equal(0, b));
        }
    }
}
