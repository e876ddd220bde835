/*
 * Tests UsbBurner's firmware handling without hardware: HexFile splitting a binary into packets,
 * and UsbManager reacting to reports pushed straight into a UsbHidPort. Device builds a port, a
 * manager attached to it, and a fresh FirmwareUpgradeState. Reports fed to the port therefore show
 * up as state changes and events on the manager.
 */
using System.IO;
using System.Linq;
using UsbBurner.Utils;
using UsbLibrary;
using Xunit;
using FUState = UsbBurner.Utils.FirmwareUpgradeState.FUState;

namespace Tests
{
    public class UsbBurnerTests
    {
        [Fact]
        public void LoadBinCutsTheFileIntoPacketsWithRoomForTheHeader()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Enumerable.Range(0, 130).Select(i => (byte)i).ToArray());
            var hex = new HexFile();
            hex.LoadBin(path);
            File.Delete(path);

            Assert.Equal(130, hex.ByteCount);
            Assert.Equal(3, hex.EncryptedDataList.Count);
            byte[] last = hex.EncryptedDataList[2];
            // The third packet starts at file byte 112, so the first two carried 112 bytes between
            // them; it holds two zero bytes, then file bytes 112 to 129 at positions 2 to 19, and
            // 0xFF padding after them.
            Assert.Equal(new byte[] { 0, 0, 112, 113 }, last.Take(4));
            Assert.Equal(129, last[19]);
            Assert.All(last.Skip(20), b => Assert.Equal(0xFF, b));
        }

        static (UsbHidPort, UsbManager, FirmwareUpgradeState) Device()
        {
            var port = new UsbHidPort();
            var manager = new UsbManager(port) { fuState = new FirmwareUpgradeState() };
            // The returned state is the manager's own instance, so tests can set and read it
            // directly.
            return (port, manager, manager.fuState);
        }

        /// <summary>
        /// A zero result moves each waiting state on; a nonzero result turns a verify wait into
        /// VERIFY_ERROR but leaves an erase wait unchanged, and Ack follows result == 0 in every
        /// case.
        /// </summary>
        [Theory]
        [InlineData(FUState.WAITERASE, 0x64, 0, FUState.PROGRAM)]
        [InlineData(FUState.WAITVERIFYERASE, 0x6E, 0, FUState.VERIFY)]
        [InlineData(FUState.WAITPROG, 0x65, 0, FUState.PROGRAM)]
        [InlineData(FUState.WAITVERIFY, 0x6F, 0, FUState.VERIFY)]
        [InlineData(FUState.WAITVERIFY, 0x6F, 1, FUState.VERIFY_ERROR)]
        [InlineData(FUState.WAITERASE, 0x64, 1, FUState.WAITERASE)]
        public void DeviceAnswersMoveTheUpgradeState(FUState before, byte command, byte result, FUState after)
        {
            var (port, manager, state) = Device();
            state.FuState = before;
            // A three-byte report: a leading 3, the command, and a result byte where 0 means
            // success.
            port.ReceiveReport(new byte[] { 3, command, result });
            Assert.Equal(after, state.FuState);
            Assert.Equal(result == 0, manager.Ack);
        }

        [Fact]
        public void TheBootloaderIsFoundAndTheStatusReplyPassedOn()
        {
            var (port, manager, state) = Device();
            object found = null;
            byte[] status = null;
            manager.OnSpecifiedDeviceFound += (s, e) => found = s;
            manager.OnStatusRecieved += data => status = data;
            // Attaching raises OnSpecifiedDeviceFound with the port itself as sender.
            port.Attach(1);
            Assert.Same(port, found);

            byte[] reply = new byte[64];
            reply[0] = 3;
            reply[1] = 0xF0;
            port.ReceiveReport(reply);
            // A 0xF0 reply reaches OnStatusRecieved as the very array that was received, not a
            // copy.
            Assert.Same(reply, status);
        }

        [Fact]
        public void TheTitlesVersionCarriesNoCommitId()
        {
            // FirmwareUpgradeView.buildAppTitle shows this ProductVersion in the title and the message captions.
            string location = typeof(UsbManager).Assembly.Location;
            // A '+' would mean build metadata appended after the version number.
            Assert.DoesNotContain("+", System.Diagnostics.FileVersionInfo.GetVersionInfo(location).ProductVersion);
        }
    }
}
