/*
 * Manages a crossover equalizer: each filter in XOversEqualizerModel is shown as a
 * NewFilterViewModel, and the set is loaded from and saved to JSON .rdx files, sent to the device
 * and read back. A send builds a separate view model whose coefficients are recalculated at the
 * generator's sampling rate and passes it to a new AC26NXOversEqualizer, so the live view model is
 * left untouched. A read queues one descriptor command per channel, and
 * LoadXOverFilterDataFromDescriptor decodes each reply into the matching filters. DisableSend is
 * raised while filters are changed in bulk. RefChnIndex holds the channel of the last changed
 * filter and is set to 0 before full sends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

using Microsoft.Win32;

using NorroVia;
using NorroVia.Models;
using NorroVia.ViewModels;

using DBModels.Models;
using DBModels.Utils;
using System.Windows.Input;
using DBModels.Interfaces;

namespace DBModels.ViewModels
{
    [DataContract]
    public class XOversEqualizerViewModel : Equalizer, IAudioTool
    {
        /// <summary>
        /// The only data member: eqSave writes this model, not the view model, so all persisted
        /// filter state must live here.
        /// </summary>
        [DataMember]
        protected XOversEqualizerModel mdl;

        /// <summary>
        /// Set by flt_PropertyChanged to the channel of the filter that changed, zeroed by EqSend2
        /// and the Disabled setter, and exposed as IAudioTool.ChnIndex.
        /// </summary>
        public ushort RefChnIndex
        {
            get
            {
                return mdl.RefChnIndex;
            }
            set
            {
                if (value != mdl.RefChnIndex)
                {
                    mdl.RefChnIndex = value;
                }
            }
        }

        /// <summary>
        /// Line and Id are copied from the synoptic object by the full constructor and passed into
        /// the descriptor request command.
        /// </summary>
        public byte Line
        {
            get
            {
                return mdl.Line;
            }
            set
            {
                    if (mdl.Line != value)
                    {
                        mdl.Line = value;
                    }
            }
        }

        public byte Id
        {
            get
            {
                return mdl.Id;
            }
            set
            {
                    if (mdl.Id != value)
                    {
                        mdl.Id = value;
                    }
            }
        }

        public override void EqCheck()
        {
            if (SOVM != null)
            {
                SOVM.CheckEq();
            }
        }

        protected override void eqSend()
        {
            EqSend2();
        }

        /// <summary>
        /// A full send: the channel hint is cleared first, and the confirmation returned by ref is
        /// ignored here, unlike in the Disabled setter.
        /// </summary>
        public void EqSend2()
        {
            RefChnIndex = 0;

            SynopticObjectViewModel.EConfirm safeConfirm = SynopticObjectViewModel.EConfirm.CONFIRM1;

            eqSend(ref safeConfirm);
        }


        /// <summary>
        /// Sends a request only when a filter's channel differs from the previous one, so filters
        /// must be grouped by channel: channels 2,2,3,3 give two requests, 2,3,2 give three.
        /// Because the tracker starts at 0, filters on channel 0 trigger none.
        /// </summary>
        public override void EqGet()
        {
            ushort refChnIndex = 0;
            foreach(NewFilterViewModel flt in Filters)
            {
                if (flt.ChnIndex != refChnIndex)
                {
                    getDescriptor_XOverFilters(flt.ChnIndex);
                    refChnIndex = flt.ChnIndex;
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog does nothing. A read or parse error resets the cursor, shows the
        /// message and leaves the filters as they were. Success copies the file into the existing
        /// filters and sends them.
        /// </summary>
        public override void EqLoad()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "X-Overs Equalizer json file(*.rdx) |*.rdx";
            dlg.InitialDirectory = App.GetMyDocPath();
            if(dlg.ShowDialog() == true)
            {
                string file = dlg.FileName;
                XOversEqualizerModel _mdl;
                try
                {
                    _mdl = eqLoad(file);
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(ex.Message);
                    return;
                }

                CopyFrom(_mdl);

                EqSend2();
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Writes the current model to the chosen file; cancelling leaves nothing written.
        /// </summary>
        public override void EqSave()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "X-Overs Equalizer json file(*.rdx) |*.rdx";
            dlg.InitialDirectory = App.GetMyDocPath();
            if (dlg.ShowDialog() == true)
            {
                string file = dlg.FileName;
                dlg.AddExtension = true;

                eqSave(file);
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Enabled filters go back to their default type at second order; every filter, enabled or
        /// not, is recalculated with calcDefault, and a single send follows once DisableSend is
        /// cleared.
        /// </summary>
        public override void EqFlatten()
        {
            DisableSend = true;
            foreach (NewFilterViewModel flt in Filters)
            {
                if (flt.IsEnabled == true)
                {
                    flt.FilterType = flt.DefaultFilterType;
                    flt.FilterOrder = NewFilterModel.EFilterOrder.SECOND_ORDER;
                }
                flt.calcDefault();
            }
            DisableSend = false;
            EqSend2();
        }

        /// <summary>
        /// Assumes the owning object is an AC26NViewModel.
        /// </summary>
        public override void EqClose()
        {
            (sovm as AC26NViewModel).HideXosEqWnd();
        }

        /// <summary>
        /// Stamps the shared static Version with the current value before writing; File.Create
        /// overwrites any existing file.
        /// </summary>
        private void eqSave(string file)
        {
            XOversEqualizerModel.Version = XOversEqualizerModel.CURRENT_EQ_VERSION;
            using (FileStream ff = File.Create(file))
            {
                DataContractJsonSerializer dcs = new DataContractJsonSerializer(typeof(XOversEqualizerModel));
                dcs.WriteObject(ff, mdl);
            }
        }
        /// <summary>
        /// Resets the shared static Version to 0 before reading; open or parse errors propagate to
        /// EqLoad, which reports them.
        /// </summary>
        private XOversEqualizerModel eqLoad(string file)
        {
            XOversEqualizerModel _mdl;

            XOversEqualizerModel.Version = 0;

            using (FileStream ff = File.OpenRead(file))
            {
                DataContractJsonSerializer dcs = new DataContractJsonSerializer(typeof(XOversEqualizerModel));
                _mdl = (XOversEqualizerModel)dcs.ReadObject(ff);
            }

            return _mdl;
        }

        /// <summary>
        /// Copies by position, so src must not hold more filters than Filters; extra view-model
        /// filters keep their values. Assigning Disabled goes through its setter, which sends when
        /// the value changes.
        /// </summary>
        public void CopyFrom(XOversEqualizerModel src)
        {
            DisableSend = true;
            for (int i=0; i<src.Filters.Count; i++)
            {
                Filters[i].CopyFrom(src.Filters[i]);
            }
            RefChnIndex = src.RefChnIndex;
            Disabled = src.Disabled;
            DisableSend = false;
        }

        
        /// <summary>
        /// The 2-byte payload is the channel index in machine byte order from BitConverter; the
        /// command is queued on the owner's controller, and the reply is handled elsewhere.
        /// </summary>
        void getDescriptor_XOverFilters(ushort chnIndex)
        {
            PDU pdu = new PDU();
            int dataIndex = 0;

            byte[] bb = BitConverter.GetBytes(chnIndex);
            bb.CopyTo(pdu.data, dataIndex);
            dataIndex += bb.Length;

            CommandModel cmd = new CommandModel();

            cmd.Embed(Line, Id, (byte)dataIndex, XOversEqualizerModel.GET_XOVER_FILTER_DESCRIPTOR_CMD, pdu.data, 20, 0, 3, 1600, true, "get xover filter desc ", AC26NViewModel.ChannelIndexToString(chnIndex), sovm.ObjectModel.Identity.Description);

            sovm.GetController().CommandQueue.Enqueue(cmd, false, false);
        }

        public XOversEqualizerModel Model
        {
            get
            {
                return mdl;
            }
        }

        /// <summary>
        /// A disabled equalizer sends a fresh default model instead of its own filters. In both
        /// cases coefficients are recalculated at GenEq.Fs. GenEq must be an AC26NXOversEqualizer;
        /// a new one is built from its parameters but bound to the copy.
        /// </summary>
        protected override void sendGenEq(ref SynopticObjectViewModel.EConfirm safe)
        {
            XOversEqualizerViewModel sendVm = new XOversEqualizerViewModel(new XOversEqualizerModel());

            if (Disabled == false)
            {
                sendVm.mdl.CopyFrom(mdl);

                sendVm.Freq = GenEq.Fs;
            }
            sendVm.RecalcAllFilterCoef(GenEq.Fs);

            AC26NXOversEqualizer genEq = GenEq as AC26NXOversEqualizer;

            sendVm.GenEq = new AC26NXOversEqualizer(genEq.Line, genEq.Id, genEq.Fs, sendVm, genEq.Sovm, genEq.SendEqDisabled, 0);

            sendVm.GenEq.SendEq(ref safe, null);
        }

        public bool Disabled
        {
            get 
            {
                return mdl.Disabled;
            }
            set
            {
                // Example: turning on Disabled sends; if the send comes back CONFIRM0 and SOVM is
                // set, the flag returns to false, the owner is told via
                // ScreenEqualizerChanged(false), and Changed ends false because the value did not
                // stick.
                if (value != mdl.Disabled)
                {
                    bool old = mdl.Disabled;
                    mdl.Disabled = value;
                    SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.CONFIRM1;
                    RefChnIndex = 0;
                    eqSend(ref safe);
                    if (SOVM != null)
                    {
                        if (safe == SynopticObjectViewModel.EConfirm.CONFIRM0)
                        {
                            mdl.Disabled = old;
                            SOVM.ScreenEqualizerChanged(false);
                        }
                    }
                    OnPropertyChanged("Disabled");
                    Changed = (mdl.Disabled == old) ? false : true;
                }
            }
        }

        /// <summary>
        /// Does nothing for non-drawable instances, such as the temporary copies made by sendGenEq.
        /// Otherwise it recalculates, draws each filter onto the shared spectrum and then draws the
        /// combined result.
        /// </summary>
        public void DrawAll()
        {
            if (Drawable == false)
            {
                return;
            }

            RecalcAllFilters();

            foreach (NewFilterViewModel flt in Filters)
            {
                flt.Draw(spectrumGraphData.Spectrum);
            }

            DrawResult();
        }
        /// <summary>
        /// Creates one view model per model filter in model order, so the positions used by
        /// CopyFrom and ToBuffer match mdl.Filters.
        /// </summary>
        protected override void initFilters()
        {
            base.initFilters();
            NewFilterViewModel flt;
            foreach (NewFilterModel flt1 in mdl.Filters)
            {
                flt = new NewFilterViewModel(flt1, this);
                Filters.Add(flt);
            }
        }

        public XOversEqualizerViewModel()
        {
        }

        /// <summary>
        /// Used for the temporary send copy: no synoptic object, Line or Id is set.
        /// </summary>
        public XOversEqualizerViewModel(XOversEqualizerModel mdl)
        {
            this.mdl = mdl;
            modelAssign();
        }

        /// <summary>
        /// sovm must not be null; Line and Id come from it before modelAssign runs.
        /// </summary>
        public XOversEqualizerViewModel(XOversEqualizerModel mdl, SynopticObjectViewModel sovm, double samplingFreq, bool drawable = true)
        {
            this.mdl = mdl;
            this.sovm = sovm;
            Freq = samplingFreq;
            Drawable = drawable;
            Line = sovm.Line;
            Id = sovm.ID;

            modelAssign();
        }

        ~XOversEqualizerViewModel()
        {
            clearFilters();
        }    

        /// <summary>
        /// Each filter on chnIndex takes the next 4 bytes from dataIndex: a 16-bit little-endian
        /// crossover type, then a 16-bit little-endian frequency. Several filters on one channel
        /// read consecutive blocks in list order; DisableSend keeps these assignments from sending.
        /// </summary>
        public void LoadXOverFilterDataFromDescriptor(ushort chnIndex, int dataIndex, byte[] data)
        {
            DisableSend = true;

            NewFilterModel.EFilterType ftype = NewFilterModel.EFilterType.HIGH_PASS;
            NewFilterModel.EFilterOrder forder = NewFilterModel.EFilterOrder.SECOND_ORDER;
            NewFilterModel.EFilterShape fshape = NewFilterModel.EFilterShape.BUTTERWORTH_SHAPE;

            bool isActive = false;
            int ffreq = 0;

            foreach (NewFilterViewModel flt in Filters)
            {
                if (flt.ChnIndex == chnIndex)
                {
                    ftype = getXOverFilterTypeAsDescriptor(ref dataIndex, data, ref forder, ref fshape);
                    ffreq = getFilterFreqFromDescriptor(ref dataIndex, data);
                    // A DISABLED code marks the filter inactive but still applies the decoded
                    // frequency, shape and order.
                    isActive = (ftype == NewFilterModel.EFilterType.DISABLED) ? false : true;

                    flt.IsActive = isActive;
                    flt.Freq = ffreq;
                    flt.FilterShape = fshape;
                    flt.FilterOrder = forder;
                    flt.FilterType = ftype;
                }
            }
            DisableSend = false;
        }

        /// <summary>
        /// Only Linkwitz–Riley high- or low-pass filters of second, fourth or eighth order map to a
        /// crossover code; any other combination is encoded as DISABLED. It is the reverse of
        /// getXOverFilterTypeAsDescriptor.
        /// </summary>
        public UInt16 CalcXOverFilterTypeAsDescriptor(NewFilterViewModel f)
        {
            NewFilterModel.EXoverFilterType ftype = NewFilterModel.EXoverFilterType.DISABLED;

            NewFilterModel.EFilterShape filterShape = f.FilterShape;

            if(filterShape == NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE)
            {
                switch (f.FilterType)
                {
                    case NewFilterModel.EFilterType.HIGH_PASS:
                        switch (f.FilterOrder)
                
                        {                   
                            case NewFilterModel.EFilterOrder.SECOND_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.HPF_LR_12dB;
                                break;
                            case NewFilterModel.EFilterOrder.FOURTH_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.HPF_LR_24dB;
                                break;
                            case NewFilterModel.EFilterOrder.EIGHTH_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.HPF_LR_48dB;
                                break;
                        }
                        break;

                    case NewFilterModel.EFilterType.LOW_PASS:
                        switch (f.FilterOrder)
                        {                   
                            case NewFilterModel.EFilterOrder.SECOND_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.LPF_LR_12dB;
                                break;
                            case NewFilterModel.EFilterOrder.FOURTH_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.LPF_LR_24dB;
                                break;
                            case NewFilterModel.EFilterOrder.EIGHTH_ORDER:
                                ftype = NewFilterModel.EXoverFilterType.LPF_LR_48dB;
                                break;
                        }
                        break;
                }
            }

            return (ushort)ftype;
        }

        public ushort CalcFilterTypeAsDescriptor(NewFilterViewModel f)
        {
            return (ushort)f.FilterType;
        }

        public ushort CalcFilterFreqAsDescriptor(NewFilterViewModel f)
        {
            // Sent as a 16-bit value.
            return ((ushort)(f.Freq));
        }

        /// <summary>
        /// Reads a little-endian 16-bit code, so bytes 0x02 0x01 give 0x0102. Unknown codes and
        /// DISABLED both give a disabled filter with second order and Linkwitz–Riley shape.
        /// </summary>
        private NewFilterModel.EFilterType getXOverFilterTypeAsDescriptor(ref int dataIndex, byte[] data, ref NewFilterModel.EFilterOrder filterOrder, ref NewFilterModel.EFilterShape filterShape)
        {
            NewFilterModel.EFilterType ftype = NewFilterModel.EFilterType.DISABLED;
            NewFilterModel.EXoverFilterType type = (NewFilterModel.EXoverFilterType)(data[dataIndex + 1] << 8);
            type |= (NewFilterModel.EXoverFilterType)data[dataIndex];
            dataIndex += 2;

            switch (type)
            {
                case NewFilterModel.EXoverFilterType.HPF_LR_12dB:
                    ftype = NewFilterModel.EFilterType.HIGH_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.SECOND_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                case NewFilterModel.EXoverFilterType.HPF_LR_24dB:
                    ftype = NewFilterModel.EFilterType.HIGH_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.FOURTH_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                case NewFilterModel.EXoverFilterType.HPF_LR_48dB:
                    ftype = NewFilterModel.EFilterType.HIGH_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.EIGHTH_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                case NewFilterModel.EXoverFilterType.LPF_LR_12dB:
                    ftype = NewFilterModel.EFilterType.LOW_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.SECOND_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                case NewFilterModel.EXoverFilterType.LPF_LR_24dB:
                    ftype = NewFilterModel.EFilterType.LOW_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.FOURTH_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                case NewFilterModel.EXoverFilterType.LPF_LR_48dB:
                    ftype = NewFilterModel.EFilterType.LOW_PASS;
                    filterOrder = NewFilterModel.EFilterOrder.EIGHTH_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
                
                case NewFilterModel.EXoverFilterType.DISABLED:
                default:
                    ftype = NewFilterModel.EFilterType.DISABLED;
                    filterOrder = NewFilterModel.EFilterOrder.SECOND_ORDER;
                    filterShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;
                    break;
            }

            return ftype;
        }

        /// <summary>
        /// Casts the raw 16-bit value without checking it against the enum.
        /// </summary>
        private NewFilterModel.EFilterType getFilterTypeFromDescriptor(ref int dataIndex, byte[] data)
        {
            UInt16 type = (UInt16)(data[dataIndex+1] << 8);
            type |= data[dataIndex];
            dataIndex += 2;

            return (NewFilterModel.EFilterType)type;
        }

        /// <summary>
        /// Little-endian, so the result is between 0 and 65535; bytes 0xE8 0x03 give 1000.
        /// </summary>
        private int getFilterFreqFromDescriptor(ref int dataIndex, byte[] data)
        {
            UInt16 freq = (UInt16)(data[dataIndex + 1] << 8);
            freq |= data[dataIndex];
            dataIndex += 2;

            return freq;
        }

        /// <summary>
        /// RefChnIndex is updated before the base handler runs, so that handling sees the changed
        /// filter's channel.
        /// </summary>
        protected override void flt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NewFilterViewModel flt = sender as NewFilterViewModel;
            if (flt != null)
            {
                RefChnIndex = flt.ChnIndex;
            }

            base.flt_PropertyChanged(sender, e);
        }

        #region buffer

        /// <summary>
        /// Always writes exactly eight filters, so Filters must hold at least eight when enabled.
        /// When disabled, eight default filters are written in their place, and index advances by
        /// each filter's encoded size.
        /// </summary>
        public void ToBuffer(byte[] data, ref int index)
        {
            if(Disabled == true)
            {
                for (int i = 0; i < 8; i++)
                {
                    NewFilterModel nflt = new NewFilterModel();
                    NewFilterViewModel nflt_vm = new NewFilterViewModel(nflt, this);

                    nflt_vm.ToBuffer(data, ref index);
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    Filters[i].ToBuffer(data, ref index);
                }
            }
        }
        #endregion

        #region calculating filters

        /// <summary>
        /// Builds a header cell for one output in grid column colorIndex. Channel indexes 2–7 bind
        /// to output names 1–6; any other index leaves the property name empty.
        /// </summary>
        public TextBlock CreateOutputFiltersHeader(int colorIndex, int channelIndex, Color startColor, Color stopColor)
        {
            TextBlock textBlock = new TextBlock();

            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.Margin = new Thickness(1.0, 0.0, 1.0, 0.0);
            textBlock.Width = System.Double.NaN;
            textBlock.Height = 18;

            // Stop offsets run top (0.0) to bottom (1.0), so stopColor is at the top and
            // startColor at the bottom.
            LinearGradientBrush backgroundBrush = new LinearGradientBrush(
                new GradientStopCollection() {
                    new GradientStop(startColor, 1.0),
                    new GradientStop(stopColor, 0.0)
                });

            backgroundBrush.EndPoint = new Point(0.5, 1.0);
            backgroundBrush.StartPoint = new Point(0.5, 0.0);
            SolidColorBrush foregroundBrush = new SolidColorBrush();

            foregroundBrush.Color = Colors.White;

            textBlock.Foreground = foregroundBrush;

            textBlock.Background = backgroundBrush;
            {
                string propName = "";

                switch (channelIndex)
                {
                    case 2: propName = "AudioChannelName_Output1"; break;
                    case 3: propName = "AudioChannelName_Output2"; break;
                    case 4: propName = "AudioChannelName_Output3"; break;
                    case 5: propName = "AudioChannelName_Output4"; break;
                    case 6: propName = "AudioChannelName_Output5"; break;
                    case 7: propName = "AudioChannelName_Output6"; break;
                }
                Utilities.SetFrameworkElementBinding(textBlock, TextBlock.TextProperty, (AC26NViewModel)SOVM, propName);
            }

            Grid.SetColumn(textBlock, colorIndex);

            return textBlock;
        }        
        #endregion

        #region IAudioTool

        bool IAudioTool.DisableSendData
        {
            get
            {
                return DisableSend;
            }
            set
            {
                if (DisableSend != value)
                {
                    DisableSend = value;
                }
            }
        }
        int IAudioTool.ChnIndex
        {
            get
            {
                return RefChnIndex;
            }
        }
        System.Windows.Threading.DispatcherTimer IAudioTool.ThumbDragTimer
        {
            get
            {
                return ThumbDragTimer;
            }
        }

        /// <summary>
        /// Unlike EqSend2, this keeps RefChnIndex, which still holds the last changed filter's
        /// channel.
        /// </summary>
        void IAudioTool.SendData()
        {
            SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.CONFIRM1;

            eqSend(ref safe);
        }

        /// <summary>
        /// Returns the owner's crossover equalizer view model, which assumes the owner is an
        /// AC26NViewModel.
        /// </summary>
        IAudioTool IAudioTool.GetPairAudioTool()
        {
            return (sovm as AC26NViewModel).XOsEqVm;
        }

        /// <summary>
        /// Passes the request on only to filters on the given channel.
        /// </summary>
        internal void FirePairProperties(int chnIndex)
        {
            foreach (NewFilterViewModel flt in Filters)
            {
                if (flt.ChnIndex == chnIndex)
                {
                    flt.FirePairProperties();
                }
            }
        }

        /// <summary>
        /// Copies the channel's activation state to every filter on that channel.
        /// </summary>
        internal void ManageFiltersDeactivation(AudioChannelViewModel chnVm)
        {
            foreach (NewFilterViewModel flt in Filters)
            {
                if (flt.ChnIndex == chnVm.Index)
                {
                    flt.IsActivated = chnVm.IsActivated;
                }
            }
        }
        #endregion
    }
}
