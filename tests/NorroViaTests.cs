/*
 * Exercises NorroVia's protocol, firmware-file, address-pool, name-file and equalizer logic
 * without WPF, building the models in each test and checking exact bytes or values. Tests that
 * touch static state reset it before or after, so that other tests find it as before. Files are
 * written to the temp folder and deleted once read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using NorroVia;
using NorroVia.Models;
using NorroVia.Utils;
using Xunit;

namespace Tests
{
    /// <summary>NorroVia's protocol, firmware and file logic; what touches WPF cannot run here.</summary>
    public class NorroViaTests
    {
        [Fact]
        public void FrameCrcIsTheModbusCrc16()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("x123456789");
            // Offset 1 skips the 'x', so the CRC runs over the nine bytes "123456789", whose
            // CRC-16/MODBUS value is 0x4B37.
            Assert.Equal(0x4B37, (ushort)SubnetModel.CrcCalc(data, 1, 9));
        }

        [Fact]
        public void OneByteRepliesAreErrorCodes()
        {
            var reply = new PDU { command = ApplicationModel.CMD_GET_STATUS, length = 1 };
            reply.data[0] = 2;
            // A one-byte reply carries an error code in data[0], and code 2 is BUSY_ERR; with
            // length 2 the same byte is not read as a code.
            Assert.Equal(ApplicationModel.EErrorCode.BUSY_ERR, ApplicationModel.GetError(reply));
            reply.length = 2;
            Assert.Equal(ApplicationModel.EErrorCode.NONE, ApplicationModel.GetError(reply));

            var bridged = new CommandModel();
            // A bridged reply wrapping the one-byte answer 4 must also give its code, I2C_ERR, so
            // GetError has to look inside the bridge.
            bridged.Embed(1, 7, 1, ApplicationModel.CMD_GET_STATUS, new byte[] { 4 });
            Assert.Equal(ApplicationModel.EErrorCode.I2C_ERR, ApplicationModel.GetError(bridged.Pdu));
        }

        [Fact]
        public void BridgeCommandCarriesLineSlaveTimeoutAndInnerCommand()
        {
            var cmd = new CommandModel();
            cmd.Embed(2, 9, 3, 0x1234, new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, 20, 1);
            PDU pdu = cmd.Pdu;
            Assert.Equal(0x100, pdu.command);
            Assert.Equal(8, pdu.length);
            Assert.Equal(new byte[] { 2, 9, 20, 0x12, 0x34, 0xBB, 0xCC, 0xDD }, pdu.data.Take(8));
            Assert.Equal((0x1234, 2, 9, 3), (pdu.GetCommand(), pdu.EmbeddedTargetSubnet, pdu.EmbeddedTargetSlave, pdu.EmbeddedLen));

            CommandModel plain = cmd.ToUnembedded();
            Assert.Equal((0x1234, 9, 3), (plain.Pdu.command, plain.Pdu.address, plain.DataLen));
            Assert.Equal(new byte[] { 0xBB, 0xCC, 0xDD }, plain.Data.Take(3));
        }
            [Fact]
        public void FirmwareFileBecomesInitOpenDataCloseAndSetHardwarePackets()
        {
            string path = Path.GetTempFileName();
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[] { 0, 0, 4, 0, 7 });
                w.Write(new byte[32]);
                w.Write(Enumerable.Range(1, 10).Select(i => (byte)i).ToArray());
                w.Write((byte)1);
                // BinaryWriter writes these as little-endian uint32s, and the last one, 500,
                // matches the payload bytes written next.
                w.Write(3u); w.Write(1u); w.Write(0x8000u); w.Write(500u);
                w.Write(Enumerable.Range(0, 500).Select(i => (byte)i).ToArray());
            }
            var manager = new FirmwareUpgradeManager();
            manager.FirmwareUpgrade(path);
            File.Delete(path);

            Assert.Equal(new[] { 0x84, 0x85, 0x86, 0x86, 0x86, 0x87, 0x89 }, manager.PacketList.Select(p => (int)p.Pdu.GetCommand()));
            // Data index 5 is the first byte after the five-byte bridge header (line, slave,
            // timeout, two command bytes); the first packet carries the first three uint32s just
            // as they were written.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 1, 0, 0, 0, 0, 0x80, 0, 0 }, manager.PacketList[0].Data.Skip(5).Take(12));
            Assert.Equal(500, BitConverter.ToInt32(manager.PacketList[1].Data, 5));
            // The 500 payload bytes are cut into 245 + 245 + 10, so the second data packet starts
            // at payload byte 245, whose value is 245.
            Assert.Equal(new[] { 245, 245, 10 }, manager.PacketList.Skip(2).Take(3).Select(p => (int)p.Pdu.EmbeddedLen));
            Assert.Equal(245, manager.PacketList[3].Data[5]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, manager.PacketList[6].Data.Skip(5).Take(10));
        }

        [Fact]
        public void MulticastAddressesRunFrom33To232()
        {
            // The pool is static, so releasing everything first keeps earlier tests from shifting
            // the addresses handed out.
            MulticastManager.ReleaseAll();
            byte[] all = Enumerable.Range(0, 200).Select(i => MulticastManager.GetAddress()).ToArray();
            Assert.Equal(Enumerable.Range(33, 200).Select(i => (byte)i), all);
            // Once all 200 addresses are taken GetAddress gives 255, and a released address is the
            // next one handed out.
            Assert.Equal(255, MulticastManager.GetAddress());
            MulticastManager.ReleaseAddress(40);
            Assert.Equal(40, MulticastManager.GetAddress());
            MulticastManager.ReleaseAll();
        }

        [Fact]
        public void MacNamesAreSavedAndLoadedWithTheirAddress()
        {
            var names = new MacNameUtil();
            byte[] mac = { 0, 0x11, 0x22, 0x33, 0x44, 0x55 };
            names.AddMac(mac, "stage left", 3, IPAddress.Loopback);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rdw");
            names.Save(ref path);

            var loaded = new MacNameUtil();
            loaded.Load(ref path);
            File.Delete(path);
            Assert.Equal("stage left", loaded.GetName(IPAddress.Loopback));
            Assert.Equal(3, loaded.GetID(mac));
            Assert.Equal("not found", loaded.GetName((byte)4));
        }

        static double Db(Complex h)
        {
            return 20 * Math.Log10(h.Magnitude);
        }

        [Fact]
        public void EqualizerResponseIsTheSumOfItsFilters()
        {
            var boost = new FilterModel(1000) { FilterType = FilterModel.EFilterType.PEQ, Gain = 6, IsActive = true };
            var smallBoost = new FilterModel(1000) { FilterType = FilterModel.EFilterType.PEQ, Gain = 3, IsActive = true };
            boost.BiQuad = NorroVia.ViewModels.FilterViewModel.Design(boost, 48000);
            smallBoost.BiQuad = NorroVia.ViewModels.FilterViewModel.Design(smallBoost, 48000);
            double[] axis = { 20, 1000 };
            Complex[] sum = NorroVia.ViewModels.EqualizerViewModel.SumResponse(new[] { boost, smallBoost }, 48000, axis);
            // Responses multiply, so two 1 kHz peaks of 6 and 3 dB sum to 9 dB there, while at 20
            // Hz both are near 0 dB.
            Assert.Equal(9, Db(sum[1]), 3);
            Assert.Equal(0, Db(sum[0]), 1);
        }

        [Fact]
        public void AMutedOrDisabledEqualizerKeepsItsSettingsThroughTheDevice()
        {
            var muted = new EqualizerModel { Gain = EqualizerModel.GAIN_MIN };
            muted.Filters[3].Freq = 500;
            byte[] data = new byte[1000];
            int index = 5;
            // Written from index 5 on; the GAIN_MIN gain and filter 3's 500 Hz must come back
            // unchanged from FromBuffer.
            muted.ToBufferDescr(data, ref index, 48000);
            var read = new EqualizerModel();
            read.FromBuffer(data, 48000);
            Assert.Equal((EqualizerModel.GAIN_MIN, 500), (read.Gain, read.Filters[3].Freq));

            var disabled = new EqualizerModel { Disabled = true };
            disabled.Filters[3].IsActive = false;
            disabled.Filters[4].IsActive = true;
            index = 5;
            disabled.ToBufferDescr(data, ref index, 48000);
            // Writing a disabled equalizer must leave the model's own filter flags as they were.
            Assert.Equal((false, true), (disabled.Filters[3].IsActive, disabled.Filters[4].IsActive));
        }

        [Fact]
        public void FunctionListsLeaveTheFunctionsInPlace()
        {
            var master = new NorroVia.ViewModels.AlgorithmViewModel(new AlgorithmModel { Kind = AlgorithmDataSource.EAlgoKind.MASTER }, null);
            // AlgoViewModelList is static, so master is removed again below to leave the list as
            // other tests found it.
            AlgorithmDataSource.AlgoViewModelList.Add(master);
            var list = new NorroVia.ViewModels.AlgoListViewModel();
            list.SetAlgoDynamicList(null);
            list.SetAlgoDynamicList(AlgorithmDataSource.EAlgoKind.CURVE);
            Assert.Contains(master, AlgorithmDataSource.AlgoViewModelList);
            list.Cleanup();
            AlgorithmDataSource.AlgoViewModelList.Remove(master);

            // With no member selected, moving down changes nothing.
            master.Model.ObjList.Add(new ObjRefModel(1));
            master.Model.ObjList.Add(new ObjRefModel(2));
            master.UpdateViewModels();
            master.ObjCurrent = -1;
            master.ObjDownCommand.Execute(null);
            Assert.Equal(new ushort[] { 1, 2 }, master.Model.ObjList.Select(o => o.UniqueId));
        }

        [Fact]
        public void StatusRecordGivesTheSignalOfAChannel()
        {
            // zero 10, RMS 0x155, DBR 0x1AB, status 5, mute and fault set
            uint record = (10u << 27) | (0x155u << 16) | (0x1ABu << 7) | (5u << 4) | 0x8 | 0x4;
            byte zero, status;
            ushort rms, dbr;
            bool mute, fault, gp1, gp2;
            // Traced: zero starts at bit 27, RMS fills bits 16 to 26, DBR bits 7 to 15 and status
            // bits 4 to 6, then come 0x8 and 0x4; bits 0 and 1 are clear, and gp1 and gp2 are
            // expected false.
            AudioSignal.FromBuffer(BitConverter.GetBytes(record), 0, out zero, out rms, out dbr, out status, out mute, out fault, out gp1, out gp2);
            Assert.Equal((10, 0x155, 0x1AB, 5, true, true, false, false), (zero, rms, dbr, status, mute, fault, gp1, gp2));
        }
    }
}
