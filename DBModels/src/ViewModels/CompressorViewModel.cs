/*
 * Holds one channel's compressor settings in a CompressorModel, shows them as bindable properties
 * for sliders and a transfer-curve graph, and turns them into device commands. Most setters follow
 * one path: range check where one applies, store in the model, update the graph for curve
 * parameters, raise change notification and, unless DisableSend is set, call CmpSend. CmpSend
 * enqueues a gain-table command and then a descriptor command on the owning synoptic object's
 * controller. Edits made on the graph come back through graphVm_PropertyChanged into the same
 * setters. CopyFrom and LoadValuesFromDescriptors raise DisableSend around their setter calls so
 * each changed setting does not enqueue its own commands, and presets are saved and loaded as
 * JSON.
 */
namespace DBModels.ViewModels
{
    using DBModels.Interfaces;
    using DBModels.Models;
    using DBModels.Utils;
    using Microsoft.Win32;
    using NorroVia;
    using NorroVia.Commands;
    using NorroVia.Models;
    using NorroVia.ViewModels;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Within this class only mdl is marked DataMember, so data-contract serialization here carries
    /// the settings model and none of the graph, command or identity fields.
    /// </summary>
    [DataContractAttribute]
    public class CompressorViewModel : AudioTool, IAudioTool
    {
        public const String THRESHOLD_1_CAPTION = "Threshold";
        public const String THRESHOLD_2_CAPTION = "Threshold 2";
        public const String RATIO_1_CAPTION = "Ratio";
        public const String RATIO_2_CAPTION = "Ratio 2";
        public const String ATTACK_TIME_CAPTION = "Attack Time";
        public const string RELEASE_TIME_CAPTION = "Release Time";
        public const string HOLD_TIME_CAPTION = "Hold Time";
        public const string POSTGAIN_CAPTION = "Makeup Gain";

        public const string RATIO_1_SHORT_CAPTION = "R";
        public const string RATIO_2_SHORT_CAPTION = "R2";
        public const string THRESHOLD_1_SHORT_CAPTION = "T";
        public const string THRESHOLD_2_SHORT_CAPTION = "T2";

        public const String DBU_LABEL = "dBu";
        /// <summary>
        /// These minimum, maximum, large-change and tick values give each setting's range. The
        /// setters clamp attack, release, hold and both ratios to the minimums and maximums;
        /// thresholds and makeup gain are stored without clamping.
        /// </summary>
        public const float ATTACK_TIME_MINIMUM_VALUE = 1f;
        public const float ATTACK_TIME_MAXIMUM_VALUE = 200f;
        public const float ATTACK_TIME_LARGECHANGE_VALUE = 20F;
        /// <summary>
        /// Besides spacing ticks, this value of 10 is the scale factor for the attack, release and
        /// hold descriptors in both directions: 12.5 is sent as 125 and 125 is read back as 12.5.
        /// </summary>
        public const float ATTACK_TIME_TICKFREQUENCY_VALUE = 10f;
        public const float RELEASE_TIME_MINIMUM_VALUE = 1F;
        public const float RELEASE_TIME_MAXIMUM_VALUE = 1000f;
        public const float RELEASE_TIME_LARGECHANGE_VALUE = 100;
        public const float RELEASE_TIME_TICKFREQUENCY_VALUE = 100;
        public const float HOLD_TIME_MINIMUM_VALUE = 0F;
        public const float HOLD_TIME_MAXIMUM_VALUE = 1000f;
        public const float HOLD_TIME_LARGECHANGE_VALUE = 100;
        public const float HOLD_TIME_TICKFREQUENCY_VALUE = 100;
        public const float THRESHOLD_MINIMUM_VALUE = -72f;
        public const float THRESHOLD_MAXIMUM_VALUE = 30f;
        public const float THRESHOLD_LARGECHANGE_VALUE = 6f;
        /// <summary>
        /// Half of this value, 3 dB, is the spacing of the gain table written by
        /// calculatePointGains.
        /// </summary>
        public const float THRESHOLD_TICKFREQUENCY_VALUE = 6f;
        public const float RATIO_MINIMUM_VALUE = 1f;
        public const float RATIO_MAXIMUM_VALUE = 50f;
        public const float RATIO_LARGECHANGE_VALUE = 2f;
        public const float RATIO_TICKFREQUENCY_VALUE = 2f;
        public const float POSTGAIN_MINIMUM_VALUE = 0f;
        public const float POSTGAIN_MAXIMUM_VALUE = 40f;
        public const float POSTGAIN_LARGECHANGE_VALUE = 2f;
        public const float POSTGAIN_TICKFREQUENCY_VALUE = 2f;

        private bool dragDeltaFired { get; set; }
        
        /// <summary>
        /// Every setting lives in this model, including Disabled and DisableSend; the properties
        /// below read and write it rather than keeping their own copies.
        /// </summary>
        [DataMember]
        private CompressorModel mdl;
        /// <summary>
        /// The owner supplies ID and Line, the controller whose queue receives every command, and,
        /// when it is an AC26NViewModel, the channel list, channel pairing and window hiding.
        /// </summary>
        private SynopticObjectViewModel sovm;
        private UInt16 index;
        private AC26NCompressorGraphViewModel graphVm;
        private Byte line;
        /// <summary>
        /// Sampling frequency, exposed as Fs and used to scale attack, release and hold before
        /// sending.
        /// </summary>
        private Double sf;
        private Byte id;
        private DelegateCommand cmpFlattenCommand;
        private DelegateCommand cmpDescriptorsCommand;
        private DelegateCommand cmpSendCommand;
        private DelegateCommand cmpSaveCommand;
        private DelegateCommand cmpLoadCommand;
        private DelegateCommand hideCmpsWndCloseCommand;

        private bool isActivated = true;

        /// <summary>
        /// The graph's axis and ratio limits are set before the PropertyChanged subscription, so
        /// any notifications those assignments raise are not handled by graphVm_PropertyChanged.
        /// </summary>
        public CompressorViewModel(CompressorModel mdl, SynopticObjectViewModel sovm, UInt16 index, Double samplingFreq, bool isActivated = true)
        {
            this.sovm = sovm;
            this.mdl = mdl;

            // ID and Line are copied once from sovm; every command built here addresses the device
            // with these copies.
            this.ID = sovm.ID;
            this.Line = sovm.Line;
            this.Index = index;
            this.sf = samplingFreq;

            this.IsActivated = isActivated;

            // Both graph axes run THRESHOLD_MINIMUM_VALUE..THRESHOLD_MAXIMUM_VALUE, with 6 dB
            // ticks. DBXmin and DBXmax also bound the gain table in calculatePointGains, so they
            // set the payload size.
            this.GraphVm = new AC26NCompressorGraphViewModel(this);
            this.GraphVm.DBXmax = THRESHOLD_MAXIMUM_VALUE;
            this.GraphVm.DBXmin = THRESHOLD_MINIMUM_VALUE;
            this.GraphVm.DBYmin = THRESHOLD_MINIMUM_VALUE;
            this.GraphVm.DBYmax = THRESHOLD_MAXIMUM_VALUE;
            this.GraphVm.YTick = THRESHOLD_LARGECHANGE_VALUE;
            this.GraphVm.XTick = THRESHOLD_LARGECHANGE_VALUE;
            this.GraphVm.RatioMax = RATIO_MAXIMUM_VALUE;
            this.GraphVm.RatioMin = RATIO_MINIMUM_VALUE;

            // Moved points and changed slopes on the graph reach the threshold and ratio setters
            // through this handler.
            this.GraphVm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(graphVm_PropertyChanged);

            this.GraphVm.ThumbDragStartedEvent += Thumb_DragStarted;
            this.GraphVm.ThumbDragDeltaEvent += Thumb_DragDelta;
            this.GraphVm.ThumbDragCompletedEvent += Thumb_DragCompleted;
        }

        /// <summary>
        /// The finalizer removes the handlers added in the constructor, using the same method
        /// groups so each removal matches its subscription.
        /// </summary>
        ~CompressorViewModel()
        {
            if (this.GraphVm != null)
            {
                this.GraphVm.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(graphVm_PropertyChanged);
                this.GraphVm.ThumbDragStartedEvent -= Thumb_DragStarted;
                this.GraphVm.ThumbDragDeltaEvent -= Thumb_DragDelta;
                this.GraphVm.ThumbDragCompletedEvent -= Thumb_DragCompleted;
            }
        }

        /// <summary>
        /// IsActivated is kept in this view model rather than in mdl, so cmpSave does not write it
        /// and no send follows a change.
        /// </summary>
        public bool IsActivated
        {
            get { return isActivated; }
            set { 
                if (this.IsActivated != value)
                {
                    isActivated = value;
                    this.OnPropertyChanged("IsActivated");
                }
            }
        }

        /// <summary>
        /// Looks up this channel by Index in the owner's channel list; returns null when the owner
        /// is not an AC26NViewModel.
        /// </summary>
        public AudioChannelViewModel ChnVm
        {
            get
            {
                AC26NViewModel ac26n = sovm as AC26NViewModel;
                if (ac26n != null)
                {
                    return ac26n.AudioChannelsVm[this.Index];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The equality test runs on the raw value before clamping, so with 200 stored, setting 300
        /// still clamps to 200, stores it, notifies and sends.
        /// </summary>
        public float CMPattack
        {
            get { return mdl.Attack; }
            set
            {
                if (this.CMPattack != value)
                {
                    if (value < ATTACK_TIME_MINIMUM_VALUE)
                    {
                        value = ATTACK_TIME_MINIMUM_VALUE;
                    }
                    if (value > ATTACK_TIME_MAXIMUM_VALUE)
                    {
                        value = ATTACK_TIME_MAXIMUM_VALUE;
                    }
                    mdl.Attack = value;
                    this.OnPropertyChanged("CMPattack");
                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        public float CMPrelease
        {
            get { return mdl.Release; }
            set
            {
                if (this.CMPrelease != value)
                {
                    if (value < RELEASE_TIME_MINIMUM_VALUE)
                    {
                        value = RELEASE_TIME_MINIMUM_VALUE;
                    }
                    if (value > RELEASE_TIME_MAXIMUM_VALUE)
                    {
                        value = RELEASE_TIME_MAXIMUM_VALUE;
                    }
                    mdl.Release = value;

                    this.OnPropertyChanged("CMPrelease");
                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        public float CMPhold
        {
            get { return mdl.Hold; }
            set {
                if (this.CMPhold != value)
                {
                    if (value < HOLD_TIME_MINIMUM_VALUE)
                    {
                        value = HOLD_TIME_MINIMUM_VALUE;
                    }
                    if (value > HOLD_TIME_MAXIMUM_VALUE)
                    {
                        value = HOLD_TIME_MAXIMUM_VALUE;
                    }
                    mdl.Hold = value;
                    this.OnPropertyChanged("CMPhold");
                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Ratio 1 is pushed to the graph through m2Update before the redraw, so the polyline shows
        /// the clamped value rather than the one passed in.
        /// </summary>
        public float CMPratio
        {
            get { return mdl.Ratio; }
            set
            {
                if (this.CMPratio != value)
                {
                    if (value < RATIO_MINIMUM_VALUE)
                    {
                        value = RATIO_MINIMUM_VALUE;
                    }
                    if (value > RATIO_MAXIMUM_VALUE)
                    {
                        value = RATIO_MAXIMUM_VALUE;
                    }
                    mdl.Ratio = value;
                    this.graphVm.m2Update(value, 1);
                    this.graphVm.DrawPolyline();
                    this.OnPropertyChanged("CMPratio");

                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Ratio 2 drives the graph's m3 slope; calculatePointGains ignores it, so it reaches the
        /// device only as a descriptor.
        /// </summary>
        public float CMPratio2
        {
            get { return mdl.Ratio2; }
            set
            {
                if (this.CMPratio2 != value)
                {
                    if (value < RATIO_MINIMUM_VALUE)
                    {
                        value = RATIO_MINIMUM_VALUE;
                    }
                    if (value > RATIO_MAXIMUM_VALUE)
                    {
                        value = RATIO_MAXIMUM_VALUE;
                    }
                    mdl.Ratio2 = value;
                    this.graphVm.m3Update(value, 1);
                    this.graphVm.DrawPolyline();
                    this.OnPropertyChanged("CMPratio2");
                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Thresholds are not clamped here; P1UpdateBySlider decides whether the graph accepts the
        /// value. When it returns false the model already holds the new threshold, and the method
        /// returns with no redraw, notification or send.
        /// </summary>
        public float CMPthreshold
        {
            get { return mdl.Threshold; }
            set
            {
                if (this.CMPthreshold != value)
                {
                    mdl.Threshold = value;
                    if (!this.graphVm.P1UpdateBySlider(value))
                    { 
                        return;
                    }
                    // P2Update runs only after P1 has accepted the new threshold.
                    this.graphVm.P2Update();

                    this.graphVm.DrawPolyline();
                    this.OnPropertyChanged("CMPthreshold");
                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Threshold 2 follows the same steps as threshold 1 on the other breakpoint:
        /// P0UpdateBySlider gates it and P3Update follows.
        /// </summary>
        public float CMPthreshold2
        {
            get { return mdl.Threshold2; }
            set
            {
                if (this.CMPthreshold2 != value)
                {
                    mdl.Threshold2 = value;
                    if (!this.graphVm.P0UpdateBySlider(value))
                    {
                        return;
                    }
                    this.graphVm.P3Update();

                    this.graphVm.DrawPolyline();
                    this.OnPropertyChanged("CMPthreshold2");

                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Makeup gain has no clamp in this setter.
        /// </summary>
        public float CMPPostGain
        {
            get { return mdl.PostGain; }
            set
            {
                if (this.CMPPostGain != value)
                {
                    // QUpdate receives both the new and the previous gain, so it must run before
                    // the assignment below; afterwards mdl.PostGain already equals value.
                    this.graphVm.QUpdate(value, mdl.PostGain);
                    mdl.PostGain = value;
                    this.OnPropertyChanged("CMPPostGain");

                    if (!this.DisableSend)
                    {
                        this.CmpSend();
                    }
                }
            }
        }

        /// <summary>
        /// Each branch converts a graph change into a setter call, and those setters update the
        /// graph again; if the graph raises the same property during that update, the setter's
        /// equality check ends the exchange once the value repeats.
        /// </summary>
        void graphVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CenterX1")
            {
                // XCoordTransform turns the breakpoint's x position into the threshold value.
                Double thres = this.GraphVm.XCoordTransform(this.GraphVm.CenterX1);
                this.CMPthreshold = (float)thres;
            }
            if (e.PropertyName == "m2")
            {
                // Ratio 1 is m1 over m2: with m1 = 1 and m2 = 0.25 the ratio is 4.
                Double ratio = this.GraphVm.m1 / this.GraphVm.m2;
                this.CMPratio = (float)ratio;
            }
            if (e.PropertyName == "CenterX0")
            {
                Double thres = this.GraphVm.XCoordTransform(this.GraphVm.CenterX0);
                this.CMPthreshold2 = (float)thres;
            }
            if (e.PropertyName == "m3")
            {
                // Ratio 2 uses the opposite order, m3 over m1: with m1 = 1 and m3 = 3 the ratio is
                // 3.
                Double ratio = this.GraphVm.m3 / this.GraphVm.m1;
                this.CMPratio2 = (float)ratio;
            }
        }
        
        public Double Fs { get { return this.sf; } }

        /// <summary>
        /// Index selects the channel, is written as the first two bytes of every payload, and
        /// raises no change notification.
        /// </summary>
        public UInt16 Index
        {
            get { return this.index; }
            set 
            {
                if (this.Index != value)
                {
                    this.index = value;
                }
            }
        }

        /// <summary>
        /// Hides the inherited Disabled. This setter calls CmpSend before notifying and does not
        /// check DisableSend, so every toggle enqueues both commands. While true, the send helpers
        /// replace the settings with the model defaults.
        /// </summary>
        public new bool Disabled
        {
            get { return mdl.Disabled; }
            set
            {
                if (this.Disabled != value)
                {
                    mdl.Disabled = value;
                    this.CmpSend();
                    this.OnPropertyChanged("Disabled");
                }
            }
        }

        public AC26NCompressorGraphViewModel GraphVm
        {
            get { return this.graphVm; }
            set
            {
                if (this.GraphVm != value)
                {
                    this.graphVm = value;
                }
            }
        }

        /// <summary>
        /// DisableSend is stored on the model and only gates the sends inside the parameter
        /// setters; CmpSend itself never checks it.
        /// </summary>
        public bool DisableSend
        {
            get { return mdl.DisableSend; }

            set
            {
                if (this.DisableSend != value)
                {
                    mdl.DisableSend = value;
                }
            }
        }

        public Byte ID
        {
            get { return this.id; }
            set
            {
                if (this.ID != value)
                {
                    this.id = value;
                }
            }
        }

        public Byte Line
        {
            get { return this.line; }
            set
            {
                if (value != this.Line)
                {
                    this.line = value;
                }
            }
        }

        /// <summary>
        /// Applies a model through the setters so clamping, graph updates and notifications all run
        /// while sends are held off. A change of Disabled still sends at once because that setter
        /// ignores the flag, and clearing DisableSend at the end sends nothing, so the caller sends
        /// the final state, as CmpLoad does.
        /// </summary>
        public void CopyFrom(CompressorModel src)
        {
            this.DisableSend = true;

            this.Disabled = src.Disabled;
            this.CMPattack = src.Attack;
            this.CMPrelease = src.Release;
            this.CMPhold = src.Hold;
            this.CMPPostGain = src.PostGain;
            this.CMPratio = src.Ratio;
            this.CMPthreshold = src.Threshold;
            this.CMPratio2 = src.Ratio2;
            this.CMPthreshold2 = src.Threshold2;

            this.GraphVm.CopyFrom(this.GraphVm);

            this.DisableSend = false;
        }

        /// <summary>
        /// By setting the compressor parameters as default values the compressor
        /// virtually disables itself from the signal chain
        /// </summary>
        private void cmpFlatten()
        {
            // DisableSend is not raised here, so each changed setting sends on its own, and the
            // call below sends the final state once more.
            setValuesAsDefault();

            this.CmpSend();
        }

        /// <summary>
        /// Default CMP values
        /// </summary>
        private void setValuesAsDefault()
        {
            // Ratio 1 makes every gain-table point 0 dB. Apart from threshold 2, the send helpers
            // substitute these same defaults while Disabled.
            this.CMPthreshold2 = CompressorModel.THRESHOLD_2_DEFAULT;
            this.CMPthreshold = CompressorModel.THRESHOLD_1_DEFAULT;
            this.CMPratio2 = CompressorModel.RATIO_2_DEFAULT;
            this.CMPratio = CompressorModel.RATIO_1_DEFAULT;
            this.CMPattack = CompressorModel.ATTACK_TIME_DEFAULT;
            this.CMPrelease = CompressorModel.RELEASE_TIME_DEFAULT;
            this.CMPhold = CompressorModel.HOLD_TIME_DEFAULT;
            this.CMPPostGain = CompressorModel.POSTGAIN_DEFAULT;
        }

        /// <summary>
        /// Parses eight 2-byte little-endian fields, 16 bytes from dataIndex, in the order
        /// setBuffer_sendDescriptors writes them after its channel index. All fields are decoded
        /// before any setter runs, then applied with sends held off; DisableSend is cleared
        /// afterwards without a send.
        /// </summary>
        public void LoadValuesFromDescriptors(int dataIndex, Byte[] data)
        {
            // dataIndex is this method's own copy, advanced by each helper; the caller's variable
            // does not move.
            float attack = getAttackTimeFromDescriptor(ref dataIndex, data);
            float release = getReleaseTimeFromDescriptor(ref dataIndex, data);
            float hold = getHoldTimeFromDescriptor(ref dataIndex, data);
            float postGain = getPostGainFromDescriptor(ref dataIndex, data);
            float threshold = getThresholdFromDescriptor(ref dataIndex, data);
            float ratio = getRatioFromDescriptor(ref dataIndex, data);
            float threshold2 = getThreshold2FromDescriptor(ref dataIndex, data);
            float ratio2 = getRatio2FromDescriptor(ref dataIndex, data);

            this.DisableSend = true;

            // Values go through the setters, so out-of-range attack, release, hold and ratios are
            // clamped, and an unchanged value causes no notification.
            this.CMPthreshold = threshold;
            this.CMPratio = ratio;
            this.CMPthreshold2 = threshold2;
            this.CMPratio2 = ratio2;
            this.CMPattack = attack;
            this.CMPrelease = release;
            this.CMPhold = hold;
            this.CMPPostGain = postGain;

            this.DisableSend = false;
        }

        public void CmpGet()
        {
            getValuesAsDescriptors();
        }

        /// <summary>
        /// The request payload is only the 2-byte channel index.
        /// </summary>
        private void getValuesAsDescriptors()
        {
            PDU pdu = new PDU();

            int i = 0;
            setBuffer_getValuesAsDescriptors(pdu.data, ref i);

            var cmd = new CommandModel();
            // The length argument is the number of bytes written, cast to a byte; the largest
            // payload built here, the gain table, is 158 bytes.
            cmd.Embed(this.line, this.id, (byte)i, (ushort)CompressorCommandCodes.GET_VALUES_AS_DESCRIPTORS, pdu.data, 20, 0, 3, (ushort)1600, true,
                "get comp desc ",
                AC26NViewModel.ChannelIndexToString(this.Index),
                this.sovm.ObjectModel.Identity.Description);
            this.sovm.GetController().CommandQueue.Enqueue(cmd, false, false);
        }

        /* ***************** CMD HANDLER FUNCTIONS  ************* */

        public System.Windows.Input.ICommand CmpFlattenCommand
        {
            get
            {
                // Each command is created on first access and then cached, so every binding gets
                // the same instance.
                if (this.cmpFlattenCommand == null) this.cmpFlattenCommand = new DelegateCommand(this.cmpFlatten);
                return this.cmpFlattenCommand;
            }
        }

        public System.Windows.Input.ICommand CmpDescriptorsCommand
        {
            get
            {
                if (this.cmpDescriptorsCommand == null) this.cmpDescriptorsCommand = new DelegateCommand(this.getValuesAsDescriptors);
                return this.cmpDescriptorsCommand;
            }
        }

        public System.Windows.Input.ICommand CmpSendCommand
        {
            get
            {
                if (this.cmpSendCommand == null) this.cmpSendCommand = new DelegateCommand(this.CmpSend);
                return this.cmpSendCommand;
            }
        }

        public System.Windows.Input.ICommand CmpSaveCommand
        {
            get
            {
                if (this.cmpSaveCommand == null) this.cmpSaveCommand = new DelegateCommand(this.cmpSave);
                return this.cmpSaveCommand;
            }
        }

        public System.Windows.Input.ICommand CmpLoadCommand
        {
            get
            {
                if (this.cmpLoadCommand == null) this.cmpLoadCommand = new DelegateCommand(this.CmpLoad);
                return this.cmpLoadCommand;
            }
        }

        public System.Windows.Input.ICommand HideCmpsWndCommand
        {
            get
            {
                if (this.hideCmpsWndCloseCommand == null) this.hideCmpsWndCloseCommand = new DelegateCommand(this.hideCmpsWnd);
                return this.hideCmpsWndCloseCommand;
            }
        }

        /// <summary>
        /// Reads the chosen JSON file into a new CompressorModel, applies it through CopyFrom and
        /// sends once. A file that fails to deserialize raises SerializationException before
        /// CopyFrom runs, so the message is shown and the settings stay as they were.
        /// </summary>
        private void CmpLoad()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "Compressor json file(*.rdc) |*.rdc";

            // Try to obtain defaiult my_documents
            string defaultPath = App.GetMyDocPath();

            openFileDialog.InitialDirectory = defaultPath;

            if ((bool)openFileDialog.ShowDialog() == true)
            {
                // The wait cursor is set only after a file is chosen, and the finally block clears
                // it even when a different exception escapes.
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    var file = openFileDialog.FileName;
                    var res = cmpLoad(file);
                    this.CopyFrom(res);
                    this.CmpSend();
                }
                catch (SerializationException)
                {
                    System.Windows.MessageBox.Show("The selected file is not a valid compressor preset.");
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Writes the current model as JSON to the chosen file; the wait cursor is set before the
        /// dialog opens and covers the write as well.
        /// </summary>
        private void cmpSave()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "Compressor json file(*.rdc) |*.rdc";

            // Try to obtain defaiult my_documents
            string defaultPath = App.GetMyDocPath();

            saveFileDialog.InitialDirectory = defaultPath;

            if ((bool)saveFileDialog.ShowDialog() == true)
            {
                var file = saveFileDialog.FileName;
                saveFileDialog.AddExtension = true;

                this.cmpSave(file);
            }

            Mouse.OverrideCursor = null;
        }

        /* ***************** DATA TRANSLATORS FUNCTIONS  ************* */

        public void CmpSend()
        {
            // Always sends the gain table first and the descriptors second; each builder fills its
            // own PDU buffer.
            this.sendData();        // Sends graph points and filters
            this.sendDescriptors(); // Sends Compressor parameters as descriptors
        }

        private void sendDescriptors()
        {
            PDU pdu = new PDU();

            int i = 0;
            // The buffer helper resets i to 0 and leaves it at the number of bytes written, which
            // becomes the command length.
            this.setBuffer_sendDescriptors(pdu.data, ref i);

            var cmd = new CommandModel();
            cmd.Embed(this.line, this.id, (byte)i, (ushort)CompressorCommandCodes.SET_VALUES_AS_DESCRIPTORS, pdu.data, 20, 0, 3, (ushort)1600, true,
                "set comp desc ",
                AC26NViewModel.ChannelIndexToString(this.Index),
                this.sovm.ObjectModel.Identity.Description);
            this.sovm.GetController().CommandQueue.Enqueue(cmd, false, false);
        }

        private void sendData()
        {
            PDU pdu = new PDU();

            int i = 0;
            this.setBuffer_sendData(pdu.data, ref i);

            var cmd = new CommandModel();
            cmd.Embed(this.line, this.id, (byte)i, (ushort)CompressorCommandCodes.SET_VALUES_AS_GAINS, pdu.data, 20, 0, 3, (ushort)1600, true,
                "set comp value ",
                AC26NViewModel.ChannelIndexToString(this.Index),
                this.sovm.ObjectModel.Identity.Description);
            this.sovm.GetController().CommandQueue.Enqueue(cmd, false, false);
        }

        private void setBuffer_getValuesAsDescriptors(byte[] data, ref int i)
        {
            i = 0;
            Byte[] bytes = BitConverter.GetBytes(index);
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
        }

        /// <summary>
        /// Descriptor layout, 18 bytes, each field two bytes in BitConverter's byte order: channel
        /// index, attack ×10, release ×10, hold ×10, makeup gain ×100, threshold ×100, ratio ×100,
        /// threshold 2 ×100, ratio 2 ×100. Threshold -20.5 is written as -2050 and ratio 4 as 400.
        /// </summary>
        private void setBuffer_sendDescriptors(byte[] data, ref int i)
        {
            i = 0;
            Byte[] bytes = BitConverter.GetBytes(index);
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcAttackTimeAsDescriptor());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcReleaseTimeAsDescriptor());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcHoldTimeAsDescriptor());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcPostGainAsDescriptor());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcThresholdAsDescriptor(CMPthreshold));
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcRatioAsDescriptor(CMPratio));
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcThresholdAsDescriptor(CMPthreshold2));
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
            bytes = BitConverter.GetBytes(this.calcRatioAsDescriptor(CMPratio2));
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2
        }

        /// <summary>
        /// Gain payload, 158 bytes: the 2-byte channel index, four 4-byte values for attack,
        /// release, hold and makeup gain, then 35 floats from calculatePointGains.
        /// </summary>
        private void setBuffer_sendData(byte[] data, ref int i)
        {
			i = 0;
            Byte[] bytes = BitConverter.GetBytes(index);
            bytes.CopyTo(data, i);
            i += bytes.Length; // 2

            bytes = BitConverter.GetBytes(this.getAttackTimeToSend());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 4

            bytes = BitConverter.GetBytes(this.getReleaseTimeToSend());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 4

            // The hold sample count is widened to UInt32 so it takes four bytes like the values
            // around it.
            bytes = BitConverter.GetBytes((UInt32)this.getHoldTimeToSend());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 4

            bytes = BitConverter.GetBytes(this.getPostGainToSend());
            bytes.CopyTo(data, i);
            i += bytes.Length; // 4

            calculatePointGains(data, ref i);
        }

        /// <summary>
        /// Divides a fixed constant by the time, so longer times give smaller results: 10 gives
        /// 869.
        /// </summary>
        private float getdBSec(float msTime)
        {
            float res = 0f;
            res = 8690f / msTime;
            return res;
        }

        /// <summary>
        /// Attack coefficient is getdBSec(time) / (4.34 × Fs); for 10 at Fs 48000 that is 869 /
        /// 208320 ≈ 0.00417. While Disabled the default attack time is used instead.
        /// </summary>
        private float getAttackTimeToSend()
        {
            float res = 0f;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPattack;
            }
            else
            {
                val = CompressorModel.ATTACK_TIME_DEFAULT;
            }
            res = this.getdBSec(val) / (4.34f * (float)this.Fs);
            return res;
        }

        private float getReleaseTimeToSend()
        {
            float res = 0f;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPrelease;
            }
            else
            {
                val = CompressorModel.RELEASE_TIME_DEFAULT;
            }
            // Release uses 96 × Fs as divisor: 100 at Fs 48000 gives 86.9 / 4608000 ≈ 0.0000189.
            res = this.getdBSec(val) / (96f * (float)this.Fs);
            return res;
        }

        /// <summary>
        /// Converts hold to a whole number of samples, treating it as milliseconds: Fs × time /
        /// 1000, truncated. 50 at Fs 48000 gives 2400; the 1000 maximum gives 48000.
        /// </summary>
        private UInt16 getHoldTimeToSend()
        {
            UInt16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPhold;
            }
            else
            {
                val = CompressorModel.HOLD_TIME_DEFAULT;
            }
            res = (UInt16)((this.Fs * val) / 1000d);
            return res;
        }

        private float getPostGainToSend()
        {
            float res = 0f;
            if (!this.Disabled)
            {
                res = this.CMPPostGain;
            }
            else
            {
                res = CompressorModel.POSTGAIN_DEFAULT;
            }
            // The gain is halved before Utilities.GetLinearValue converts it: a makeup gain of 6
            // is passed as 3.
            res = Utilities.GetLinearValue(res / 2f);
            return res;
        }

        /// <summary>
        /// Writes one float per 3 dB step from DBXmin to DBXmax, which the constructor sets to -72
        /// and 30, so 35 values. Each is the linear form of the gain change that puts input level x
        /// on the ratio-1 curve above threshold 1; at or below threshold 1, or while Disabled, the
        /// value is 1. Threshold 2 and ratio 2 play no part.
        /// </summary>
        private void calculatePointGains(Byte[] data, ref int i)
        {
            float x = 0;
            float pointsStep = THRESHOLD_TICKFREQUENCY_VALUE / 2;
            Byte[] bytes;
            float gain = 0.0f;
            // Bounds and step are whole numbers, so the float loop variable lands exactly on 30
            // and the last point is included.
            for (x = graphVm.DBXmin; x <= graphVm.DBXmax; x += pointsStep)
            {
                if (!this.Disabled)
                {
                    if (x > this.CMPthreshold)
                    {
                        // Output level minus input level in dB. With threshold -20 and ratio 4, x
                        // = 0 gives (20 / 4 - 20) - 0 = -15, and x = -8 gives (12 / 4 - 20) + 8 =
                        // -9.
                        gain = ((x - this.CMPthreshold) / this.CMPratio + this.CMPthreshold) - x;
                        gain = Utilities.GetLinearValue(gain);
                    }
                    else
                    {
                        // Points at or below the threshold are written as unity gain, 1, directly.
                        gain = 1;
                    }
                }
                else
                {
                    gain = 1;
                }

                bytes = BitConverter.GetBytes(gain);
                bytes.CopyTo(data, i);
                i += bytes.Length;
            }
        }

        // ------------------------------------------- DESCRIPTORS ---------------------------------------------

        private float getAttackTimeFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            // Little-endian 16-bit read: the byte at dataIndex + 1 is the high byte. Bytes 0xE8,
            // 0x03 give 1000, which divided by 10 is an attack of 100.
            UInt16 val = (UInt16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / ATTACK_TIME_TICKFREQUENCY_VALUE;
            return res;
        }

        private float getReleaseTimeFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            UInt16 val = (UInt16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            // Release and hold share the ×10 scale of attack, so 10000 reads back as the 1000
            // maximum.
            res = val / ATTACK_TIME_TICKFREQUENCY_VALUE;
            return res;
        }

        private float getHoldTimeFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            UInt16 val = (UInt16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / ATTACK_TIME_TICKFREQUENCY_VALUE;
            return res;
        }

        private float getPostGainFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            Int16 val = (Int16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            // Makeup gain is signed hundredths: bytes 0x58, 0x02 give 600, read as 6.
            res = (float)val / 100f;
            return res;
        }

        private float getThresholdFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            // Casting the shifted high byte to Int16 keeps its top bit as the sign: bytes 0xFE,
            // 0xF7 give -2050, a threshold of -20.5.
            Int16 val = (Int16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / 100f;
            return res;
        }

        private float getRatioFromDescriptor(ref int dataIndex, Byte[] data)
        {
            float res = 0f;
            // Ratios are unsigned hundredths: 400 reads as 4.
            UInt16 val = (UInt16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / 100F;
            return res;
        }

        private float getThreshold2FromDescriptor(ref int dataIndex, byte[] data)
        {
            float res = 0f;
            Int16 val = (Int16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / 100f;
            return res;
        }

        private float getRatio2FromDescriptor(ref int dataIndex, byte[] data)
        {
            float res = 0f;
            UInt16 val = (UInt16)(data[dataIndex + 1] << 8);
            val |= data[dataIndex];
            dataIndex += 2;
            res = val / 100f;
            return res;
        }

        /// <summary>
        /// The encoders mirror the decoders: while Disabled they take the model default, then scale
        /// and truncate toward zero, so an attack of 12.34 becomes 123.
        /// </summary>
        private UInt16 calcAttackTimeAsDescriptor()
        {
            UInt16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPattack;
            }
            else
            {
                val = CompressorModel.ATTACK_TIME_DEFAULT;
            }
            res = (UInt16)(val * ATTACK_TIME_TICKFREQUENCY_VALUE);
            return res;
        }

        private UInt16 calcReleaseTimeAsDescriptor()
        {
            UInt16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPrelease;
            }
            else
            {
                val = CompressorModel.RELEASE_TIME_DEFAULT;
            }
            // Release 1000 becomes 10000, inside UInt16's range.
            res = (UInt16)(val * ATTACK_TIME_TICKFREQUENCY_VALUE);
            return res;
        }

        private UInt16 calcHoldTimeAsDescriptor()
        {
            UInt16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPhold;
            }
            else
            {
                val = CompressorModel.HOLD_TIME_DEFAULT;
            }
            res = (UInt16)(val * ATTACK_TIME_TICKFREQUENCY_VALUE);
            return res;
        }

        private Int16 calcPostGainAsDescriptor()
        {
            Int16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = this.CMPPostGain;
            } 
            else
            {
                val = CompressorModel.POSTGAIN_DEFAULT;
            }
            // Hundredths, truncated: 6.5 dB becomes 650.
            res = (Int16)(val * 100f);
            return res;
        }

        private Int16 calcThresholdAsDescriptor(float thresholdValue)
        {
            Int16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = thresholdValue;
            }
            else
            {
                val = CompressorModel.THRESHOLD_1_DEFAULT;
            }
            // The threshold range -72 to 30 becomes -7200 to 3000, inside Int16; -20.567 truncates
            // to -2056.
            res = (Int16)(val * 100f);
            return res;
        }

        private UInt16 calcRatioAsDescriptor(float ratioValue)
        {
            UInt16 res = 0;
            float val;
            if (!this.Disabled)
            {
                val = ratioValue;
            }
            else
            {
                val = CompressorModel.RATIO_1_DEFAULT;
            }
            // Ratio 50 becomes 5000; a graph-derived ratio such as 3.999 truncates to 399.
            res = (UInt16)(val * 100f);
            return res;
        }

        private float getdBY(float dBX)
        {
            float res = 0f;
            Double pointX = 0.0;
            Double pointY = 0.0;
            pointX = graphVm.dBToPointX(dBX, graphVm.Width, graphVm.Height);
            if (pointX >= 0 && pointX <= graphVm.CenterX0)
            {
                pointY = graphVm.m3 * pointX + graphVm.q3;
            }
            else if (pointX >= graphVm.CenterX0 && pointX <= graphVm.CenterX1)
            {
                pointY = graphVm.m1 * pointX + graphVm.q1;
            }
            else if (pointX >= graphVm.CenterX1 && pointX <= graphVm.CenterX2)
            {
                pointY = graphVm.m2 * pointX + graphVm.q2;
            }
            res = graphVm.PointTodBY(graphVm.Height - pointY, graphVm.Width, graphVm.Height);
            return res;
        }

        /// <summary>
        /// The owner has to be an AC26NViewModel, since the cast result is used without a null
        /// check.
        /// </summary>
        private void hideCmpsWnd()
        {
            (this.sovm as AC26NViewModel).HideCmpsWnd();
        }

        private void cmpSave(string file)
        {
            // File.Create replaces any existing file of that name before the model is written.
            using (FileStream fs = File.Create(file))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CompressorModel));
                ser.WriteObject(fs, this.mdl);
            }
        }

        /// <summary>
        /// A malformed file surfaces as SerializationException from ReadObject, which CmpLoad
        /// catches.
        /// </summary>
        private CompressorModel cmpLoad(String file)
        {
            CompressorModel res;
            using (FileStream fs = File.OpenRead(file))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CompressorModel));
                res = (CompressorModel)ser.ReadObject(fs);
            }
            return res;
        }

        #region Implementing IAudioTool

        /// <summary>
        /// Same as CmpSend, so it does not consult DisableSend.
        /// </summary>
        void IAudioTool.SendData()
        {
            this.CmpSend();
        }

        /// <summary>
        /// Reads and writes DisableSend, which lives in the model.
        /// </summary>
        bool IAudioTool.DisableSendData
        {
            get
            {
                return this.DisableSend;
            }
            set
            {
                if (this.DisableSend != value)
                {
                    this.DisableSend = value;
                }
            }
        }

        IAudioTool IAudioTool.GetPairAudioTool()
        {
            // The pair is the compressor of the channel at Index + 1 on the owning AC26NViewModel,
            // so channel 0 pairs with channel 1.
            return (this.sovm as AC26NViewModel).GetAudioChannel((byte)(this.Index + 1)).CmpVm;
        }

        int IAudioTool.ChnIndex
        {
            // Widens the 16-bit channel index for the interface.
            get { return (int)this.Index; }
        }

        System.Windows.Threading.DispatcherTimer IAudioTool.ThumbDragTimer
        {
            get { return ThumbDragTimer; }
        }
        #endregion

        /// <summary>
        /// Fire all properties -> sometimes it is necessary when some tools parameters depends on others in same IAudioTool
        /// </summary>
        internal void FirePairProperties()
        {
            // Raises change notification for every setting without altering any value, so bindings
            // re-read the model.
            this.OnPropertyChanged("CMPratio");
            this.OnPropertyChanged("CMPratio2");
            this.OnPropertyChanged("CMPthreshold");
            this.OnPropertyChanged("CMPthreshold2");
            this.OnPropertyChanged("CMPPostGain");
            this.OnPropertyChanged("CMPrelease");
            this.OnPropertyChanged("CMPhold");
            this.OnPropertyChanged("CMPattack");
            this.OnPropertyChanged("Disabled");
        }
    }
}
