/*
 * Presents one custom EQ algorithm to the views. It owns a CustomEqualizerViewModel for the filter
 * settings and turns Mute and Solo changes into commands on every synoptic object whose CustomEqId
 * matches that of the object bound to CustEq. Mute and Solo are not stored here: their getters ask
 * the application's SynopticViewModel, and that view model's CustomEqMute and CustomEqSolo
 * notifications are raised again as Mute and Solo. Opening the detail window binds CustEq to the
 * first object carrying this EQ's ID. Adding an object first detaches it from any custom EQ it
 * already belongs to.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NorroVia.Commands;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.Views;
using System.Windows.Controls.Primitives;

namespace NorroVia.ViewModels
{
    public class AlgoEqViewModel : AlgorithmViewModel
    {
        /// <summary>
        /// Filled once from MulticastManager at construction and passed to nothing in this class.
        /// </summary>
        private Byte _multicastAddress;

        public AlgoEqViewModel(AlgoEqModel _mdl, Type viewType)
            : base(_mdl, viewType)
        {
            // Custom EQ Settings
            this.CustEq = new CustomEqualizerViewModel(_mdl.CustomEqualizer, true, 8, 20, 20000);

            this.MulticastAddress = MulticastManager.GetAddress();

            App app = Application.Current as App;
            // Assumes Application.Current is an App whose svm already exists; otherwise the cast
            // result or the field access is null and this line throws.
            app.svm.PropertyChanged += new PropertyChangedEventHandler(svm_PropertyChanged);
        }
        /// <summary>
        /// Mute and Solo are computed from the synoptic view model, so its CustomEqMute and
        /// CustomEqSolo notifications are raised again under this object's property names to
        /// refresh bindings. Other property names are ignored.
        /// </summary>
        void svm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SynopticViewModel svm = sender as SynopticViewModel;
            if (svm != null)
            {
                switch (e.PropertyName)
                {
                    case "CustomEqMute":
                        OnPropertyChanged("Mute");
                        break;
                    case "CustomEqSolo":
                        OnPropertyChanged("Solo");
                        break;
                }
            }
        }

        public CustomEqualizerViewModel CustEq { get; set; }

        public Byte MulticastAddress
        {
            get { return this._multicastAddress; }
            set
            {
                if (value != this._multicastAddress)
                {
                    this._multicastAddress = value;
                    this.OnPropertyChanged("MulticastAddress");
                }
            }
        }

        /// <summary>
        /// Nullable because the value comes straight from IsCustomEqMuted; a null written here
        /// reaches SendMute, which returns without sending.
        /// </summary>
        public Nullable<bool> Mute
        {
            get
            {
                App app = Application.Current as App;
                return app.svm.IsCustomEqMuted(this);
            }
            set
            {
                if (value != Mute)
                {
                    App app = Application.Current as App;
                    // Answering No returns before anything is raised or sent, so the state stays
                    // as it was.
                    if (app.Option.MuteSendConfirm == true)
                    {
                        // mute confirm
                        MessageBoxResult result = MessageBox.Show(
                            "Confirm the sending of the Mute command?",
                            app.svm.AppNameByVersion(),
                            MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.No)
                            return;
                    }
                    this.OnPropertyChanged("Mute");
                    // Called without an address, so SendMute gets 255 and sets each matching
                    // object one by one.
                    this.SendMute(this.CustEq.SOVM, value);
                }
            }
        }
        /// <summary>
        /// Applies a mute value to every synoptic object that shares sovm's CustomEqId. With the
        /// default address 255, each object gets the value through its own Mute setter. With any
        /// other address, one multicast command covers the objects flagged Multicast, and only the
        /// remaining objects are set individually.
        /// </summary>
        public void SendMute(SynopticObjectViewModel sovm, Nullable<bool> _mute, Byte multicastAddress = 255)
        {
            if (!_mute.HasValue)
            {
                // ここにはこないはずですが。。。
                return;
            }

            bool flag_multi = true;
            // Limits the multicast command to one send, triggered by the first matching object
            // flagged Multicast.
            bool check_once = true;
            if (multicastAddress == 255)
            {
                flag_multi = false; // ストア/リコール/ダンプ等の問い合わせ要求コマンド発行時にはマルチキャスト不可
            }

            foreach (SynopticObjectViewModel _sovm in (Application.Current as App).svm.SynopticObjects)
            {
                if (_sovm.CustomEqId == sovm.CustomEqId)
                {
                    if (flag_multi == true)
                    {
                        if (check_once == true)
                        {
                            if (_sovm.ObjectModel.Identity.Multicast == true)
                            {
                                check_once = false;
                                (Application.Current as App).svm.SendMulticastMute(_mute.Value, multicastAddress);
                            }
                        }
                        // Objects outside multicast still need a direct command.
                        if (_sovm.ObjectModel.Identity.Multicast == false)
                        {
                            // Both flags are raised only around the assignment, so the object's
                            // Mute setter sees them set while it runs, and later user actions see
                            // them cleared.
                            _sovm.IgnoreMuteConfirm = true;
                            _sovm.IgnoreAltKey = true;
                            _sovm.Mute = _mute.Value;
                            _sovm.IgnoreMuteConfirm = false;
                            _sovm.IgnoreAltKey = false;
                        }
                    }
                    else
                    {
                        _sovm.IgnoreMuteConfirm = true;
                        _sovm.IgnoreAltKey = true;
                        _sovm.Mute = _mute.Value;
                        _sovm.IgnoreMuteConfirm = false;
                        _sovm.IgnoreAltKey = false;
                    }
                }
            }
        }
        /// <summary>
        /// Read from the synoptic view model. The setter raises Solo before calling SendSolo, and
        /// SendSolo can still be cancelled by its confirmation dialog.
        /// </summary>
        public bool Solo
        {
            get
            {
                App app = Application.Current as App;
                return app.svm.IsCustomEqSolo(this);
            }
            set
            {
                if (value != Solo)
                {
                    this.OnPropertyChanged("Solo");
                    this.SendSolo(this.CustEq.SOVM, value);
                }
            }
        }
        public void SendSolo(SynopticObjectViewModel sovm, bool _solo)
        {
            // The confirmation is asked only when at least one discovered controller reports
            // IsConnected; with none connected, the solo change goes through without a prompt.
            bool check_flag = false;
            foreach (ControllerViewModel controller in ((Application.Current as App).svm.DiscoveryVM.ConnectedControllers))
            {
                if (controller.IsConnected == true)
                {
                    check_flag = true;
                }
            }

            if ((Application.Current as App).Option.SoloSendConfirm == true && check_flag == true)
            {
                // solo confirm
                MessageBoxResult result = MessageBox.Show(
                    "Confirm the sending of the Solo command?",
                    (Application.Current as App).svm.AppNameByVersion(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                    return;
            }

            (Application.Current as App).svm.IsSendCustomEqSolo = true;
            // IsSendCustomEqSolo on the synoptic view model stays true for the whole loop and is
            // cleared at the end; a No in the dialog returns before it is set.
            if (_solo == true)
            {
                foreach (SynopticObjectViewModel _sovm in (Application.Current as App).svm.SynopticObjects)
                {
                    if (_sovm.CustomEqId == sovm.CustomEqId)
                    {
                        _sovm.ResetSoloMulti = false;
                        _sovm.IgnoreSoloConfirm = true; // マルチスレッド実行のコントロール用
                        _sovm.IgnoreAltKey = true;
                        // When switching on, CustomEqSoloMulti is set before Solo; when switching
                        // off, Solo is cleared before CustomEqSoloMulti. ResetSoloMulti is held
                        // false across both steps and restored afterwards.
                        _sovm.CustomEqSoloMulti = true;
                        _sovm.Solo = true;
                        _sovm.IgnoreAltKey = false;
                        _sovm.IgnoreSoloConfirm = false; // マルチスレッド実行のコントロール用
                        _sovm.ResetSoloMulti = true;
                    }
                }
            }
            else
            {
                foreach (SynopticObjectViewModel _sovm in (Application.Current as App).svm.SynopticObjects)
                {
                    if (_sovm.CustomEqId == sovm.CustomEqId)
                    {
                        _sovm.ResetSoloMulti = false;
                        _sovm.IgnoreSoloConfirm = true; // マルチスレッド実行のコントロール用
                        _sovm.IgnoreAltKey = true;
                        _sovm.Solo = false;
                        _sovm.CustomEqSoloMulti = false;
                        _sovm.IgnoreAltKey = false;
                        _sovm.IgnoreSoloConfirm = false; // マルチスレッド実行のコントロール用
                        _sovm.ResetSoloMulti = true;
                    }
                }
            }
            (Application.Current as App).svm.IsSendCustomEqSolo = false;
        }

        /// <summary>
        /// Brings an already open detail window for this instance to the front. Otherwise it binds
        /// CustEq to the first synoptic object carrying this EQ's ID (null if none) and shows a new
        /// window of ViewType, owned by the main window. ViewType must be a Window with a
        /// parameterless constructor.
        /// </summary>
        internal override void openAlgoDetail()
        {
            bool flag = false;
            foreach (Window child in Application.Current.Windows)
            {
                if (child.GetType() == this.ViewType)
                {
                    // Matching the type alone is not enough, since several instances can use the
                    // same view type; DataContext picks this instance's window.
                    if (child.DataContext == this)
                    {
                        child.Activate();
                        flag = true;
                        break;
                    }
                }
            }
            if (flag == false)
            {
                CustEq.SOVM = (Application.Current as App).svm.SynopticObjects.FirstOrDefault(x => (x.CustomEqId == this.ID));
                Window detail = (Window)Activator.CreateInstance(this.ViewType);
                detail.DataContext = this;
                detail.Owner = Application.Current.MainWindow;
                detail.Show();
            }
        }

        /// <summary>
        /// If the object is already linked to a custom EQ, it is removed from that EQ's algorithm
        /// through ObjDel before AddObject attaches it here. With no CustomEqId, or no EQ found for
        /// it, nothing is removed.
        /// </summary>
        private void sovmCustomEqCheck(SynopticObjectViewModel sovm)
        {
            if (sovm.CustomEqId != null)
            {
                bool isEq;
                AlgorithmViewModel ret = AlgorithmDataSource.GetAlgoEq(sovm.CustomEqId, null, out isEq);
                if (ret != null)
                {
                    ret.ObjDel(sovm, true);
                }
            }
        }
        internal override void AddObject(SynopticObjectViewModel sovm)
        {
            sovmCustomEqCheck(sovm);
            base.AddObject(sovm);
        }
    }

}
