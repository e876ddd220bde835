/*
 * Wraps a PDU with the addressing and callback data needed to send one command, and converts it
 * between forms. A command bound for a slave behind a bridge is stored embedded: the PDU command
 * becomes HOST_CMD_BRIDGE, and data holds line, slave, timeout and the big-endian inner command,
 * followed by the payload from index 5. ToUnembedded unpacks that layout, ToUnicast rewraps it for
 * another line and slave, and ToMulticast rewraps it as a multicast request.
 */
using NorroVia.ViewModels;
using System;
using System.Collections.Generic;

namespace NorroVia.Models
{
    public class CommandModel
    {
        /// <summary>
        /// Data indexes of a multicast (command 13) request: [0, multicast address, 0, command
        /// high, command low, payload...], as ToMulticast builds it.
        /// </summary>
        public enum DatagramEnum { P, SUB, Controller, Counter, Cmd, Arg1, Arg2, Arg3, Arg4 }

        private bool multicastToUnicast;
        private PDU pdu;
        private byte subnetId;
        public delegate void UserSessionDelegate(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target);

        public SynopticObjectModel TargetModel{get; set;}
        public CommandModel.UserSessionDelegate UserFunc { get; set; }

        public bool ForceError { get; set; }
        /// <summary>
        /// The setter copies values into this eight-entry array rather than replacing it, so a
        /// longer source throws and a shorter one leaves the remaining entries as they were. The
        /// getter hands out the array itself.
        /// </summary>
        private uint[] multicastMask = new uint[8];
        public uint[] MulticastMask
        {
            set { value.CopyTo(multicastMask, 0); }
            get { return multicastMask; }
        }
        public DateTime MulticastTimeout { get; set; }
        public bool MulticastToUnicast
        {
            set { multicastToUnicast = value; }
            get { return multicastToUnicast; }
        }

        #region Deprecated BEGIN
        public ushort Command  
            { get { return pdu.command; } }
        public byte SubnetId 
            {get{return subnetId;}}
        public byte Target 
            { 
              get{return pdu.address;}
            }
        public ushort RouterFirmwareUpgradeCommand { get; set; }
        #endregion Deprecated END
        public bool IsGeneric { get; set; }
        public byte DataLen { get { return pdu.length; } }
        public byte[] Data { get { return pdu.data; } }
        public byte Param0 { get { return pdu.data[0];  } }
        public byte Param1 { get { return pdu.data[1]; } }
        public byte Param2 { get { return pdu.data[2]; } }
        public byte Param3 { get { return pdu.data[3]; } }
        public PDU Pdu
        {
            get{return pdu;}
        }
        //Embedded parameters
        public ushort EmbeddedCommand{get{return (ushort)(((UInt16)pdu.data[3])<<8|(UInt16)pdu.data[4]);}}
        /// <summary>
        /// These read the header written by Embed, for example inner command 0x1234 read back from
        /// data[3] = 0x12 and data[4] = 0x34.
        /// </summary>
        public byte EmbeddedSubnet{get{return pdu.data[0];}}
        public byte EmbeddedSlave{get{return pdu.data[1];}}
        public byte EmbeddedLen{get{return pdu.EmbeddedLen;}}
        public void EmbedTo(byte line, byte id)
        {
            pdu.data[0] = line;
            pdu.data[1] = id;
        }
        public void Embed(byte subnetid, byte slaveid, byte len, ushort cmd, byte[] data, byte timeout = 20, int offset = 0, byte retry = 3, int pcTimeout = 1600, bool log=true, string description = null, string userDataLog = null, string objName = null)
        {
            // cnt ends at 5 after the header, so the payload fills data[5] onwards and length
            // becomes len + 5. For len = 3 and offset = 2, source bytes 2 to 4 land at data[5..7]
            // and length is 8. The byte cast wraps for len above 250.
            int cnt = 0;
            pdu.data[cnt++] = subnetid;
            pdu.data[cnt++] = slaveid;
            pdu.data[cnt++] = timeout;
            //Embd cmd
            pdu.data[cnt++] = (byte)((cmd & 0xFF00) >> 8);
            pdu.data[cnt++] = (byte)(cmd & 0xFF);
            for (int i = 0;i<len;i++)
                pdu.data[cnt+i] = data[i+offset];
            pdu.command = ApplicationModel.HOST_CMD_BRIDGE;
            pdu.length = (byte)(len+cnt);
            pdu.retry = retry;
            pdu.log = log;
            pdu.pcSendTimeout = pcTimeout;
            pdu.Description = description;
            pdu.UserDataLog = userDataLog;
            pdu.ObjName = objName;
        }
        public CommandModel ToUnembedded()
        {
            // Takes the inner command, line and slave from the header and copies EmbeddedLen bytes
            // starting past the three header bytes and two command bytes. It keeps the callback,
            // timeouts, retry, logging and text, but not ForceError, TargetModel or the multicast
            // settings.
            CommandModel cmd = new CommandModel(EmbeddedCommand, EmbeddedSubnet, EmbeddedSlave, 0, 0, 0, 0, 0);
            cmd.Pdu.length = EmbeddedLen;
            cmd.UserFunc = UserFunc;
            cmd.pdu.pcSendTimeout = pdu.pcSendTimeout;
            cmd.pdu.retry = pdu.retry;
            cmd.pdu.log = pdu.log;
            for (int i = 0; i < cmd.DataLen; i++)
                cmd.Data[i] = Data[i+3+2];
            cmd.pdu.UserDataLog = pdu.UserDataLog;
            cmd.pdu.Description = pdu.Description;
            cmd.Pdu.ObjName = pdu.ObjName;
            return cmd;
        }
        public CommandModel ToUnicast(byte line, byte id)
        {
            // Line and slave come from the arguments, and the timeout byte is always 20. The inner
            // command bytes are copied, length is carried over unchanged, and that many bytes are
            // copied from index 5. Retry, log flag, callback and ObjName are not copied.
            byte ctdSendTime = 20;
            CommandModel embCmd = new CommandModel();
            embCmd.Pdu.command = ApplicationModel.HOST_CMD_BRIDGE;
            embCmd.pdu.data[0] = line;
            embCmd.pdu.data[1] = id;
            embCmd.pdu.data[2] = ctdSendTime;
            embCmd.pdu.data[3] = pdu.data[3];
            embCmd.pdu.data[4] = pdu.data[4];
            embCmd.pdu.length = pdu.length;
            for (int i = 0; i < embCmd.pdu.length; i++)
                embCmd.pdu.data[i + 5] = pdu.data[i + 5];
            embCmd.IsGeneric = IsGeneric;
            embCmd.pdu.UserDataLog = pdu.UserDataLog;
            embCmd.pdu.Description = pdu.Description;
            return embCmd;
        }
        public CommandModel ToMulticast(byte address)
        {
            CommandModel embCmd = new CommandModel();
            // Rewraps the payload for a broadcast to the given address, with data[0] and data[2]
            // cleared.
            embCmd.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
			embCmd.pdu.data[0] = 0x00;
			embCmd.pdu.data[1] = address;
			embCmd.pdu.data[2] = 0x00;
			embCmd.pdu.data[3] = pdu.data[3];
            embCmd.pdu.data[4] = pdu.data[4];
            // As in ToUnicast, length and the payload from index 5 are copied as they are. The
            // result is not embedded, since its command is CMD_SEND_MULTICAST.
            embCmd.pdu.length = pdu.length;
            for (int i = 0; i < embCmd.pdu.length; i++)
                embCmd.pdu.data[i + 5] = pdu.data[i + 5];
            embCmd.IsGeneric = IsGeneric;
            embCmd.pdu.UserDataLog = pdu.UserDataLog;
            embCmd.pdu.Description = pdu.Description;
            return embCmd;
        }
        /// <summary>
        /// Checks only the PDU command, so it is true after Embed or ToUnicast and false after
        /// ToMulticast or SetRouterFirmwareUpgrade.
        /// </summary>
        public bool IsEmbedded { get {return pdu.command == ApplicationModel.HOST_CMD_BRIDGE;}}
        /// <summary>
        /// Chains to the parameterless constructor for a fresh PDU, and Embed then overwrites its
        /// command, length, retry and timeouts. This overload defaults the device timeout to 4 and
        /// the PC timeout to 1000, while a direct Embed call defaults them to 20 and 1600.
        /// </summary>
        public CommandModel(byte subnetid, byte slaveid, byte len, ushort cmd, byte[] data, byte timeout = 4, int offset = 0, byte retry = 3, int pcTimeout = 1000, bool log=true, string description = null, string userDataLog = null, string objName = null)
            : this()
        {
            Embed(subnetid,slaveid,len,cmd,data,timeout,offset,retry,pcTimeout,log,description,userDataLog,objName);
        }
        /// <summary>
        /// Builds a plain command. The target goes to pdu.address, the subnet stays outside the PDU
        /// in subnetId, and the four parameters fill data[0..3] independently of _length.
        /// </summary>
        public CommandModel(ushort _cmd, byte _subnetId, byte _tg, byte _length, byte _param0 = 0, byte _param1 = 0, byte _param2 = 0, byte _param3 = 0, string description = null, string userDataLog = null, string objName = null)
        {
            UserFunc = null;
            this.IsGeneric = false;
            pdu = new PDU();
            pdu.command = _cmd;
            this.subnetId = _subnetId;
            pdu.address = _tg;
            pdu.length = _length;
            pdu.pcSendTimeout = 1000;
            pdu.data[0] = _param0;
            pdu.data[1] = _param1;
            pdu.data[2] = _param2;
            pdu.data[3] = _param3;
            pdu.Description = description;
            pdu.UserDataLog = userDataLog;
            pdu.ObjName = objName;
        }
        public CommandModel(PDU _pdu)
        {
            UserFunc = null;
            this.IsGeneric = false;
            pdu = new PDU(_pdu);

        }
        public CommandModel()
        {
            UserFunc = null;
            this.IsGeneric = false;
            pdu = new PDU();
            pdu.pcSendTimeout = 1000;
        }
        public CommandModel(byte line, byte id, CommandModel cmd)
        {
            this.pdu = new PDU(cmd.Pdu);
            this.IsGeneric = cmd.IsGeneric;
            this.subnetId = line;
        }
        /// <summary>
        /// MulticastMask is assigned through its copying setter, so the two commands do not share
        /// the mask array. RouterFirmwareUpgradeCommand and MulticastToUnicast are not copied.
        /// </summary>
        public CommandModel(CommandModel cmd)
        {
            this.pdu = new PDU(cmd.pdu);
            this.subnetId = cmd.SubnetId;
            this.UserFunc = cmd.UserFunc;
            this.ForceError = cmd.ForceError;
            this.IsGeneric = cmd.IsGeneric;
            this.MulticastMask = cmd.MulticastMask;
            this.MulticastTimeout = cmd.MulticastTimeout;
            this.TargetModel = cmd.TargetModel;
        }
        internal void SetRouterFirmwareUpgrade(ushort cmd)
        {
            // Afterwards Command returns HOST_CMD_ROUTER_FIRMWARE_UPGRADE and IsEmbedded is false.
            this.RouterFirmwareUpgradeCommand = cmd;
            // The real command is kept in RouterFirmwareUpgradeCommand.
            pdu.command = ApplicationModel.HOST_CMD_ROUTER_FIRMWARE_UPGRADE;
        }
    }
}
