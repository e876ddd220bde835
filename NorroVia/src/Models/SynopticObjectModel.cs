/*
 * Describes one device placed on the synoptic: its position, its address by controller, line and
 * ID, its identity, its equalizer settings and runtime counters, and a bit mask of startup steps
 * still pending. Addresses come from the serialized project values unless a physical address has
 * been set internally. Any physical value other than 255 counts as set, and the Slave* getters
 * then return it instead. View, view-model and property-view types are resolved through
 * TypeDataSource from the brand and type ID in Identity, and ViewModelCreate builds the view model
 * on the WPF dispatcher thread. LogicIdSave sends the object's list position to the device through
 * its controller's command queue.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NorroVia.Commands;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System.Linq;


namespace NorroVia.Models
{
    [DataContract]
    public partial class SynopticObjectModel
    {
        /// <summary>
        /// Bit values that StartupAddFeature sets in the private startup mask and
        /// StartupResetFeature clears; startup counts as finished once every added bit has been
        /// cleared again.
        /// </summary>
        public const ushort STARTUP_FEATURE_LOGICID = 0x01;
        public const ushort STARTUP_FEATURE_EQDESC = 0x02;
        /// <summary>
        /// Uses the same bit as STARTUP_FEATURE_EQDESC, so adding or resetting either one sets or
        /// clears both.
        /// </summary>
        public const ushort STARTUP_FEATURE_CUSTOM_EQDESC = 0x02;
        public const ushort STARTUP_FEATURE_EXTENDED_STATE = 0x04;
        public const ushort STARTUP_FEATURE_CRC = 0x08;
        /// <summary>
        /// Same bit as STARTUP_FEATURE_CRC, with the same shared effect on the mask.
        /// </summary>
        public const ushort STARTUP_FEATURE_CUSTOM_CRC = 0x08;
        public const ushort STARTUP_FEATURE_ADV_CAP = 0x10;
        
        public enum EMatchStatus { NOT_MATCHED_PLUS, NOT_MATCHED_MINUS, NOT_MATCHED_DIFFERENT, MATCHED, NONE };

        // ------ static  -------
        public static byte CURRENT_MODEL_VERSION = 1;

        [DataMember]
        public double X { get; set; }
        [DataMember]
        public double Y { get; set; }

        /// <summary>
        /// Project-stored slave ID, read through SlaveID, which prefers physicalID when that has
        /// been set.
        /// </summary>
        [DataMember]
        protected byte ID;
        /// <summary>
        /// Returns physicalID unless it still holds the 255 "unset" value, otherwise the stored ID;
        /// the setter always writes the stored ID, never the physical one.
        /// </summary>
        public byte SlaveID
        {
            get
            {
                if(physicalID !=255)
                    return physicalID;
                return ID;
            }
            set { ID = value; }
        }
        [DataMember]
        protected byte ControllerID;
        /// <summary>
        /// Same physical-over-stored rule as SlaveID, using physicalControllerID.
        /// </summary>
        public byte SlaveControllerID
        {
            get
            {
                if (physicalControllerID != 255)
                    return physicalControllerID;
                return ControllerID;
            }
            set { ControllerID = value; }
        }
        
        [DataMember]
        public UInt16 LogicID { get; set; }
        [DataMember]
        protected byte Line;
        /// <summary>
        /// Same physical-over-stored rule as SlaveID, using physicalLine.
        /// </summary>
        public byte SlaveLine
        {
            get
            {
                if (physicalLine != 255)
                    return physicalLine;
                return Line;
            }
            set { Line = value; }
        }

        [DataMember]
        public IdentityModel Identity { get; set; }
        [DataMember]
        public int Group { get; set; }

        [DataMember]
        public int? CustomEqId { get; set; }

        [DataMember]
        public EqualizerModel Equalizer { get; set; }
        [DataMember]
        public CustomEqualizerModel CustomEqualizer { get; set; }

        [DataMember]
        public static byte Version { get; set; }

        public bool LowResEnable { get; set; }

        public bool GroupEnable { get; set; }

        public bool FuncEnable { get; set; }

        public bool MultiEnable { get; set; }

        public UInt32 nPowerOn { get; set; }
        public UInt32 nTimeOn { get; set; }
        public UInt32 nSignal { get; set; }
        public UInt32 nCompression { get; set; }
        public UInt32 nTimeSignal { get; set; }

        public Int16 UserEqCrc { get; set; }
        public Int16 UserEqCrcReq { get; set; }
        public Int16 UserEqCrcSaved { get; set; }
        public bool UserEqCrcSavedFlag { get; set; }

        public Int16 CustomEqCrc { get; set; }
        public Int16 CustomEqCrcReq { get; set; }
        public Int16 CustomEqCrcSaved { get; set; }
        public bool CustomEqCrcSavedFlag { get; set; }



        /// <summary>
        /// Both read through Identity, so they throw if Identity is null; the constructor always
        /// creates one.
        /// </summary>
        public UInt16 TypeID { get { return Identity.TypeID; } }
        public byte BrandID { get { return Identity.Brand; } }

        /// <summary>
        /// A default of 96000 that device models can override.
        /// </summary>
        public virtual double SamplingFreq { get { return 96000; } }


        /// <summary>
        /// Each read of these four properties runs a TypeDataSource lookup by BrandID and TypeID,
        /// which loads the registered assembly by path. The result is null when the brand/type pair
        /// isn't registered or when the assembly holds no type of the derived name.
        /// </summary>
        public virtual Type ViewModelType
        { 
            get
            {
                return TypeDataSource.GetDefaultViewModelType(this.BrandID, this.TypeID);
            }
        }
        public virtual Type ViewType
        { 
            get
            {
                return TypeDataSource.GetDefaultViewType(this.BrandID, this.TypeID);
            }
        }
        public virtual Type DetailViewType
        {
            get
            {
                return TypeDataSource.GetDefaultDetailViewType(this.BrandID, this.TypeID);
            }
        }
        public virtual Type PropertyViewType
        {
            get
            {
                return TypeDataSource.GetDefaultPropertyViewType(this.BrandID, this.TypeID);
            }
        }
        /// <summary>
        /// Null here, so only subclasses that override it add a second entry to
        /// TypeDataSource.MultiViewTypes.
        /// </summary>
        public virtual Type BasePropertyViewType
        {
            get
            {
                return null;
            }
        }

        public bool IsSub
        {
            get;
            set;
        }

        [DataMember]
        private EMatchStatus matched = EMatchStatus.NOT_MATCHED_MINUS;
        /// <summary>
        /// 255 means no physical address; any other value overrides the matching stored address in
        /// the Slave* getters and the Get* methods.
        /// </summary>
        internal byte physicalControllerID = 255;
        internal byte physicalID = 255;
        internal byte physicalLine = 255;

        /// <summary>
        /// Earliest time LogStartupStatus may log again. Deserialization skips field initializers,
        /// so on a loaded object this holds DateTime's default and the first call logs at once.
        /// </summary>
        DateTime logStartup = DateTime.Now;

        public SynopticObjectModel()
        {
            this.Identity = new IdentityModel();
            this.X = 0;
            this.Y = 0;
            this.LowResEnable = true;
            // Writes 255 to the stored ID through the setter; the physical fields are reset below,
            // so SlaveID reads 255 until an address is assigned.
            this.SlaveID = 0xff;
            this.SlaveControllerID = 0;
            this.GroupEnable = true;
            this.FuncEnable = true;
            this.MultiEnable = true;
            this.Group = 0;
            this.Signal = new AudioSignalModel();
            this.UserEqCrcSavedFlag = false;
            this.ComError = false;
            // 65535 marks "no value" for the logic ID and the three link IDs; Index also returns
            // it for an unlisted object.
            this.LogicID = 65535;
            this.Height = 0.3;
            this.PrevId = 65535;
            this.NextId = 65535;
            this.UniqueId = 65535;

            this.ResetPhysicalAddress();
        }

        [DataMember]
        public AudioSignalModel Signal { get; set; }

        public bool ForceError { get; set; }
        public bool? ComError { get; set; }

        [DataMember]
        public ObjRefModel Next { get; set; }
        [DataMember]
        public ObjRefModel Prev { get; set; }

        [DataMember]
        public UInt16 NextId { get; set; }
        [DataMember]
        public UInt16 PrevId { get; set; }
        [DataMember]
        public UInt16 UniqueId { get; set; }

        /// <summary>
        /// The data-contract serializer runs no constructors or field initializers, so this
        /// restores the 255 "unset" physical address before any member is read. The three link IDs
        /// are set to 65535 and keep that value whenever the stream lacks them.
        /// </summary>
        [OnDeserializing]
        private void SetValuesOnDeserializing(StreamingContext context)
        {
            this.NextId = 65535;
            this.PrevId = 65535;
            this.UniqueId = 65535;

            this.ResetPhysicalAddress();
        }

        // copy constructor
        public virtual void CopyFrom(SynopticObjectModel _mdl)
        {
            // Copies settings only; position, address, identity and the Next/Prev links of the
            // target stay as they were.
            this.Autopos = _mdl.Autopos;
            this.LogicID = _mdl.LogicID;
            this.Group = _mdl.Group;
            this.CustomEqId = _mdl.CustomEqId;

            // With group 0 the object gets its own new EqualizerModel(8, 8), filled from the
            // source's equalizer when the source has one. Any other group takes the Model of the
            // group view model that GroupDataSource.GetGroup returns, after passing it a copy of
            // the source's equalizer.
            if (this.Group == 0)
            {
                this.Equalizer = new EqualizerModel(8, 8);
                if (_mdl.Equalizer != null)
                    this.Equalizer.CopyFrom(_mdl.Equalizer);
            }
            else
            {
                EqualizerModel eq_cpy = new EqualizerModel(8, 8);
                eq_cpy.CopyFrom(_mdl.Equalizer);
                bool eqCopied;
                GroupViewModel gv = GroupDataSource.GetGroup(this.Group,  eq_cpy, out eqCopied);
                this.Equalizer = gv.Model;
            }

            // Same pattern for the custom equalizer: without CustomEqId the object keeps its own
            // copy, and with an ID the model comes from GetCustomEq for that ID, cast to
            // CustomEqualizerModel.
            if (!this.CustomEqId.HasValue)
            {
                this.CustomEqualizer = new CustomEqualizerModel(8, 8);
                if (_mdl.CustomEqualizer != null)
                    this.CustomEqualizer.CopyFrom(_mdl.CustomEqualizer);
            }
            else
            {
                CustomEqualizerModel eq_cpy = new CustomEqualizerModel(8, 8);
                eq_cpy.CopyFrom(_mdl.CustomEqualizer);
                bool eqCopied;
                CustomEqualizerViewModel gv = this.GetCustomEq(this.CustomEqId, eq_cpy, out eqCopied);
                this.CustomEqualizer = (CustomEqualizerModel)gv.Model;
            }
            
            // Signal is copied into the existing instance rather than replaced.
            this.Signal.CopyFrom(_mdl.Signal);
            this.ForceError = _mdl.ForceError;
        }


        public EMatchStatus Matched
        {
            get { return this.matched; }
            set { this.matched = value; }
        }

        /// <summary>
        /// Gives a 1-based position. Objects in SynopticDataSource.ObjList number from 1, objects
        /// only in RegisteredObjects continue after them, and anything else gets 65535. With 10
        /// objects in ObjList, the registered object at index 2 gets 2 + 1 + 10 = 13.
        /// </summary>
        public UInt16 Index
        {
            get 
            {
                int index;

                index = SynopticDataSource.ObjList.IndexOf(this);
                if (index >= 0)
                    return (ushort)(index + 1);
                
                index = SynopticDataSource.RegisteredObjects.IndexOf(this);
                if (index >= 0)
                    return (ushort)(index + 1 + SynopticDataSource.ObjList.Count);

                return (ushort)65535;
            }
        }


        public double Height { get; set; }

        /// <summary>
        /// True once every startup bit added by StartupAddFeature has been reset.
        /// </summary>
        internal bool IsStartupFinished()
        {
            return this.startup == 0;
        }

        /// <summary>
        /// Pending startup bits as uppercase hex without padding; for example, LOGICID and CRC
        /// pending (0x01 | 0x08) give "9".
        /// </summary>
        internal string StartupState
        {
            get { return this.startup.ToString("X"); }
        }
        public void StartupAddFeature(ushort feature)
        {
            this.startup |= feature;
        }
        public void StartupResetFeature(ushort feature)
        {
            // ~feature yields an int, so it is cast back to ushort before masking; bits that
            // aren't set stay cleared.
            this.startup &= (ushort)(~feature);
        }

        private delegate NorroVia.ViewModels.SynopticObjectViewModel ViewModelCreateDelegate(SynopticViewModel container);
        public virtual void OnStartup()
        {   }

        /// <summary>
        /// Off the UI thread, Dispatcher.Invoke runs this same method synchronously on the
        /// dispatcher thread. There CheckAccess succeeds and UIViewModelCreate does the work, while
        /// the caller blocks until the view model comes back.
        /// </summary>
        internal NorroVia.ViewModels.SynopticObjectViewModel ViewModelCreate(SynopticViewModel container = null)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                return this.UIViewModelCreate(container);
            
            return (NorroVia.ViewModels.SynopticObjectViewModel) Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ViewModelCreateDelegate(this.ViewModelCreate), container);
        }




        /// <summary>
        /// Instantiates ViewModelType with this model as the only constructor argument, so every
        /// registered view model needs such a constructor. Without a registered type, the base
        /// SynopticObjectViewModel is used. In both cases the container is attached before the view
        /// model is returned.
        /// </summary>
        internal NorroVia.ViewModels.SynopticObjectViewModel UIViewModelCreate(SynopticViewModel container)
        {
            if (this.ViewModelType != null)
            {
                object[] args = new object[1];
                args[0] = this;
                NorroVia.ViewModels.SynopticObjectViewModel vm = Activator.CreateInstance(this.ViewModelType, args) as NorroVia.ViewModels.SynopticObjectViewModel;
                vm.ContainerViewModel = container;
                return vm;
            }
            else
            {
                NorroVia.ViewModels.SynopticObjectViewModel vm = new ViewModels.SynopticObjectViewModel(this);
                vm.ContainerViewModel = container;
                return vm;
            }
        }

        /// <summary>
        /// Sets all three physical fields back to 255, so the Slave* getters fall back to the
        /// stored address.
        /// </summary>
        internal void ResetPhysicalAddress()
        {
            this.physicalControllerID = 255;
            this.physicalID = 255;
            this.physicalLine = 255;
        }

        public string GetStringId()
        {
            return (this.SlaveControllerID + 1).ToString() + "." + (this.SlaveLine + 1).ToString() + "." + this.SlaveID.ToString();
        }

        public string GetByProjectCoordinate()
        {
            return (this.ControllerID + 1).ToString() + "." + (this.Line + 1).ToString() + "." + this.ID.ToString();
        }

        /// <summary>
        /// Each returns the same value as the matching Slave* property, which already applies the
        /// physical override.
        /// </summary>
        internal byte GetLine()
        {
            if (this.physicalLine != 255)
                return this.physicalLine;
            return this.SlaveLine;
        }
        internal byte GetId()
        {
            if (this.physicalID != 255)
                return this.physicalID;
            return this.SlaveID;
        }
        internal byte GetControllerID()
        {
            if (this.physicalControllerID != 255)
                return this.physicalControllerID;
            return this.SlaveControllerID;
        }

        /// <summary>
        /// Reads true when either the serialized user flag or AutoIgnore is set. The setter changes
        /// only the user flag, so AutoIgnore alone can keep this true, and AutoIgnore itself isn't
        /// serialized.
        /// </summary>
        public bool Ignore
        {
            get { return this.ignore | this.AutoIgnore; }
            set { this.ignore = value; }
        }

        [DataMember]
        private bool ignore;

        public bool AutoIgnore { get; set; }

        public bool OverrideStatus { get; set; }

        public Byte ExtendedStatusErrorCount { get; set; }

        internal double ViewWidth { get; set; }
        internal double ViewHeight { get; set; }


        internal bool Autopos { get; set; }
        private ushort startup;
        DelegateCommand addCommand;

        /// <summary>
        /// Created on first read and then reused. Executing it asks the application's synoptic view
        /// model to create a plus object at this object's effective controller, line and ID.
        /// </summary>
        public ICommand AddCommand
        {
            get {
                if (this.addCommand == null)
                    this.addCommand = new DelegateCommand(this.AddMatchedPlus);
                
                return this.addCommand;
            }
        }

        void AddMatchedPlus()

        {
            (System.Windows.Application.Current as App).svm.PlusObjectCreate(this.SlaveControllerID , this.SlaveLine, this.SlaveID);

        }


        /// <summary>
        /// Stores Index as LogicID and sends its two bytes, in machine byte order, as a LOGIC_ID
        /// command on the queue of the controller at SlaveControllerID. It then checks that queue's
        /// Success flag and throws if the flag is false. The optional callback becomes the
        /// command's UserFunc, and this model is the command's target. The debug log names the
        /// stored project address, not the physical one.
        /// </summary>
        public void LogicIdSave(CommandModel.UserSessionDelegate callback=null)
        {
            this.LogicID = this.Index;

            byte[] payload = BitConverter.GetBytes(this.LogicID);

            CommandModel command = new CommandModel(
                this.SlaveLine, this.SlaveID, 
                (byte)ECommandSource.UIT_OUTPUT_NUM, 
                (ushort)ECommand.LOGIC_ID, 
                payload, 
                4, 
                0, 
                3, 
                1000,
                true, 
                this.Identity.Description + ": set logic id", null, null);
            command.IsGeneric = true;
            command.UserFunc = callback;
            command.TargetModel = this;
            (System.Windows.Application.Current as App).svm.GetController(this.SlaveControllerID).CommandQueue.Enqueue(command);

            if (!(System.Windows.Application.Current as App).svm.GetController(this.SlaveControllerID).CommandQueue.Success)
                throw new Exception("logic id not sent2");

            string msg = "savelogic id (mdl)" + this.LogicID.ToString() + " to:" +this.GetByProjectCoordinate();
            (System.Windows.Application.Current as App).Log.Log(msg, KindStringPair.EKind.DEBUG);
        }

        /// <summary>
        /// Defaults: no warning and an empty warning text.
        /// </summary>
        public virtual bool WarningCheck()
        {
            return false;
        }

        public virtual string GetWarningString()
        {
            return "";
        }


        /// <summary>
        /// Logs the pending startup mask at most once every five seconds. After each log the next
        /// allowed time moves 5 s ahead, and calls made before then do nothing.
        /// </summary>
        internal void LogStartupStatus()
        {
            DateTime time = DateTime.Now;
            if (time > this.logStartup)
            {
                string msg = "startup pending " + GetStringId() + ": " + this.StartupState; ;
                if (this.ForceError)
                    msg += " - (forced error device)";
                (System.Windows.Application.Current as App).Log.Log(msg, KindStringPair.EKind.DEBUG);
                this.logStartup = time.AddSeconds(5);
            }
        }

        /// <summary>
        /// By default, extended status is requested during startup; models can override this to
        /// skip it.
        /// </summary>
        public virtual bool NeedsExtendedStatusOnStartup()
        {
            return true;
        }
    }
}
