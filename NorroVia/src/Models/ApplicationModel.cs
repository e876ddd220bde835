/*
 * Defines the numeric command codes used with devices and routers, turns them into log labels, and
 * wraps single request/reply exchanges made through SubnetModel.OpenSession. Each helper either
 * fills a PDU itself or takes one the caller filled. It passes that PDU and a receive PDU to
 * OpenSession, then maps the returned integer to EApplicationReply or a raw int. Commands for a
 * device behind a router travel inside HOST_CMD_BRIDGE, which carries a five-byte header followed
 * by the payload. GetError reads a one-byte error reply, so helpers can report BUSY before they
 * parse any data.
 */
using System;
using NorroVia.Utils;
using System.Windows;

namespace NorroVia.Models
{
    public class ApplicationModel
    {
        #region command keys
        /// <summary>
        /// Device-level command codes. They go either directly in send.command, or at data[4] of a
        /// HOST_CMD_BRIDGE packet when a router forwards them. Constants without public are visible
        /// only inside this class.
        /// </summary>
        public const int CMD_GET_STATUS = 1;
        public const int CMD_SET_ID = 2;
        const int CMD_OPEN_RELE = 3;
        const int CMD_CLOSE_RELE = 4;
        const int CMD_RESET_TIMER_RELE = 5;
        public const int CMD_GET_IDENTITY = 6;
        public const int CMD_SET_VERBOSE_STATUS = 7;
        const int CMD_SET_RELE_WATCHDOG = 8;        // obsolete (new devices automatically use software watchdog)
        const int CMD_SAFE_MODE = 9;

        public const int CMD_SET_LOGIC_ID = 10;
        public const int CMD_GET_LOGIC_ID = 11;
        public const int CMD_SET_MULTICAST_ADDR = 12;

        public const int CMD_SET_MUTE = 16;                    //PERM
        public const int CMD_SET_MUTE_CHANNELS = 17;            
        const int CMD_SET_VOLUME = 18;                         //PERM
        public const int CMD_SET_PRESET = 19;                  //PERM                  

        const int CMD_SET_EQUALIZER_FILTER_DATA = 32;
        const int CMD_SET_CHANNEL_FILTER_DATA = 33;
        const int CMD_SET_COMPRESSOR_LIMITER_DATA = 34;

        /// <summary>
        /// Numeric values repeat across groups here. 9 and 10 are also CMD_SAFE_MODE and
        /// CMD_SET_LOGIC_ID, just as 51–62, 42 and 80 repeat below. C# switch labels must be
        /// distinct, so only one constant per value can be a case in CommandToString.
        /// </summary>
        public const int CMD_SET_MASTER_SLAVE = 9;
        public const int CMD_GET_MASTER_SLAVE = 10;

        public const int CMD_SAVE_PRESET = 20;

        public const int CMD_SET_LINK_CONFIG = 21;
        public const int CMD_GET_LINK_CONFIG = 22;

        public const int CMD_SET_PRESET_STARTUP = 23;
        public const int CMD_GET_PRESET_STARTUP = 24;

        public const int CMD_SET_LABEL = 25;

        public const int CMD_SAVE_SYSTEM_CONFIG = 27;               // used to be CMD_UPLOAD_SYSTEM
        public const int CMD_LOAD_SYSTEM_CONFIG = 28;               // used to be CMD_DOWNLOAD_SYSTEM

        public const int CMD_SET_PRESET_PARZIALI = 46;                 //PERM
        public const int CMD_SAVE_PRESET_PARZIALI = 47;

        // Nuovi comandi (sulla base AES16)
        public const int CMD_SET_EQ_BAND = 49;
        public const int CMD_SET_DIG_TRIM = 50;
        public const int CMD_SET_FADER_LEVEL = 51;
        public const int CMD_SET_NOISE_GATE = 52;
        public const int CMD_SET_DUCK_FILTER = 53;
        public const int CMD_SET_COMPRESSOR = 54;
        public const int CMD_SET_LIMITER = 55;
        public const int CMD_SET_AGC = 56;
        public const int CMD_SET_ALC = 57;
        public const int CMD_SET_OUT_DELAY = 58;
        public const int CMD_SET_MTX_LEVEL = 59;
        public const int CMD_SET_MASTER_ZN_LEVEL = 60;
        public const int CMD_SET_FORCEON_LVL = 61;
        public const int CMD_SET_FORCEOFF_LVL = 62;

        public const int CMD_SET_FORCE_ACTIVE = 64;
        public const int CMD_SET_BYPASS_FILT = 65;

        public const int CMD_SET_DUCK_EN = 66;
        public const int CMD_SET_PRIORITY = 67;
        public const int CMD_SET_NOM_ONOFF = 68;
        public const int CMD_SET_NOM_MAX = 69;

        public const int CMD_MTX_NODE_ONOFF = 70;
        public const int CMD_AMIX_ONOFF = 71;
        public const int CMD_SET_PHASE_INV = 72;
        public const int CMD_SET_PHANTOM = 73;
        public const int CMD_SET_MIC_LINE = 74;
        public const int CMD_SET_AUTOMIX_EN = 75;
        public const int CMD_SET_PATCHBAY = 76;
        public const int CMD_SET_CTRL_GROUP = 77;
        public const int CMD_SET_MUTE_GROUP = 78;
        public const int CMD_SET_FILTER_HEADER = 79;
        public const int CMD_SET_CONSOLE = 80;
        public const int CMD_RESET_MACHINE = 85;

        public const int CMD_GET_RC_STATUS = 0x60;  	// remote control request
        public const int CMD_GET_RC_SN = 0x61;      	// remote control request
        public const int CMD_SET_RC_MODE = 0x62;      	// remote control request
        public const int CMD_SET_RC_KEY_TOUCH = 0x63;      // remote control request
        public const int CMD_SET_RC_SCROLL_WHEEL_RC = 0x64;      // remote control request
        public const int CMD_SET_RC_DYNAMIC_TOUCH = 0x65;      // remote control request
        public const int CMD_SET_RC_ENABLE = 0x66;     
        
        public const int CMD_SET_RS485 = 0x67;      	// remote control request

        public const int CMD_SET_GPIN = 0x70;
        public const int CMD_SET_GPOUT = 0x71;

        const int CMD_SET_POWER_LIMITER_DATA = 35;
        public const int CMD_SET_USER_EQUALIZER_FILTER_DATA = 36;
        public const int CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA = 211;
        const int CMD_SET_AUXILIARY_FILTER_DATA = 37;
        const int CMD_SET_CARDIOID_FILTER_DATA = 38;
        const int CMD_SET_CARDIOID_FILTER = 39;
        const int CMD_SET_NOISE_GATE_DATA = 41;
        
        // firmware v 6.5
        public const int CMD_SET_EQ_FILTER_DATA_DESCR = 51;
        public const int CMD_GET_EQ_FILTER_DATA_DESCR = 52;
        
        // firmware v 6.7 
        public const int CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR = 53;
        public const int CMD_GET_CUSTOM_EQ_FILTER_DATA_DESCR = 54;
        public const int CMD_READ_LOG = 55;
        public const int CMD_ERASE_LOG = 56;
        public const int CMD_OVERRIDE_BYPASS = 57;

        // firmware v 6.8 
        public const int CMD_SET_DISPLAY = 58; 
        public const int CMD_SET_EVAC_DATA_DESCR = 59;
        public const int CMD_GET_EVAC_DATA_DESCR = 60;
        public const int CMD_SET_EVAC_ERR_SIG = 61;

        // firmware v 6.9
        public const int CMD_SET_FIR1 = 62; 

        public const int CMD_SAVE_USER_EQ = 42;
        public const int CMD_GET_CRC_USER_EQ = 43;
        /// <summary>
        /// Same value as CMD_SAVE_USER_EQ. That is why the single case for 42 in CommandToString is
        /// labelled "save user/custom eq".
        /// </summary>
        public const int CMD_SAVE_CUSTOM_EQ = 42;
        public const int CMD_GET_CRC_CUSTOM_EQ = 0xd5;
        const int CMD_FIRMWARE_REQUEST = 80;

        public const int CMD_RAW_INIT_STREAM = 0x84;
        public const int CMD_RAW_OPEN_STREAM = 0x85;
        public const int CMD_RAW_UPDATE_STREAM = 0x86;
        public const int CMD_RAW_CLOSE_STREAM = 0x87;
        public const int CMD_RAW_SYSTEM_RESET = 0x88;

        public const int CMD_SET_HARDWARE = 0x89;

        public const int CMD_RAW_UPLOAD_STREAM = 0x90;
               
        public const int CMD_GET_FEATURE_ADV_CAP = 0xe0;


        /// <summary>
        /// Router-level host command codes. They go in send.command when the router itself is
        /// addressed, and CommandToNBString names them. CMD_SEND_MULTICAST and CMD_READ_MULTICAST
        /// sit inside this numbering despite their prefix.
        /// </summary>
        public const int HOST_CMD_NULL = (0x00);
        public const int HOST_CMD_GET_NUM_NODES = (0x01);
        public const int HOST_CMD_GET_STATUS = (0x02);
        public const int HOST_CMD_REGISTER_NET = (0x03);
        public const int HOST_CMD_UNREGISTER_NET = (0x04);
        public const int HOST_CMD_GET_REGISTERING_STATUS = (0x05);
        public const int HOST_CMD_GET_UNREGISTERING_STATUS = (0x06);
        const int HOST_CMD_GET_FIRMWARE_VERSION = (0x07);
        public const int HOST_CMD_SYSTEM_RESTART = (0x08);
        public const int HOST_CMD_UDP_STREAM_SET = (0x09);
        public const int HOST_CMD_TCP_CLIENT_ALIVE = (0x0A);
        public const int HOST_CMD_SET_SYS_PARAMS = (0x0B);
        public const int HOST_CMD_GET_SYS_PARAMS = (0x0C);
        public const int CMD_SEND_MULTICAST = (0x0D);
        public const int CMD_READ_MULTICAST = (0x0E);
        public const int HOST_CMD_ROUTER_IDENTIFY = (0x0F);
        public const int HOST_CMD_SET_ROUTER_NAME = (0x10);
        public const int HOST_CMD_GET_ROUTER_NAME = (0x11);
        public const int HOST_CMD_EVAC_WRITE = (0x12);
        public const int HOST_CMD_EVAC_READ = (0x13);
        public const int HOST_CMD_EVAC_STORE = (0x14);
        public const int HOST_CMD_SET_UDP_BW = (0x15);
        public const int HOST_CMD_SET_SYSTEM_RESTART_RETRY = (0x16);
        public const int HOST_CMD_ROUTER_SET_LOG = (0x17);
        /// <summary>
        /// 0x100 does not fit in a byte, so the PDU command field must hold 16 bits.
        /// RouterGetIdentity casts it to UInt16 when assigning it.
        /// </summary>
        public const int HOST_CMD_BRIDGE = (0x100);

        /// <summary>
        /// Codes for router firmware upgrade and the update-table sequence; this class only
        /// declares them.
        /// </summary>
        public const int HOST_CMD_ROUTER_FIRMWARE_UPGRADE = (0xFA);
        public const int CMD_ERASE_UPDATE_TABLE = (0x80);
        public const int CMD_START_UPDATE = (0x81);
        public const int CMD_DATA_UPDATE = (0x82);
        public const int CMD_STOP_UPDATE = (0x83);

        public const int HOST_CMD_GET_USB_DIAG = 100;

        public const int BridgedCommandOffset = 3;

        /// <summary>
        /// Commands SubnetModel.OpenSession treats apart: the SET_ID reply comes from the address
        /// being assigned, and a raw system reset over RS232 is not logged as OK.
        /// </summary>
        public const ushort setId = CMD_SET_ID;
        public const ushort Reset = CMD_RAW_SYSTEM_RESET;
        #endregion

        #region enum
        /// <summary>
        /// ERROR, CONTINUE, OK and RS232_ERROR have the same numbers as the OpenSession results -1,
        /// 0, 1 and -4. The int-returning helpers therefore agree with this enum on those four
        /// values. BUSY is 2 here, while OpenSession reports busy as -2 in RouterGetStatus and
        /// RouterGenericCommand.
        /// </summary>
        public enum EApplicationReply
        {
            RS232_ERROR = -4,
            ERROR = -1,
            CONTINUE = 0,
            OK = 1,
            BUSY = 2,
            NOTIMPLEMENTED = 3,
            FORCE_STOP = 4
        }

        /// <summary>
        /// Values follow declaration order, 0 to 5: GE_ERR=0, NI_ERR2=1, BUSY_ERR=2, NI_ERR=3,
        /// I2C_ERR=4, NONE=5. GetError casts a reply byte straight to this enum, so reordering
        /// members changes how every reply is read.
        /// </summary>
        internal enum EErrorCode
        {
            GE_ERR,
            NI_ERR2,
            BUSY_ERR,
            NI_ERR,
            I2C_ERR,
            NONE
        }
        #endregion

        /// <summary>
        /// Builds a tab-prefixed label for device command logs. A code without a case falls back to
        /// its decimal value, so 85 gives "\t85". The switch compares the UInt16 argument with int
        /// constants, and each case value must be unique. Adding a case for a constant whose value
        /// is already listed will not compile.
        /// </summary>
        public static string CommandToString(UInt16 cmd)
        {
            string command = "";
            switch (cmd)
            {
                case CMD_GET_STATUS:
                    command = "get status";
                    break;
                case CMD_SAVE_USER_EQ:
                    command = "save user/custom eq";
                    break;
                case CMD_GET_CRC_USER_EQ:
                    command = "get user eq crc";
                    break;
                case CMD_SET_MUTE:
                    command = "set mute";
                    break;
                case CMD_SET_MUTE_CHANNELS:
                    command = "set mute channels";
                    break;
                case CMD_SET_VOLUME:
                    command = "set volume";
                    break;
                case CMD_SET_PRESET:
                    command = "set preset";
                    break;
                case CMD_SET_EQUALIZER_FILTER_DATA:
                    command = "set eq";
                    break;
                case CMD_SET_USER_EQUALIZER_FILTER_DATA:
                    command = "set user eq";
                    break;
                case CMD_GET_IDENTITY:
                    command = "get id";
                    break;
                case CMD_SET_VERBOSE_STATUS:
                    command = "set verbose";
                    break;
                case CMD_SET_LOGIC_ID:
                    command = "set logic id";
                    break;
                case CMD_GET_LOGIC_ID:
                    command = "get logic id";
                    break;
                case CMD_SET_MULTICAST_ADDR:
                    command = "set multicast addr";
                    break;
                case CMD_SEND_MULTICAST:
                    command = "send multicast";
                    break;
                case CMD_READ_MULTICAST:
                    command = "read multicast";
                    break;
                case CMD_GET_CRC_CUSTOM_EQ:
                    command = "get custom eq crc";
                    break;
                case CMD_RAW_CLOSE_STREAM:
                    command = "raw close stream";
                    break;
                case CMD_RAW_OPEN_STREAM:
                    command = "raw open stream";
                    break;
                case CMD_RAW_INIT_STREAM:
                    command = "raw init stream";
                    break;
                case CMD_RAW_UPDATE_STREAM:
                    command = "raw update stream";
                    break;
                case CMD_RAW_UPLOAD_STREAM:
                    command = "raw_upload_stream";
                    break;
                case CMD_RAW_SYSTEM_RESET:
                    command = "raw system reset";
                    break;
                // CMD_SET_EQ_FILTER_DATA_DESCR is 51, so any command 51 is logged as "set eq
                // filter", including CMD_SET_FADER_LEVEL.
                case CMD_SET_EQ_FILTER_DATA_DESCR:
                    command = "set eq filter";
                    break;
                case CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR:
                    command = "set custom eq filter";
                    break;
                case CMD_GET_EQ_FILTER_DATA_DESCR:
                    command = "get eq filter";
                    break;
                default:
                    command = cmd.ToString();
                    break;
            }
            // The leading tab is added to every label, including the numeric fallback.
            return "\t" + command;
        }

        /// <summary>
        /// Builds a tab-prefixed log label. When isForRs232 is true, only CMD_GET_STATUS gets a
        /// name and any other code becomes "rs232 cmd N". Otherwise host command names are used.
        /// The same number therefore reads differently per link: 1 gives "\trs232 getstatus" on
        /// RS232 and "\thost getnumnodes" otherwise.
        /// </summary>
        public static string CommandToNBString(UInt16 cmd, bool isForRs232 = false)
        {
            string command = "";
            if (isForRs232)
            {
                switch (cmd)
                {
                    case CMD_GET_STATUS:
                        command = "rs232 getstatus";
                        break;
                    default:
                        command = "rs232 cmd " + cmd.ToString();
                        break;
                }
            }
            else switch (cmd)
            {
                case HOST_CMD_NULL:
                    command = "host null cmd";
                    break;
                case HOST_CMD_GET_NUM_NODES:
                    command = "host getnumnodes";
                    break;
                case HOST_CMD_GET_STATUS:
                    command = "host getstatus";
                    break;
                case HOST_CMD_REGISTER_NET:
                    command = "host register net";
                    break;
                case HOST_CMD_UNREGISTER_NET:
                    command = "host unregister net";
                    break;
                case HOST_CMD_GET_REGISTERING_STATUS:
                    command = "host get registering status";
                    break;
                case HOST_CMD_GET_UNREGISTERING_STATUS:
                    command = "host get unregistering status";
                    break;
                case HOST_CMD_GET_FIRMWARE_VERSION:
                    command = "host get fw version";
                    break;
                case HOST_CMD_SYSTEM_RESTART:
                    command = "host restart";
                    break;
                case HOST_CMD_UDP_STREAM_SET:
                    command = "host udp streamset";
                    break;
                case HOST_CMD_TCP_CLIENT_ALIVE:
                    command = "host tcp alive";
                    break;
                case HOST_CMD_SET_SYS_PARAMS:
                    command = "host setsysparam";
                    break;
                case HOST_CMD_GET_SYS_PARAMS:
                    command = "host get sysparams";
                    break;
                case HOST_CMD_ROUTER_IDENTIFY:
                    command = "host identify";
                    break;
                case HOST_CMD_SET_ROUTER_NAME:
                    command = "host set name";
                    break;
                case HOST_CMD_GET_ROUTER_NAME:
                    command = "host get name";
                    break;
                case HOST_CMD_EVAC_WRITE:
                    command = "host evac write";
                    break;
                case HOST_CMD_EVAC_READ:
                    command = "host evac read";
                    break;
                case HOST_CMD_EVAC_STORE:
                    command = "host evac store";
                    break;
                case HOST_CMD_SET_UDP_BW:
                    command = "host set udp bw";
                    break;
                case CMD_SEND_MULTICAST:
                    command = "send multicast";
                    break;
                case CMD_READ_MULTICAST:
                    command = "read multicast";
                    break;
                // Host codes without a case, such as HOST_CMD_BRIDGE (0x100) or
                // HOST_CMD_SET_SYSTEM_RESTART_RETRY (0x16), are logged as decimal: "\t256",
                // "\t22".
                default:
                    command = cmd.ToString();
                    break;
            }
            return "\t" + command;
        }
               

        /// <summary>
        /// Sends an unbridged CMD_GET_STATUS with no payload over RS232, with a 500 ms timeout and
        /// logging off. rawData is replaced by the receive buffer only when OpenSession returns 1;
        /// on any other result the caller's array is left as it was. 0, -1 and -4 pass through
        /// unchanged, and every other code, such as -2 or -3, collapses to -1.
        /// </summary>
        public static int GetStatus(SubnetModel subnet, ref byte[] rawData, byte address)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 0;
            send.command = CMD_GET_STATUS;
            send.pcSendTimeout = 500;
            send.log = false;
            send.IsForRS232 = true;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    rawData = receive.data;
                    return 1;
                case -1:
                    return -1;
                case -4:
                    return -4;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Asks a device for its identity and loads it into model. Over RS232 the command goes to
        /// address directly. Otherwise a five-byte bridge header with no payload is built and
        /// send.address keeps whatever the caller set. The check flag picks a short quiet probe
        /// (500 ms, not logged) or the normal 2500 ms logged request. A BUSY_ERR reply returns BUSY
        /// before model is touched.
        /// </summary>
        public static EApplicationReply RouterGetIdentity(PDU send, PDU receive, SubnetModel subnet, byte address, byte subnetId, ref IdentityModel model, bool RS232com = false, bool check = false)
        {
            if (RS232com)
            {
                // when com is RS232 we, for some strange reason, don't ask the router
                // ane we fill non bridged command
                send.address = address;
                send.length = 0;
                send.command = CMD_GET_IDENTITY;
            }
            else
            {
                send.length = 5;
                send.command = (UInt16)ApplicationModel.HOST_CMD_BRIDGE;
                send.data[0] = subnetId;
                send.data[1] = address;
                send.data[2] = 20;
                send.data[3] = 0;
                send.data[4] = (byte)ApplicationModel.CMD_GET_IDENTITY;
            }
            if (check)
            {
                send.pcSendTimeout = 500;
                send.log = false;
            }
            else   // come originariamente
            {
                send.pcSendTimeout = 2500;
                send.log = true;
            }
            int byteOfs;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    // A bridged reply starts with the same five header bytes that were sent, so
                    // parsing begins at offset 5. An RS232 reply is parsed from offset 0.
                    byteOfs = 0;
                    if (!RS232com)
                    {    // salta i primi 5 byte della risposta (non necessario)
                        byteOfs = 5;
                    }
                    model.FromBuffer(receive.data, byteOfs);
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                // Results such as -2, -3 or -4 all become ERROR here; this helper never returns
                // FORCE_STOP or RS232_ERROR.
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Requests a subnet's status from the router with data[0] holding the subnet id. It uses a
        /// 2000 ms timeout and retry 0, which disables the PDU retry count. send.address is not
        /// assigned, so the caller must have set it. Unlike most helpers, the reply is not checked
        /// with GetError. OpenSession's -2 maps to BUSY and -3 to FORCE_STOP, and on success
        /// rawData points at the receive buffer.
        /// </summary>
        public static EApplicationReply RouterGetStatus(PDU send, PDU receive, SubnetModel subnet, ref byte[] rawData, byte address, byte _subnetId)
        {
            send.length = 1;
            send.command = HOST_CMD_GET_STATUS;
            send.pcSendTimeout = 2000;
            send.data[0] = _subnetId;
            send.retry = 0;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    rawData = receive.data;
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                case -2:
                    return EApplicationReply.BUSY;
                case -3:
                    return EApplicationReply.FORCE_STOP;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Only sends and interprets; the caller builds the whole restart PDU, including command,
        /// address and timeout. A one-byte BUSY_ERR reply gives BUSY, and any other reply counts as
        /// OK.
        /// </summary>
        public static EApplicationReply RouterRestart(PDU send, PDU receive, SubnetModel subnet, byte address)
        {
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Sends HOST_CMD_UNREGISTER_NET for one subnet id with a 30 s timeout. A BUSY_ERR reply
        /// gives BUSY, and other replies give OK without reading data. Progress is then read with
        /// RouterGetDeregisteringStatus.
        /// </summary>
        public static EApplicationReply RouterUnregister(SubnetModel subnet, byte address, byte _subnetId)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 1;
            send.command = HOST_CMD_UNREGISTER_NET;
            send.pcSendTimeout = 30000;
            send.data[0] = _subnetId;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Mirror of RouterUnregister with HOST_CMD_REGISTER_NET and the same 30 s timeout.
        /// Progress is then read with RouterGetRegisteringStatus.
        /// </summary>
        public static EApplicationReply RouterRegister(SubnetModel subnet, byte address, byte _subnetId)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 1;
            send.command = HOST_CMD_REGISTER_NET;
            send.pcSendTimeout = 30000;
            send.data[0] = _subnetId;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// The caller supplies the prepared request. On success, status is the little-endian word
        /// in data[0..1]: bytes 0x34, 0x12 give 0x1234. A BUSY_ERR reply returns first and leaves
        /// status unchanged.
        /// </summary>
        public static EApplicationReply RouterGetRegisteringStatus(PDU send, PDU receive, SubnetModel subnet, byte address, ref ushort status)
        {
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    status = (ushort)(receive.data[0] | (receive.data[1] << 8));
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Builds HOST_CMD_GET_UNREGISTERING_STATUS with a 1000 ms timeout. On success, status is
        /// read little-endian from data[0..1] with no GetError check. Here busy comes from an
        /// OpenSession result of positive 2, not from a reply error byte.
        /// </summary>
        public static EApplicationReply RouterGetDeregisteringStatus(SubnetModel subnet, byte address, ref ushort status)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 0;
            send.command = HOST_CMD_GET_UNREGISTERING_STATUS;
            send.pcSendTimeout = 1000;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    status = (ushort)(receive.data[0] | (receive.data[1] << 8));
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                case 2:
                    return EApplicationReply.BUSY;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Reads an error byte from a reply. For a bridged reply, the embedded payload must be
        /// exactly one byte, and it is read at EmbeddedDataIndex. For a direct reply, the whole PDU
        /// length must be 1, and data[0] is read. Any longer reply is NONE. Example: a direct reply
        /// of length 1 with data[0]=2 gives BUSY_ERR. A byte above 5 yields an unnamed enum value,
        /// which RouterBridge treats as OK.
        /// </summary>
        internal static EErrorCode GetError(PDU pdu)
        {
            if (pdu.command == HOST_CMD_BRIDGE)
            {
                if (pdu.EmbeddedLen == 1)
                    return (EErrorCode)pdu.data[pdu.EmbeddedDataIndex];
            }
            else return pdu.length == 1 ? (EErrorCode)pdu.data[0] : EErrorCode.NONE;
            return EErrorCode.NONE;
        }

        /// <summary>
        /// Uses the caller's PDU and overwrites only data[0] with the subnet id. On success, the
        /// node count is the single byte at data[2] of the reply. Results other than 0 and 1 become
        /// -1.
        /// </summary>
        public static int RouterGetNumNodes(PDU send, PDU receive, SubnetModel subnet, byte address, byte subnetId, ref byte numNodes)
        {
            send.data[0] = subnetId;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    numNodes = receive.data[2];
                    return 1;
                case -1:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Requests the router firmware version with a 2000 ms timeout and retry 3. The version is
        /// data[0] + (data[1] &lt;&lt; 8). Since the shifted byte never overlaps the low byte, this
        /// equals the OR form used elsewhere: bytes 0x05, 0x02 give 0x0205.
        /// </summary>
        public static EApplicationReply RouterGetFirmwareVersion(SubnetModel subnet, byte address, ref ushort version)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 0;
            send.command = HOST_CMD_GET_FIRMWARE_VERSION;
            send.pcSendTimeout = 2000;
            send.retry = 3;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }
                    version = (ushort)(receive.data[0] + (receive.data[1] << 8));
                    return EApplicationReply.OK;
                case -1:
                    return EApplicationReply.ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }

        /// <summary>
        /// Runs a caller-built PDU and maps only the outcome. A BUSY_ERR reply gives BUSY, and any
        /// other reply gives OK. Failures are written to the application log at DEBUG level, with
        /// the controller ID shown one-based. -2 is reported as BUSY, and every other non-zero,
        /// non-one code as ERROR.
        /// </summary>
        public static EApplicationReply RouterGenericCommand(SubnetModel subnet, PDU send, ref PDU receive, bool log = false)
        {
            int num = subnet.OpenSession(send, receive);
            switch (num)
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode err = GetError(receive);
                    if (err == EErrorCode.BUSY_ERR)
                    {
                        return EApplicationReply.BUSY;
                    }        
                    return EApplicationReply.OK;
                case -1:
                    ((App)System.Windows.Application.Current).Log.Log("(" + (subnet.ControllerVM.ID + 1) + ") RouterGenericCommand error " + num, KindStringPair.EKind.DEBUG);
                    return EApplicationReply.ERROR;
                case -2:
                    ((App)System.Windows.Application.Current).Log.Log("(" + (subnet.ControllerVM.ID + 1) + ") RouterGenericCommand busy " + num, KindStringPair.EKind.DEBUG);
                    return EApplicationReply.BUSY;
                default:
                    ((App)System.Windows.Application.Current).Log.Log("(" + (subnet.ControllerVM.ID + 1) + ") RouterGenericCommand error " + num, KindStringPair.EKind.DEBUG);
                    return EApplicationReply.ERROR;
            }
        }

        public static int TOT_GROUPS = 20;
        /// <summary>
        /// Forwards CMD_SET_MUTE through the router to slaveAddress. The payload is the first four
        /// bytes of muteState, so the array needs at least four elements. length 9 is the five
        /// header bytes plus those four. Returns 0 or 1 as OpenSession gave them, and -1 for every
        /// other result.
        /// </summary>
        public static int RouterSetMute(SubnetModel subnet, byte address, byte subnetId, byte slaveAddress, byte[] muteState)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 9;
            send.command = HOST_CMD_BRIDGE;
            send.data[0] = subnetId;
            send.data[1] = slaveAddress;
            send.data[2] = 20;
            send.data[3] = 0;
            send.data[4] = CMD_SET_MUTE;
            for (int i = 0; i < 4; i++) { send.data[5 + i] = muteState[i]; }
            send.pcSendTimeout = 1500;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case -1:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Bridged CMD_SET_PRESET carrying one preset byte after the header, so length is 5 + 1 =
        /// 6. Results map like RouterSetMute.
        /// </summary>
        public static int RouterSetPreset(SubnetModel subnet, byte routerAddress, byte subnetId, byte slaveAddress, byte preset)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = routerAddress;
            send.length = 6;
            send.command = HOST_CMD_BRIDGE;
            send.data[0] = subnetId;
            send.data[1] = slaveAddress;
            send.data[2] = 20;
            send.data[3] = 0;
            send.data[4] = CMD_SET_PRESET;
            send.data[5] = preset;
            send.pcSendTimeout = 1500;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case -1:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// The header fills data[0..4], and eq.ToBuffer writes from index 5 onward. length is fixed
        /// at 169, so 164 bytes after the header are sent regardless of how many ToBuffer writes.
        /// </summary>
        public static int RouterSetCustomEqualizer(SubnetModel subnet, byte address, byte subnetId, byte slaveAddress, CustomEqualizerModel eq)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 169;
            send.command = HOST_CMD_BRIDGE;
            send.data[0] = subnetId;
            send.data[1] = slaveAddress;
            send.data[2] = 20;
            send.data[3] = 0;
            send.data[4] = CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA;
            int index = 5;
            eq.ToBuffer(send.data, ref index);
            send.pcSendTimeout = 1500;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case -1:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Same layout as RouterSetCustomEqualizer with CMD_SET_USER_EQUALIZER_FILTER_DATA. The
        /// fixed length 173 sends 168 bytes after the header. The timeout is 35000 ms rather than
        /// 1500.
        /// </summary>
        public static int RouterSetUserEqualizer(SubnetModel subnet, byte address, byte subnetId, byte slaveAddress, EqualizerModel eq)
        {
            PDU send = new PDU();
            PDU receive = new PDU();

            send.address = address;
            send.length = 173;
            send.command = HOST_CMD_BRIDGE;
            send.data[0] = subnetId;
            send.data[1] = slaveAddress;
            send.data[2] = 20;
            send.data[3] = 0;
            send.data[4] = CMD_SET_USER_EQUALIZER_FILTER_DATA;
            int index = 5;
            eq.ToBuffer(send.data, ref index);
            send.pcSendTimeout = 35000;
            switch (subnet.OpenSession(send, receive))
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case -1:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Sends a caller-built bridge PDU and classifies the device's one-byte error reply. NI_ERR
        /// and NI_ERR2 give NOTIMPLEMENTED, GE_ERR gives ERROR and BUSY_ERR gives BUSY. I2C_ERR,
        /// NONE and any data reply give OK. From OpenSession, -4 becomes RS232_ERROR, and -2, -3
        /// and other codes become ERROR.
        /// </summary>
        public static EApplicationReply RouterBridge(SubnetModel subnet, PDU toBridge, PDU receive)
        {
            switch (subnet.OpenSession(toBridge, receive))
            {
                case 0:
                    return EApplicationReply.CONTINUE;
                case 1:
                    EErrorCode error = GetError(receive);
                    switch (error)
                    {
                        case EErrorCode.BUSY_ERR:
                            return EApplicationReply.BUSY;
                        case EErrorCode.NI_ERR2:
                        case EErrorCode.NI_ERR:
                            return EApplicationReply.NOTIMPLEMENTED;
                        case EErrorCode.GE_ERR:
                            return EApplicationReply.ERROR;
                        default:
                            return EApplicationReply.OK;
                    }
                case -1:
                    return EApplicationReply.ERROR;
                case -4:
                    return EApplicationReply.RS232_ERROR;
                default:
                    return EApplicationReply.ERROR;
            }
        }           
    }
}
