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
            Assert.Equal(0x4B37, (ushort)SubnetModel.CrcCalc(data, 1, 9));
        }

        [Fact]
        public void OneByteRepliesAreErrorCodes()
        {
            var reply = new PDU { command = ApplicationModel.CMD_GET_STATUS, length = 1 };
            reply.data[0] = 2;
            Assert.Equal(ApplicationModel.EErrorCode.BUSY_ERR, ApplicationModel.GetError(reply));
            reply.length = 2;
            Assert.Equal(ApplicationModel.EErrorCode.NONE, ApplicationModel.GetError(reply));

            var bridged = new CommandModel();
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
    }
}
