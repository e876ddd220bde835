/*
 * An equalizer view model for a custom EQ shared by several synoptic objects. It routes send,
 * store and check to the bound object's custom EQ methods and, when GenEq is set, also sends the
 * filters with a filter header. Filter property changes arrive in
 * EqualizerViewModel_PropertyChanged, which marks the EQ changed, recalculates and redraws the
 * affected filters, and flags the object's screen as changed. On a ReqSend request it sends if
 * live filter sending is enabled. Drawing and removing filter layers covers every object in the
 * container that shares the bound object's CustomEqId.
 */
using System;
using System.ComponentModel;
using NorroVia.Models;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using DSP2;

namespace NorroVia.ViewModels
{
    public class CustomEqualizerViewModel : EqualizerViewModel
    {
        public CustomEqualizerViewModel() : base() { }
        public CustomEqualizerViewModel(EqualizerModel _mdl, bool _drawable = true, int _nf = 8, int _freqMin = 20, int _freqMax = 20000, bool _flag_lp_hp=true, bool enableNotify = false) :
            base(_mdl, _drawable, _nf, _freqMin, _freqMax, _flag_lp_hp, enableNotify) { }

        /// <summary>
        /// Both management features are switched off for this equalizer.
        /// </summary>
        public override bool IsGainDelayManagementEnabled { get { return false; } }
        public override bool IsStoreManagementEnabled { get { return false; } }

        public override void EqSend()
        {
            if (SOVM != null)
            {
                SOVM.ScreenCustomEqualizerChanged(false);
                // Each send starts from UNK; SendCustomEq fills the ref value, and the Disabled
                // setter reads it back.
                SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                SOVM.SendCustomEq(false, ref confirm);
            }

            // チャンネルディレイ用
            if (GenEq != null)
            {
                SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                GenEq.SendEq(ref confirm, CreateFilterHeader());
            }
        }
        public override void EqStore()
        {
            if (SOVM != null)
                SOVM.SaveCustomEq(false);
        }
        protected override void EqCheck()
        {
            if (SOVM != null)
                SOVM.CheckCustomEq();
        }
        public override bool Disabled
        {
            get { return base.Disabled; }
            set
            {
                // The new value is applied and sent first. If the send comes back as NO, the old
                // value is restored and the screen and binding are refreshed. Changed is then set
                // from whether the value survived, so a declined change sets it to false.
                if (value != mdl.Disabled)
                {
                    bool prevDisabled = mdl.Disabled;
                    mdl.Disabled = value;
                    OnPropertyChanged("Disabled");
                    if (SOVM != null)
                    {
                        SOVM.ScreenCustomEqualizerChanged(false);
                        SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                        SOVM.SendCustomEq(false, ref confirm);
                        if (confirm == SynopticObjectViewModel.EConfirm.NO)
                        {
                            mdl.Disabled = prevDisabled;
                            SOVM.ScreenCustomEqualizerChanged(false);
                            OnPropertyChanged("Disabled");
                        }
                    }
                    Changed = (mdl.Disabled != prevDisabled);
                }
            }
        }
        protected override void EqualizerViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            bool mod = false; // 変更したイベント
            FilterViewModel fvmChanged = sender as FilterViewModel;
            bool needDraw = false;

            // Handle drags are ignored entirely.
            if (e.PropertyName == "FilterHandleX" || e.PropertyName == "FilterHandleY")
                return;

            if (e.PropertyName == "FilterType" || e.PropertyName == "FilterOrder" || e.PropertyName == "IsActive")
            {
                // The enabled-filter count is checked on type and order changes, not on IsActive.
                if (e.PropertyName != "IsActive")
                    CheckEnabledFilterNum(); // フィルター総数のチェック
                // その他カスタムイコライザ操作
                Changed = true;
                UpdateCurrentFilter(fvmChanged);
                if (fvmChanged != null)
                {
                    fvmChanged.Calc();
                    needDraw = true;
                }
                mod = true;
            }
            bool freqModifieldFlag = false;
            // A frequency change recalculates every filter and later redraws the whole graph, not
            // only the changed filter.
            if (e.PropertyName == "Freq")
            {
                Changed = true;
                UpdateCurrentFilter(fvmChanged);
                RecalcAllFilters();
                freqModifieldFlag = true;
                mod = true;
            }
            // Gain, Bw and Q changes recalculate and draw only the changed filter.
            if (e.PropertyName == "Gain" || e.PropertyName == "Bw" || e.PropertyName == "Q")
            {
                Changed = true;
                UpdateCurrentFilter(fvmChanged);
                if (freqModifieldFlag == false && fvmChanged != null)
                {
                    fvmChanged.Calc();
                    needDraw = true;
                }
                mod = true;
            }
            if (e.PropertyName == "IsActive")
            {
                needDraw = true;
            }

            // A non-drawable equalizer draws nothing here, but change flags and sends still
            // happen.
            if (drawable == true)
            {
                if (needDraw == true && fvmChanged != null)
                {
                    fvmChanged.Draw(spectrumGraphData.Spectrum);
                    DrawResult();
                }
            }
            if (drawable == true)
            {
                if (freqModifieldFlag == true)
                {
                    DrawAll();
                }
            }
            if (SOVM != null)
            {
                if (mod == true)
                {
                    SOVM.ScreenCustomEqualizerChanged(false);
                }
            }
            if (e.PropertyName == "ReqSend")
            {
                // The request flag is cleared in both branches, whether or not anything is sent.
                // Sending also needs disableSend to be false and the EqFilterLive option to be on.
                if (SOVM != null || GenEq != null)
                {
                    if (fvmChanged.ReqSend == true)
                    {
                        fvmChanged.ReqSend = false;
                        if (disableSend == false && (Application.Current as App).Option.EqFilterLive == true)
                        {
                            SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                            if (SOVM != null)
                            {
                                SOVM.SendCustomEq(false, ref confirm);
                            }
                            if (GenEq != null)
                            {
                                GenEq.SendEq(ref confirm, CreateFilterHeader());
                            }
                        }
                    }
                }
                else
                {
                    if (fvmChanged.ReqSend == true)
                    {
                        fvmChanged.ReqSend = false;
                    }
                }
            }
        }
        /// <summary>
        /// disableSend and each filter's DisableSend suppress per-filter sends while the copy runs,
        /// so the whole model goes out in one EqSend at the end. Each filter is matched to
        /// m.Filters by its Index.
        /// </summary>
        public override void CopyFrom(NorroVia.Models.EqualizerModel m)
        {
            disableSend = true;
            foreach (FilterViewModel f in Filters)
            {
                f.DisableSend = true;
                f.CopyFrom(m.Filters[f.Index]);
                f.DisableSend = false;
            }
            disableSend = false;
            EqSend();
        }
        /// <summary>
        /// Clears the canvas, then draws only the bound object if it has no CustomEqId; otherwise
        /// it draws every object in its container that shares that ID.
        /// </summary>
        public override void DrawFilterLayer(Canvas m_filter)
        {
            m_filter.Children.Clear();

            if (SOVM != null)
            {
                if (SOVM.CustomEqId == null)
                {
                    addFilterLayer(m_filter, SOVM);
                }
                else
                {
                    if (SOVM.ContainerViewModel != null)
                    {
                        foreach (SynopticObjectViewModel sovm in SOVM.ContainerViewModel.SynopticObjects)
                        {
                            if (sovm.CustomEqId == SOVM.CustomEqId)
                            {
                                addFilterLayer(m_filter, sovm);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors DrawFilterLayer, removing the same set of layers without clearing a canvas.
        /// </summary>
        public override void RemoveFilterLayer()
        {
            if (SOVM != null)
            {
                if (SOVM.CustomEqId == null)
                {
                    removeFilterLayer(SOVM);
                }
                else
                {
                    if (SOVM.ContainerViewModel != null)
                    {
                        foreach (SynopticObjectViewModel sovm in SOVM.ContainerViewModel.SynopticObjects)
                        {
                            if (sovm.CustomEqId == SOVM.CustomEqId)
                            {
                                removeFilterLayer(sovm);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// データのマッチング
        /// </summary>
        public override void MatchFrom(EqualizerModel _arg)
        {
            // Pairs filters by position, so _arg needs at least as many filters as this equalizer
            // has.
            for (int i = 0; i < Filters.Count; i++)
            {
                filters[i].MatchFrom(_arg.Filters[i]);
            }
        }
        /// <summary>
        /// A preset change requests a redraw of the filter layer. An object whose CustomEqId
        /// becomes null is unsubscribed, and a redraw is requested as well.
        /// </summary>
        protected override void sovm_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Preset")
            {
                OnPropertyChanged("DrawFilterLayer");
            }
            if (e.PropertyName == "CustomEqID")
            {
                SynopticObjectViewModel sovm = sender as SynopticObjectViewModel;
                if (sovm != null)
                {
                    if (sovm.CustomEqId == null)
                    {
                        sovm.PropertyChanged -= sovm_PropertyChanged;
                        OnPropertyChanged("DrawFilterLayer");
                    }
                }
            }
        }
    }
}
