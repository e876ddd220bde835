/*
 * Holds display, grid, connection and column-visibility options that are saved and restored
 * through data-contract serialization. A new object takes its values from the constructor. A
 * restored one starts zeroed, gets a subset of defaults from the OnDeserializing callback, and
 * then has every stored member written over them. SerialPortAutoConnect and InterlockRefresh carry
 * no DataMember, so they are derived or fixed and never stored.
 */
using System.Runtime.Serialization;

namespace NorroVia.Models
{
    [DataContract]
    public class Options2Model
    {
         #region Get-Set
        [DataMember]
        public bool CreateGroupsFlag { get; set; }
        [DataMember]
        public bool LeftRightSymmetryFlag { get; set; }
        [DataMember]
        public ushort SoundSpeed { get; set; }
        /// <summary>
        /// Defaults for a new options object; the serializer skips this constructor, so restored
        /// objects get their defaults from SetDefaultsOnDeserializing instead.
        /// </summary>
        public Options2Model()
        {
            // Properties not listed here start as false, 0 or null. These include the *Visible
            // columns, the *Flag entries, OrderFlagsMask, BackgroundFileName and TcpReconnect.
            BackgroundImage = false;
            BackgroundOpacity = 100;
            LeftRightSymmetryFlag = false;
            CreateGroupsFlag = false;
            SoundSpeed = 344;
            RenderCacheFactor = 1;
            GridX = 80;
            GridY = 80;
            Hierarchy = false;
            SnapToGrid = true;
            ReadFromDevices = true;
            RegisterBeforeOnline = true;
            RegisterBeforeScan = true;
            DisableSerialPortAutoConnect = false;
            AutoIgnore = true;
        }

        [DataMember]
        public ushort GridX { get; set; }

        [DataMember]
        public ushort GridY { get; set; }

        [DataMember]
        public bool Hierarchy { get; set; }

        /// <summary>
        /// Runs before any stored member is read, so each assignment is only a default for data
        /// lacking that member, and members present in the data overwrite it. Members not assigned
        /// here, such as SoundSpeed, AutoIgnore, CreateGroupsFlag and LeftRightSymmetryFlag, stay 0
        /// or false when the data lacks them, unlike their constructor values.
        /// </summary>
        [OnDeserializing()]
        void SetDefaultsOnDeserializing(StreamingContext c)
        {
            // GridX and GridY are ushort, so the test matches only 0, the value a constructor-less
            // object holds at this point. The grid becomes 80 unless the data supplies another
            // value.
            if (GridX <= 0) { GridX = 80; }
            if (GridY <= 0) { GridY = 80; }
            // Set without a test: each is a fixed default that the stored member, if present,
            // replaces after this callback.
            Hierarchy = false;
            SnapToGrid = true;
            DisableSerialPortAutoConnect = false;
            ReadFromDevices = true;
            RegisterBeforeOnline = true;
            RegisterBeforeScan = true;
            BackgroundImage = false;
            BackgroundOpacity = 100;
        }

        [DataMember]
        public bool SnapToGrid { get; set; }

        [DataMember]
        public bool ReadFromDevices { get; set; }

        [DataMember]
        public bool RegisterBeforeScan { get; set; }

        [DataMember]
        public bool AutoSynchOnMatchGo { get; set; }

        [DataMember]
        public bool RegisterBeforeOnline { get; set; }

        [DataMember]
        public bool AutoIgnore { get; set; }

        [DataMember]
        public bool RenderOptimize { get; set; }

        [DataMember]
        public bool LowResKeepOrgSize { get; set; }

        [DataMember]
        public bool EvacMenuVisible { get; set; }

        /// <summary>
        /// Stored flag behind SerialPortAutoConnect. It is reset to false before reading, so
        /// auto-connect is on when the data lacks it.
        /// </summary>
        [DataMember]
        public bool DisableSerialPortAutoConnect { get; set; }

        /// <summary>
        /// The stored flag inverted, so there is one flag for both names.
        /// </summary>
        public bool SerialPortAutoConnect
        {
            // Not a data member: serialization keeps only DisableSerialPortAutoConnect, which this
            // getter and setter read and write.
            get { return !DisableSerialPortAutoConnect; }
            set { DisableSerialPortAutoConnect = !value; }
        }

        /// <summary>
        /// Always on, as Options2ViewModel shows it: status is not applied while commands wait.
        /// </summary>
        public bool InterlockRefresh { get { return true; } }
        


        /// <summary>
        /// Like BackgroundOpacity, this is put back to its constructor value by the deserializing
        /// callback and then replaced only by stored data.
        /// </summary>
        [DataMember]
        public bool BackgroundImage { get; set; }

        [DataMember]
        public string BackgroundFileName { get; set; }

        [DataMember]
        public int BackgroundOpacity { get; set; }
       
        


        [DataMember]
        public bool CntrVisible { get; set; }

        [DataMember]
        public bool LineVisible { get; set; }

        [DataMember]
        public bool IDVisible { get; set; }

        [DataMember]
        public bool GroupVisible { get; set; }

        [DataMember]
        public bool DelayVisible { get; set; }

        [DataMember]
        public bool GainVisible { get; set; }

        [DataMember]
        public bool PhaseVisible { get; set; }

        [DataMember]
        public bool SynchVisible { get; set; }

        [DataMember]
        public bool FwVisible { get; set; }

        [DataMember]
        public bool MatchVisible { get; set; }

        [DataMember]
        public bool IgnoreVisible { get; set; }

        [DataMember]
        public bool OverrideVisible { get; set; }

        [DataMember]
        public bool MuteVisible { get; set; }

        [DataMember]
        public bool SoloVisible { get; set; }

        [DataMember]
        public bool GroupMuteVisible { get; set; }

        [DataMember]
        public bool GroupSoloVisible { get; set; }

        [DataMember]
        public bool FaultVisible { get; set; }

        [DataMember]
        public bool MeterVisible { get; set; }

        [DataMember]
        public bool EqVisible { get; set; }

        [DataMember]
        public bool ClusterSizeVisible { get; set; }

        [DataMember]
        public bool HFCorrVisible { get; set; }

        [DataMember]
        public bool PresetVisible { get; set; }

        [DataMember]
        public bool BandLimitVisible { get; set; }

        [DataMember]
        public bool EvacErrorVisible { get; set; }

        [DataMember]
        public bool CardioidVisible { get; set; }

        [DataMember]
        public int OrderFlagsMask { get; set; }

        [DataMember]
        public bool ControllerFlag { get; set; }

        [DataMember]
        public bool LineFlag { get; set; }

        [DataMember]
        public bool GroupFlag { get; set; }

        [DataMember]
        public bool MatchedFlag { get; set; }

        [DataMember]
        public bool IgnoreFlag { get; set; }

        [DataMember]
        public bool BypOverrideFlag { get; set; }

        [DataMember]
        public bool CluseterSizeFlag { get; set; }

        [DataMember]
        public bool HFCorrFlag { get; set; }

        [DataMember]
        public bool PresetFlag { get; set; }

        [DataMember]
        public bool BandLimitFlag { get; set; }

        [DataMember]
        public bool EVACErrorFlag { get; set; }

        [DataMember]
        public bool CardioidFlag { get; set; }

        [DataMember]
        public bool TcpReconnect { get; set; }

        [DataMember]
        public bool TouchInterfaceEnabled { get; set; }

        [DataMember]
        public bool RenderCacheEnabled { get; set; }

        /// <summary>
        /// This is 1 for a new object; the deserializing callback leaves it alone, so restored data
        /// without this member yields 0.
        /// </summary>
        [DataMember]
        public double RenderCacheFactor { get; set; }
        #endregion
    }
}
