/*
 * Holds one communication command as a record for display. The constructor fixes the command code,
 * line, slave, controller ID, time stamp and descriptive text, while Flags can change later and
 * raises a property change notification through ViewModelBase so bound views refresh.
 */
using NorroVia.ViewModels;
using System;
using System.Linq;

namespace NorroVia.Models 
{
    public class CommCommandModel : ViewModelBase
    {
        //model data
        private ushort command;
        private byte subnet;
        private byte slave;
        private CommCommandModel.EFlags flags;
        private short crc;
        private byte cid;	//controller ID
        private string timeStamp;
        private bool bridged;//send message on line 0 (no mods)
        /// <summary>
        /// Being public, this can be replaced after construction, and any non-null value overrides
        /// the text CmdDesc derives.
        /// </summary>
        public string cmdDesc;
        public string Info { get; set; } //information comming from the additional unencypted command
        public string SlaveName { get; set; }//Name of slave related to this command
        /// <summary>
        /// The numeric values are explicit, so reordering members keeps each status at its number.
        /// </summary>
        public enum EFlags
        {
            IDLE        = 0,
            WRONG_CMD   = 1,
            WRONG_LINE  = 2,
            WRONG_SLAVE = 3,
            OK          = 4, 
            NULL_CVM    = 5,
            TIMEOUT		= 6,
            BUSY		= 7,
        }

        public EFlags Flags
        {
            get { return flags; }
            set { flags = value; OnPropertyChanged("Flags");  }
        }

        public ushort Cmd
        {
            get { return command; }
        }
        public string CmdDesc
        {
            get
            {
                // A non-null description takes precedence. Otherwise the text comes from the
                // command code: bridged commands go through CommandToString and all others through
                // CommandToNBString.
                if (cmdDesc != null) return cmdDesc;
                if (bridged)
                    return ApplicationModel.CommandToString(command);
                else
                    return ApplicationModel.CommandToNBString(command);
            }
        }
        public byte Line
        {
            get { return subnet; }
        }
        public byte Slave
        {
            get { return slave; }
        }
        public short Crc
        {
            get { return crc; }
        }
        public byte ControllerID
        {
            get { return cid; }
        }
        public string TimeStamp
        {
            get { return timeStamp; }
        }
        public CommCommandModel(ushort _cmd, byte _line, byte _slave, EFlags _flags, byte _cid, string _ts, bool _bridged, string _cmdDesc, string _info, string _objname            
            )
        {
            this.command = _cmd;
            this.subnet = _line;
            this.slave = _slave;
            // Assigning through Flags rather than the field raises the change notification even
            // during construction.
            this.Flags = _flags;
            this.cid = _cid;
            this.timeStamp = _ts;
            this.bridged = _bridged;
            this.cmdDesc = _cmdDesc;
            this.Info = _info;
            this.SlaveName = _objname;
        }
    }
}
