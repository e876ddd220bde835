/*
 * Wraps a DBMSynopticObjectModel as a view model for an engine-driven synoptic object. It exposes
 * the model's engine state as change-notifying properties and turns boolean writes to up, down,
 * go-to and emergency into commands on the controller's command queue. The mode flags compare
 * EngineStatus with per-mode byte codes held in the *EngineStatus auto-properties, which start at
 * zero until assigned. Setting EngineStatus or EngineFaultDescriptor raises notifications for the
 * flags derived from them, so bound views re-read them. Movement goes out as CMD_ENGINE_MOVE with
 * a move type in the payload, while emergency and restore use their own codes with a zero payload.
 */
using System;
using System.Text;
using DBModels.Models;
using NorroVia.Models;
using System.Runtime.Serialization;


namespace DBModels.ViewModels
    {
    [DataContractAttribute]
    internal class DBMSynopticObjectViewModel : DBSynopticObjectViewModel
        {
        /// <summary>
        /// Command codes placed in each CommandModel. The move command carries a move type in its
        /// payload, and emergency and restore carry a four-byte zero.
        /// </summary>
        public const ushort CMD_ENGINE_MOVE = 0x50;
        public const ushort CMD_ENGINE_EMERGENCY = 0x51;
        public const ushort CMD_ENGINE_RESTORE = 0x52;

        /// <summary>
        /// Move types are written into the low bits of the move payload. GOTO also packs the target
        /// angle from bit 6 upward, as shown in launchEngineGoTo.
        /// </summary>
        public const byte ENGINE_MOVE_TYPE_STOP = 0;
        public const byte ENGINE_MOVE_TYPE_UP = 1;
        public const byte ENGINE_MOVE_TYPE_DOWN = 2;
        public const byte ENGINE_MOVE_TYPE_GOTO = 4;


        public const byte ENGINE_FAULT_STATUS_OK = 0;
        public const byte ENGINE_FAULT_STATUS_WARNING = 1;
        public const byte ENGINE_FAULT_STATUS_FAULT = 3;


        /// <summary>
        /// Descriptor codes read from EngineFaultDescriptor. Codes 2, 3 and 7 become warning flags,
        /// 1, 4, 5 and 6 have text in ErrorDescription, and 0 means no error.
        /// </summary>
        public const byte ENGINE_FAULT_DESCRIPTOR_NO_ERROR = 0;
        public const byte ENGINE_FAULT_DESCRIPTOR_COMMAND_NOT_SET = 1;
        public const byte ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_UP = 2;
        public const byte ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_DOWN = 3;
        public const byte ENGINE_FAULT_DESCRIPTOR_ANGLE_NOT_SET = 4;
        public const byte ENGINE_FAULT_DESCRIPTOR_ENGINE_NOT_ENABLE = 5;
        public const byte ENGINE_FAULT_DESCRIPTOR_OVER_CURRENT = 6;
        public const byte ENGINE_FAULT_DESCRIPTOR_LOCKED = 7;



        #region Constructors

        /// <summary>
        /// Mdl casts the base's synopticObject back to DBMSynopticObjectModel, so the model passed
        /// here must be of that type for every engine property to work.
        /// </summary>
        public DBMSynopticObjectViewModel(DBMSynopticObjectModel mdl)
            : base(mdl)
            {
            }

        #endregion

        #region Properties

        private DBMSynopticObjectModel Mdl
         {
            get
                {
                // Throws InvalidCastException if synopticObject holds another model type.
                return (DBMSynopticObjectModel)synopticObject;
                }
            }


        #endregion

        #region Virtual methods

        protected override void init()
            {
            base.init();
            // After base initialisation the engine is shown faulted with no warning. Each setter
            // raises a notification only if the model value actually changes.
            EngineFault = true;
            EngineWarning = false;
            }

        #endregion

        #region Methods
        /// <summary>
        /// These manage* methods only forward to the matching launch* method. The property setters
        /// call them, not the launch* methods directly.
        /// </summary>
        protected void manageEngineStop()
            {
            launchEngineStop();
            }


        private void manageEngineUp()
            {
            launchEngineUp();
            }

        private void manageEngineDown()
            {
            launchEngineDown();
            }

        protected void manageEngineGoTo()
            {
            launchEngineGoTo();
            }

        protected void manageEngineRestore()
            {
            launchEngineRestore();
            }


        /// <summary>
        /// Public and virtual, so a derived class can replace the emergency action. The
        /// EngineEmergency setter routes through this method.
        /// </summary>
        public virtual void ManageEngineEmergency()
            {
            launchEngineEmergency();
            }

        private void launchEngineRestore()
            {
            // A four-byte zero int as payload, matching the length argument 4 passed to
            // CommandModel.
            byte[] value = BitConverter.GetBytes((int)0);
            // Built like the other commands, but the third argument is 0 here, whereas the move
            // commands pass 2. The text label and the model's identity description go along with
            // it.
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 0, CMD_ENGINE_RESTORE, value, 4, 0, 3, 1000, true, "restore engine", null, Mdl.Identity.Description), false, false);

            }

        private void launchEngineEmergency()
            {
            byte[] value = BitConverter.GetBytes((int)0);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 0, CMD_ENGINE_EMERGENCY, value, 4, 0, 3, 1000, true, "engine emergency", null, Mdl.Identity.Description), false, false);
            }


        private void launchEngineStop()
            {
            // GetBytes on an Int16 returns two bytes in the machine's byte order, here holding the
            // stop move type 0.
            byte[] value = BitConverter.GetBytes((Int16)ENGINE_MOVE_TYPE_STOP);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, (byte)2, CMD_ENGINE_MOVE, value, 4, 0, 3, 1000, true, "stop engine move", null, Mdl.Identity.Description), false, false);
            }

        private void launchEngineUp()
            {
            byte[] value = BitConverter.GetBytes((Int16)ENGINE_MOVE_TYPE_UP);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, (byte)2, CMD_ENGINE_MOVE, value, 4, 0, 3, 1000, true, "up engine move", null, Mdl.Identity.Description), false, false);
            }

        private void launchEngineDown()
            {
            byte[] value = BitConverter.GetBytes((Int16)ENGINE_MOVE_TYPE_DOWN);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, (byte)2, CMD_ENGINE_MOVE, value, 4, 0, 3, 1000, true, "down engine move", null, Mdl.Identity.Description), false, false);
            }

        private void launchEngineGoTo()
            {
            int param = ENGINE_MOVE_TYPE_GOTO;
            // Shift binds tighter than OR, so the angle in tenths is shifted by 6 and then
            // combined with type 4. For example, GoToAngle 12.5 gives 125, and 125 << 6 = 8000, so
            // the result is 8000 | 4 = 8004. Convert.ToInt32 rounds to the nearest integer, with
            // ties going to even.
            param = param | Convert.ToInt32(GoToAngle * 10) << 6;
            // Unlike the other moves, the payload here is a full four-byte int, so the packed
            // angle is kept.
            byte[] value = BitConverter.GetBytes(param);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, (byte)2, CMD_ENGINE_MOVE, value, 4, 0, 3, 1000, true, "goto engine move", null, Mdl.Identity.Description), false, false);

            }

        #endregion

        #region ViewModel Proxy

        /// <summary>
        /// Backs the EngineGoTo getter, so go-to state is stored directly and not derived from
        /// EngineStatus. This class only reads it.
        /// </summary>
        public virtual bool? EngineStatusGoTo
            {
            get;
            set;
            }
        /// <summary>
        /// These are byte codes that EngineStatus is compared with to decide which mode flag reads
        /// true. They stay zero until assigned.
        /// </summary>
        public virtual byte GoToUpEngineStatus
            {
            get;
            set;
            }

        public virtual byte GoToDownEngineStatus
            {
            get;
            set;
            }
        public virtual byte HaltEngineStatus
            {
            get;
            set;
            }

        public virtual byte DownEngineStatus
            {
            get;
            set;
            }

        public virtual byte UpEngineStatus
            {
            get;
            set;
            }

        public virtual byte EmergencyEngineStatus
            {
            get;
            set;
            }



        public virtual bool? EngineGoTo
            {
            get
                {
                return EngineStatusGoTo;
                }
            set
                {
                // Acts only when the requested value differs from the current one. A null request
                // matches neither branch, so nothing is queued.
                if (EngineGoTo != value)
                    {
                    if (value == false)
                        {
                        manageEngineStop();
                        }
                    else if (value == true)
                        {
                        // When the engine is not already halted, a stop is queued first. The go-to
                        // command follows unless the engine is in emergency, in which case only
                        // the stop is queued.
                        if (EngineStatus != HaltEngineStatus)
                            manageEngineStop();
                        if (EngineStatus != EmergencyEngineStatus)
                            manageEngineGoTo();
                        }
                    }

                }
            }

        public bool? EngineUp
            {
            get
                {
                // The comparison gives true or false, never null, even though the type is
                // nullable.
                return EngineStatus == UpEngineStatus;
                }
            set
                {
                // Same sequence as EngineGoTo: false queues a stop, while true queues a stop
                // unless halted and then an up move unless in emergency.
                if (EngineUp != value)
                    {
                    if (value == false)
                        {
                        manageEngineStop();
                        }
                    else if (value == true)
                        {
                        if (EngineStatus != HaltEngineStatus)
                            manageEngineStop();
                        if (EngineStatus != EmergencyEngineStatus)
                            manageEngineUp();
                        }
                    }
                }


            }

        public bool? EngineDown
            {
            get
                {
                return EngineStatus == DownEngineStatus;
                }
            set
                {
                // Same sequence as EngineUp, but ending with a down move.
                if (EngineDown != value)
                    {
                    if (value == false)
                        {
                        manageEngineStop();
                        }
                    else if (value == true)
                        {
                        if (EngineStatus != HaltEngineStatus)
                            manageEngineStop();
                        if (EngineStatus != EmergencyEngineStatus)
                            manageEngineDown();
                        }
                    }
                }
            }

        public bool? EngineHalt
            {
            get
                {
                return EngineStatus == HaltEngineStatus;
                }
            // Writes are ignored. Halt is only ever reflected from EngineStatus, and stopping is
            // requested by clearing a movement flag.
            set
                {
                }
            }



        public virtual bool? EngineEmergency
            {
            get
                {
                return EngineStatus == EmergencyEngineStatus;
                }
            set
                {
                // False queues a restore and true queues an emergency through the overridable
                // method. A null value or an unchanged value queues nothing.
                if (EngineEmergency != value)
                    {
                    if (value == false)
                        {
                        manageEngineRestore();
                        }
                    else if (value == true)
                        {
                        ManageEngineEmergency();
                        }
                    }
                }

            }







        public bool EngineFault
            {
            get
                {
                return Mdl.EngineFault;
                }
            set
                {
                // Only the "EngineFault" notification is raised here. The Fault override adds
                // "Fault" when it goes through this setter.
                if (value != Mdl.EngineFault)
                    {
                    Mdl.EngineFault = value;
                    OnPropertyChanged("EngineFault");
                    }
                }
            }

        public bool EngineWarning
            {
            get
                {
                return Mdl.EngineWarning;
                }
            set
                {
                if (value != Mdl.EngineWarning)
                    {
                    Mdl.EngineWarning = value;
                    OnPropertyChanged("EngineWarning");
                    }
                }
            }


        public double GoToAngle
            {
            get
                {
                return Mdl.GoToAngle;
                }
            set
                {
                if (value != Mdl.GoToAngle)
                    {
                    Mdl.GoToAngle = value;
                    OnPropertyChanged("GoToAngle");
                    }
                }
            }

        public virtual byte EngineStatus
            {
            get
                {
                return Mdl.EngineStatus;
                }
            set
                {
                // Raises notifications for the four derived mode flags so views re-evaluate them
                // after a status change.
                if (value != Mdl.EngineStatus)
                    {
                    Mdl.EngineStatus = value;


                    OnPropertyChanged("EngineUp");
                    OnPropertyChanged("EngineDown");
                    OnPropertyChanged("EngineGoTo");
                    OnPropertyChanged("EngineEmergency");
                    }
                }
            }

        public bool EngineEnable
            {
            get
                {
                return Mdl.EngineEnable;

                }
            set
                {
                if (value != Mdl.EngineEnable)
                    {
                    Mdl.EngineEnable = value;

                    OnPropertyChanged("EngineEnable");
                    }
                }


            }


        public byte EngineFaultStatus
            {
            get
                {
                return Mdl.EngineFaultStatus;
                }
            set
                {
                if (value != Mdl.EngineFaultStatus)
                    {
                    Mdl.EngineFaultStatus = value;
                    OnPropertyChanged("EngineFaultStatus");
                    }
                }
            }

        public virtual byte EngineFaultDescriptor
            {
            get
                {
                return Mdl.EngineFaultDescriptor;
                }
            set
                {
                if (value != Mdl.EngineFaultDescriptor)
                    {
                    Mdl.EngineFaultDescriptor = value;

                    // Raises notifications for the warning flags and EngineError, all of which are
                    // derived from the descriptor.
                    OnPropertyChanged("EngineWarning_LimitSwitchUp");
                    OnPropertyChanged("EngineWarning_LimitSwitchDown");
                    OnPropertyChanged("EngineWarning_Locked");
                    OnPropertyChanged("EngineError");
                    }
                }
            }


        public bool? EngineWarning_LimitSwitchUp
            {
            get
                {
                return EngineFaultDescriptor == ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_UP;
                }
            }
        public bool? EngineWarning_LimitSwitchDown
            {
            get
                {
                return EngineFaultDescriptor == ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_DOWN;
                }
            }

        public bool? EngineWarning_Locked
            {
            get
                {
                return EngineFaultDescriptor == ENGINE_FAULT_DESCRIPTOR_LOCKED;
                }
            }

        public bool? EngineError
            {
            get
                {
                // True for any descriptor other than 0, 2, 3 or 7. For example, 6 gives true and
                // "Engine over current", while 2 gives null rather than false. Both branches raise
                // the ErrorDescription notification on every read.
                if (EngineFaultDescriptor != ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_UP &&
                        EngineFaultDescriptor != ENGINE_FAULT_DESCRIPTOR_LIMIT_SWITCH_DOWN &&
                        EngineFaultDescriptor != ENGINE_FAULT_DESCRIPTOR_LOCKED &&
                        EngineFaultDescriptor != ENGINE_FAULT_DESCRIPTOR_NO_ERROR)
                    {
                    OnPropertyChanged("ErrorDescription");
                    return true;
                    }
                else
                    {
                    OnPropertyChanged("ErrorDescription");
                    return null;
                    }

                }
            }

        public string ErrorDescription
            {
            get
                {
                // Descriptors without a case give an empty string. These are 0, 2, 3 and 7, and
                // also any other code such as 9, which EngineError still reports as true.
                string errorDescription = "";
                switch (EngineFaultDescriptor)
                    {
                    case ENGINE_FAULT_DESCRIPTOR_COMMAND_NOT_SET:
                        errorDescription = "Command not set";
                        break;
                    case ENGINE_FAULT_DESCRIPTOR_ANGLE_NOT_SET:
                        errorDescription = "Angle not set";
                        break;
                    case ENGINE_FAULT_DESCRIPTOR_ENGINE_NOT_ENABLE:
                        errorDescription = "Engine not enable";
                        break;
                    case ENGINE_FAULT_DESCRIPTOR_OVER_CURRENT:
                        errorDescription = "Engine over current";
                        break;
                    }

                return errorDescription;

                }
            }

        /// <summary>
        /// Maps the base class's Fault onto EngineFault. Setting a new value raises both
        /// "EngineFault" and "Fault".
        /// </summary>
        public override bool Fault
            {
            get
                {
                return EngineFault;
                }
            set
                {
                if (value != EngineFault)
                    {
                    EngineFault = value;
                    OnPropertyChanged("Fault");
                    }
                }
            }

        #endregion
        }
    }
