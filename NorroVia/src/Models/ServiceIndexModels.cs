namespace NorroVia.Models
{
    /// <summary>
    /// Device service commands: the amplifier parameters go out as set hardware (0x89), the reset
    /// as raw system reset (0x88).
    /// </summary>
    public enum EServiceList : ushort
    {
        SYS_RESET = ApplicationModel.CMD_RAW_SYSTEM_RESET,
        SYS_AMP_PARAMETERS = ApplicationModel.CMD_SET_HARDWARE
    }

    /// <summary>
    /// The verbose status command (set verbose, 7) and its detail modality values.
    /// </summary>
    public class VerboseStatusModel
    {
        public enum EIndex : ushort { DetailModality = ApplicationModel.CMD_SET_VERBOSE_STATUS }

        public enum EDetailModality : byte { Off = 0 }
    }

    /// <summary>
    /// Payload lengths of the algorithm entries: the verbose status is one byte.
    /// </summary>
    public class AlgoEntryModel
    {
        public enum EIndex : byte { VerboseStatus = 1 }
    }

    public class PlusParApplicationProtocolModel
    {
        public class GenericIndexModel
        {
            /// <summary>
            /// Get eq filter descriptor (52).
            /// </summary>
            public const ushort EqParFilterVerbose = ApplicationModel.CMD_GET_EQ_FILTER_DATA_DESCR;
        }
    }

    /// <summary>
    /// Payload length of the set logic id command: the 16-bit id.
    /// </summary>
    public enum ECommandSource : byte { UIT_OUTPUT_NUM = 2 }

    public enum ECommand : ushort { LOGIC_ID = ApplicationModel.CMD_SET_LOGIC_ID }
}
