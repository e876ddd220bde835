/*
 * Holds one protocol data unit. It has a target address, a 16-bit command and a payload in a fixed
 * 255-byte buffer, of which only the first length bytes count. It also carries retry, timeout and
 * logging settings. ToEmbedded wraps a plain unit into a bridged form whose buffer starts with a
 * five-byte header (subnet, slave, a timeout byte, command high and low byte), followed by the
 * original payload. The Embedded properties read and write that header in place, and GetCommand
 * and CommandToString look through it when command equals ApplicationModel.HOST_CMD_BRIDGE.
 */
using System.ComponentModel;
using System.Timers;
using NorroVia.Models;

namespace NorroVia
{
    public class PDU
    {
        public PDU()
        {
            
            data = new byte[255];
        }
        public PDU(PDU _pdu)
        {
            // Copies only the first length bytes of the source payload; the rest of the new
            // 255-byte buffer stays zero.
            data = new byte[255];
            address = _pdu.address;
            command = _pdu.command;
            length = _pdu.length;
            log = _pdu.log;
            for (int i = 0; i < length; i++)
            {
                data[i] = _pdu.data[i];
            }
            retry = _pdu.retry;
            pcSendTimeout = _pdu.pcSendTimeout;
            UserDataLog = _pdu.UserDataLog;
            Description = _pdu.Description;

            ObjName = _pdu.ObjName;
        }
        public byte address = 1;
        public ushort _command;
        public ushort command {
            get
            {
                return _command;
            }
            set {
                _command = value;
            }
        }
        public byte length;
        public byte retry = 3;
        public bool log = true;
        public int pcSendTimeout=1600;
        public byte[] data;
        public bool IsForRS232;
        public PDU ToEmbedded()
        {
            // The header is data[0] subnet (0 here), data[1] slave taken from address, data[2]
            // left zero, data[3..4] command, and the payload from index 5. The new unit's own
            // command and address keep their defaults. Example: a 10-byte payload gives length 15.
            // For a length above 250 the sum wraps in the byte cast and the copy loop indexes past
            // the 255-byte buffer.
            PDU pdu = new PDU();
            pdu.EmbeddedCommand = command;
            pdu.EmbeddedTargetSlave = address;
            pdu.EmbeddedTargetSubnet = 0;
            pdu.length = (byte)(length + 2 + 3);
            pdu.log = log;
            for (int i = 0; i < length; i++)
            {
                pdu.data[EmbeddedDataIndex + i] = data[i];
            }
            pdu.Description = Description;
            pdu.ObjName = ObjName;
            return pdu;
        }
        public byte EmbeddedDataIndex { get { return (byte)5; } }
        /// <summary>
        /// Inverse of the length set in ToEmbedded: a length of 15 gives 10.
        /// </summary>
        public byte EmbeddedLen { get { return (byte)(length - 3 - 2); } }
        public byte EmbeddedTargetSubnet { get { return (byte)data[0]; } set { data[0] = value; } }
        public byte EmbeddedTargetSlave { get { return (byte)data[1]; } set { data[1] = value; } }
        public byte BridgedTimeout { get { return data[2]; } }
        /// <summary>
        /// Big-endian over data[3] and data[4], so 0x1234 is stored as 0x12 then 0x34 whatever the
        /// machine byte order is.
        /// </summary>
        public ushort EmbeddedCommand
        {
            get
            {
                // 명령이 16비트 이므로, 두 바이트를 잇는다.
                return (ushort)((data[3] << 8) | (data[4]));
            }
            set
            {
                // 16비트를 자른다.
                // 상위 8비트. 0xFF00 --> 0xFF, 0x00FF --> 0
                data[3] = (byte)((value & 0xFF00) >> 8);
                // 하위 8비트, 0x00FF
                data[4] = (byte)(value & 0x00FF); // 로컬엔디안이 리틀엔디안이다.. 무시하자
            }
        }

        public ushort GetCommand()
        {
            if (command == ApplicationModel.HOST_CMD_BRIDGE)
                return EmbeddedCommand;

            return command;
        }
        
        public string CommandToString()
        {
            if (Description != null)
                return Description;
            
            if (command == ApplicationModel.HOST_CMD_BRIDGE)
                return "bridged: "+ApplicationModel.CommandToString(EmbeddedCommand)+" (" + (EmbeddedTargetSubnet + 1).ToString() + "-"+EmbeddedTargetSlave.ToString() +") ";
            else if (command == 0xD)
                return "multicast: " + ApplicationModel.CommandToString(EmbeddedCommand);
            return "not bridged: " + ApplicationModel.CommandToNBString(command, IsForRS232);
        }
        string desc;
        public string Description
        {
            get { return desc; }
            // Stores the value with a leading tab, so reading it back and assigning it again adds
            // a second tab, and null becomes a single tab.
            set
            {
                if (value != desc)
                    desc = "\t"+value;
            }
        }

        string udLog;
        public string UserDataLog
        {
            get { return udLog; }
            set
            {
                if (value != udLog)
                    udLog = "\t" + value;
                    
            }
        }
        public string ObjName
        {
            get;
            set;
        }
    }
}
