/*
 * Wraps one SynopticObjectModel as the view model of a device on the synoptic canvas. It exposes
 * the device's position, identity, mute and solo, fault and equalizer state to WPF bindings, and
 * turns user changes into CommandModel packets queued on the object's controller. Equalizer edits
 * go through ScreenEqualizerChanged, which computes the requested CRC from a throwaway copy of the
 * model. SendEq and SendCustomEq then compare that CRC with the one the device last reported and
 * send to one device, multicast to a group, or recurse over the members. Device replies come back
 * through SetBridge and SetBridgeError, which update CRCs, counters and popups and drive the
 * firmware-upgrade sequence started by FirmwareUpgrade. Objects form chains through Next and Prev
 * unique ids, with 65535 meaning no link, and share state through the App singleton, the container
 * SynopticViewModel and the static data sources.
 */
using System;
using System.Windows.Input;
using NorroVia.Commands;
using NorroVia.Models;
using NorroVia.Views;
using System.Windows;
using NorroVia.Utils;
using System.Collections.Generic;
using System.IO;
using System.Windows.Documents;
using System.Runtime.Serialization;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using NorroVia.UserControls;
using NorroVia.Converters;
using System.Timers;
using System.Windows.Threading;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// In this class only detailMode carries DataMember, so it is the one field written by
    /// data-contract serialization; everything else comes from the model or from live device
    /// traffic.
    /// </summary>
    [DataContract]
    public class SynopticObjectViewModel : ViewModelBase
    {
        /// <summary>
        /// Default countdown that PresetStartIgnore loads into ignorePreset when it is called
        /// without a step; being static, one value serves every instance.
        /// </summary>
        protected static uint IGNORE_STEP = 20;

        /// <summary>
        /// The drawn control for this object; PosHierarchy reads its DesiredSize height to place
        /// the next object of the chain just below it.
        /// </summary>
        public UserControl UC { get; set; }

        /// <summary>
        /// Countdown set by PresetStartIgnore, either IGNORE_STEP or the explicit step passed in;
        /// derived classes read it.
        /// </summary>
        protected uint ignorePreset;

        [DataMemberAttribute()]
        public EDetailMode detailMode;

        public enum EDetailMode
        {
            ModeDefault = 0,
            ModeExpand = 1,
            ModeStandAlone = 2,
            ALL = 3,
            Dimmer = 4
        };

        /// <summary>
        /// Used as an index into the brushes array below, so the enum order must match the array
        /// order: NULL is index 0 and selects a null brush.
        /// </summary>
        public enum EBrushes
        {
            NULL=0,
            GREEN=1,
            YELLOW=2,
            RED=3
        };
        /// <summary>
        /// Shared by every instance; entry 0 is null so EBrushes.NULL gives no brush at all rather
        /// than a transparent one.
        /// </summary>
        protected static Brush[] brushes =
        { 
            null,
            new SolidColorBrush(Colors.Green),
            new SolidColorBrush(Colors.Yellow),
            new SolidColorBrush(Colors.Red) 
        };

        private ContextMenu objectContextMenu=null;
        /// <summary>
        /// OpenMenuExecuted opens this menu and the Selected setter closes it on deselection; both
        /// dereference it, so it must be assigned before either can run.
        /// </summary>
        public ContextMenu ObjectContextMenu
        {
            get
            {
                return objectContextMenu;
            }
            set
            {
                if (objectContextMenu != value)
                {
                    objectContextMenu = value;
                    OnPropertyChanged("ObjectContextMenu");
                }
            }
        }

        private bool ignoreMuteExclusive = false;
        /// <summary>
        /// A derived class that returns true makes the Mute setter ignore every change once its
        /// RWflag and ID checks have run; the base class always allows mute changes.
        /// </summary>
        protected virtual bool muteExclusive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Plain flag with no change notification, so bindings do not see updates made after they
        /// first read it.
        /// </summary>
        public bool IgnoreMuteExclusive
        {
            get
            {
                return ignoreMuteExclusive;
            }
            set
            {
                if (ignoreMuteExclusive != value)
                {
                    ignoreMuteExclusive = value;
                }
            }
        }

        /// <summary>
        /// Starts collapsed; together with detailMode ModeExpand, Visible is the expanded state for
        /// which no verbose-status request is sent.
        /// </summary>
        private Visibility expansionVisibility = System.Windows.Visibility.Collapsed;

        public Visibility ExpansionVisibility
        {
            get
            {
                return expansionVisibility;
            }
            set
            {
                if (value != expansionVisibility)
                {
                    expansionVisibility = value;
                    OnPropertyChanged("ExpansionVisibility");
                }
            }
        }

        protected bool rwflag = true;

        /// <summary>
        /// In concert mode with the read-only option on, the getter reports false whatever rwflag
        /// holds, so every write guarded by RWflag (Mute, MuteEx, SendEq, SendCustomEq, SendPreset,
        /// joining a group) is blocked without rwflag itself changing.
        /// </summary>
        public bool RWflag
        {
            get
            {
                if (((App)App.Current).svm.IsModeConcert && ((App)App.Current).Option.ReadOnly)
                {
                    return false;
                }
                return rwflag;
            }
            set
            {
                if (rwflag != value)
                {
                    rwflag = value;
                    OnPropertyChanged("RWflag");
                }
            }
        }

        /// <summary>
        /// Lets callers refresh bindings after the concert or read-only options change, since the
        /// getter reads those options and nothing else raises a notification for them.
        /// </summary>
        public void FireRWFlag()
        {
            OnPropertyChanged("RWFlag");
        }

        /// <summary>
        /// Kept on the model so MatchReadOnlyStuff can copy it from a matched model; the right-hand
        /// icon panel shows it through OverrideIconConverter.
        /// </summary>
        public bool OverrideStatus
        {
            get
            {
                return synopticObject.OverrideStatus;
            }
            set
            {
                if (synopticObject.OverrideStatus != value)
                {
                    synopticObject.OverrideStatus = value;
                    OnPropertyChanged("OverrideStatus");
                }
            }
        }

        private bool statusDisabled = false;
        public bool StatusDisabled
        {
            get
            {
                return statusDisabled;
            }
            set
            {
                if (value != statusDisabled)
                {
                    statusDisabled = value;
                }
            }
        }

        public bool Flag { get; set; }

        /// <summary>
        /// Multicast addresses this object has been told to join. SetMulticastAddress adds to it,
        /// and address 0 clears it; RemoveMulticastAddress only drops entries from this list and
        /// sends nothing to the device.
        /// </summary>
        private List<Byte> multicastAddressList = new List<byte>();
        public bool IsMulticast(Byte address)
        {
            return multicastAddressList.Contains(address);
        }

        protected SynopticObjectModel synopticObject = null;

        /// <summary>
        /// The model is the only store: the setter compares against the getter, writes through, and
        /// also raises MatchedTooltipString because that text is derived from the match state.
        /// </summary>
        public SynopticObjectModel.EMatchStatus Matched
        {
            get
            {
                return synopticObject.Matched;
            }
            set
            {
                if (value != Matched)
                {
                    synopticObject.Matched = value;
                    OnPropertyChanged("Matched");
                    OnPropertyChanged("MatchedTooltipString");
                }
            }
        }

        /// <summary>
        /// For NOT_MATCHED_DIFFERENT it names the device found in place of the expected one, using
        /// MatchedDifferent's description and id when set; a status with no case here falls through
        /// to "?".
        /// </summary>
        public string MatchedTooltipString
        {
            get
            {
                switch (Matched)
                {
                    case SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                        if (MatchedDifferent != null)
                        {
                            string str = MatchedDifferent.Identity.Description.ToString() + " (" + MatchedDifferent.GetStringId() + ") found";
                            return str;
                        }
                        return "Different device found";
                    case SynopticObjectModel.EMatchStatus.MATCHED:
                        return "Matched device";

                    case SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                        return "Device not present";

                    case SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS:
                        return "Device not expected";
                }
                return "?";
            }
        }

        /// <summary>
        /// Requested CRC, i.e. the CRC of the equalizer as the screen wants it, computed by
        /// GetEqCrc. Comparing it with UserEqCrc, the CRC the device last reported or acknowledged,
        /// gives IsEqualizerSynchronized, which is why the setter raises that too.
        /// </summary>
        public short UserEqCrcReq
        {
            get
            {
                return synopticObject.UserEqCrcReq;
            }
            set
            {
                if (value != synopticObject.UserEqCrcReq)
                {
                    synopticObject.UserEqCrcReq = value;
                    OnPropertyChanged("UserEqCrcReq");
                    OnPropertyChanged("IsEqualizerSynchronized");
                }
            }
        }

        /// <summary>
        /// Custom-equalizer counterpart of UserEqCrcReq. Besides its own synchronization flag it
        /// also raises IsEqualizerSynchronized, whose getter compares only the user CRCs.
        /// </summary>
        public short CustomEqCrcReq
        {
            get
            {
                return synopticObject.CustomEqCrcReq;
            }
            set
            {
                if (value != synopticObject.CustomEqCrcReq)
                {
                    synopticObject.CustomEqCrcReq = value;
                    OnPropertyChanged("CustomEqCrcReq");
                    OnPropertyChanged("IsCustomEqualizerSynchronized");
                    OnPropertyChanged("IsEqualizerSynchronized");
                }
            }
        }

        /// <summary>
        /// Device-side user CRC: set from CMD_GET_CRC_USER_EQ replies and startup, or copied from
        /// UserEqCrcReq when SetBridge sees a user-eq send acknowledged.
        /// </summary>
        public short UserEqCrc
        {
            get
            {
                return synopticObject.UserEqCrc;
            }
            set
            {
                if (value != synopticObject.UserEqCrc)
                {
                    synopticObject.UserEqCrc = value;
                    OnPropertyChanged("UserEqCrc");
                    OnPropertyChanged("IsEqualizerSynchronized");
                }
            }
        }

        /// <summary>
        /// Device-side custom CRC, set the same ways as UserEqCrc from the custom-eq commands and
        /// replies.
        /// </summary>
        public short CustomEqCrc
        {
            get
            {
                return synopticObject.CustomEqCrc;
            }
            set
            {
                if (value != synopticObject.CustomEqCrc)
                {
                    synopticObject.CustomEqCrc = value;
                    OnPropertyChanged("CustomEqCrc");
                    OnPropertyChanged("IsCustomEqualizerSynchronized");
                    OnPropertyChanged("IsEqualizerSynchronized");
                }
            }
        }

        /// <summary>
        /// CRC recorded when the device acknowledged a save (SetBridge copies UserEqCrc here on
        /// CMD_SAVE_USER_EQ); SaveEq compares against it to skip saves of an unchanged curve. No
        /// notification is raised.
        /// </summary>
        public short UserEqCrcSaved
        {
            get
            {
                return synopticObject.UserEqCrcSaved;
            }
            set
            {
                synopticObject.UserEqCrcSaved = value;
            }
        }

        public short CustomEqCrcSaved
        {
            get
            {
                return synopticObject.CustomEqCrcSaved;
            }
            set
            {
                synopticObject.CustomEqCrcSaved = value;
            }
        }

        /// <summary>
        /// While false, SaveEq queues a save whatever the saved CRC holds; SaveCustomEq reads
        /// CustomEqCrcSavedFlag the same way.
        /// </summary>
        public bool UserEqCrcSavedFlag
        {
            get
            {
                return synopticObject.UserEqCrcSavedFlag;
            }
            set
            {
                synopticObject.UserEqCrcSavedFlag = value;
            }
        }

        public bool CustomEqCrcSavedFlag
        {
            get
            {
                return synopticObject.CustomEqCrcSavedFlag;
            }
            set
            {
                synopticObject.CustomEqCrcSavedFlag = value;
            }
        }

        /// <summary>
        /// Declares both equalizers in sync by copying the device CRCs into the requested ones, so
        /// the next SendEq and SendCustomEq return at their CRC comparison. The string form is
        /// raised here because neither CRC setter raises IsEqualizerSynchronizedString.
        /// </summary>
        public void ForceSynchronized()
        {
            UserEqCrcReq = this.UserEqCrc;
            OnPropertyChanged("IsEqualizerSynchronized");
            CustomEqCrcReq = this.CustomEqCrc;
            OnPropertyChanged("IsEqualizerSynchronizedString");
        }

        /// <summary>
        /// utilizzato per i soli simboli di sincronizzazione
        /// </summary>
        public string IsEqualizerSynchronizedString
        {
            // Shows "!" only for an explicit false; a null from IsEqualizerSynchronized
            // (communication fault) does not equal false, so a faulted device shows a blank.
            get
            {
                if (IsEqualizerSynchronized == false)
                {
                    return "!";
                }
                else
                {
                    return " ";
                }
            }
        }
        /// <summary>
        /// utilizzato per i soli simboli di sincronizzazione
        /// </summary>
        public string IsCustomEqualizerSynchronizedString
        {
            // Same rule as IsEqualizerSynchronizedString: "!CEQ" only for an explicit false, blank
            // for true or for null during a fault.
            get
            {
                if (IsCustomEqualizerSynchronized == false)
                {
                    return "!CEQ";
                }
                else
                {
                    return " ";
                }
            }
        }
        /// <summary>
        /// per filtri in sintesi e bypass override
        /// </summary>
        public virtual Boolean? IsEqualizerSynchronized
        {
            // Three-valued: null while CommStatusFault is true, so the view can show an unknown
            // state instead of a stale comparison; otherwise true when requested and device user
            // CRCs are equal, e.g. 0x1A2B against 0x1A2B gives true and against 0x1A2C false.
            get
            {
                if (CommStatusFault == true)
                {
                    return null;
                }
                return (UserEqCrcReq == UserEqCrc);
            }
        }
        /// <summary>
        /// per filtri in sintesi e bypass override
        /// </summary>
        public virtual Boolean? IsCustomEqualizerSynchronized
        {
            // Same three-valued rule as IsEqualizerSynchronized, applied to CustomEqCrcReq and
            // CustomEqCrc.
            get
            {
                if (CommStatusFault == true)
                {
                    return null;
                }
                return (CustomEqCrcReq == CustomEqCrc);
            }
        }


        /// <summary>
        /// Built once by the model constructor around obj.Signal; the parameterless constructor
        /// leaves it null, so every member that touches Signal needs an instance made with a model.
        /// </summary>
        AudioSignalViewModel signal;
        public AudioSignalViewModel Signal
        {
            get
            {
                return signal;
            }
        }
        /// <summary>
        /// The synoptic view model holding this object. Many paths (solo, multicast, group fan-out)
        /// check it for null and skip their work when it is unset; others, such as
        /// OpenMenuExecuted, GetNext and the group hand-over, use it directly and need it set.
        /// </summary>
        public SynopticViewModel ContainerViewModel { get; set; }

        private DelegateCommand openDetailCommand;
        /// <summary>
        /// Created lazily on first read so that bindings share one command instance.
        /// </summary>
        public DelegateCommand OpenDetailCommand
        {
            get
            {
                if (openDetailCommand == null)
                    openDetailCommand = new DelegateCommand(OpenDetailCommandExecute);
                return openDetailCommand;
            }
        }

        /// <summary>
        /// A grouped object opens, or brings forward, the shared group window instead of its own
        /// detail. An ungrouped one asks the container view to show its detail and then clicks the
        /// ExpandButton in DetailView; without a ContainerView nothing happens.
        /// </summary>
        private void OpenDetailCommandExecute()
        {
            if (Group != 0)
            {
                GroupDetailViewOpen();
            }
            else
            {
                if (ContainerView != null)
                {
                    ContainerView.DetailViewOpen(this);
                    ExpandDetailView();
                }
            }
        }

        private DelegateCommand menuOpenCommand;
        public DelegateCommand MenuOpenCommand
        {
            get
            {
                if (menuOpenCommand == null)
                {
                    menuOpenCommand = new DelegateCommand(OpenMenuExecuted);
                }
                return menuOpenCommand;
            }
        }

        /// <summary>
        /// Selects this object first so the menu acts on it; the four false flags go to the
        /// container's Select, which defines their meaning.
        /// </summary>
        internal void OpenMenuExecuted()
        {
            ContainerViewModel.Select(this, false, false, false, false);
            ObjectContextMenu.IsOpen = true;
        }

        /// <summary>
        /// When set, as with CustomEqSoloMulti, the Solo setter treats a change as multi-solo even
        /// with no Ctrl key held; ResetSoloMulti clears both flags at the start of the next Solo
        /// set.
        /// </summary>
        private bool groupSoloMulti = false;
        public bool GroupSoloMulti
        {
            get
            {
                return groupSoloMulti;
            }
            set
            {
                if (value != groupSoloMulti)
                {
                    groupSoloMulti = value;
                }
            }
        }

        private bool customEqSoloMulti = false;
        public bool CustomEqSoloMulti
        {
            get
            {
                return customEqSoloMulti;
            }
            set
            {
                if (value != customEqSoloMulti)
                {
                    customEqSoloMulti = value;
                }
            }
        }

        protected bool ignoreAltKey = false;
        public bool IgnoreAltKey
        {
            get
            {
                return ignoreAltKey;
            }
            set
            {
                if (value != ignoreAltKey)
                {
                    ignoreAltKey = value;
                }
            }
        }

        /// <summary>
        /// One-shot: IgnoreSoloChange sets it so the next Solo change updates the state and
        /// bindings without calling SendSolo; the Solo setter clears it at the end of every path
        /// that is not a group solo.
        /// </summary>
        protected bool ignoreSoloChange = false;
        public void IgnoreSoloChange()
        {
            ignoreSoloChange = true;
        }

        private bool ignoreSoloConfirm = false;
        public bool IgnoreSoloConfirm
        {
            get
            {
                return ignoreSoloConfirm;
            }
            set
            {
                if (ignoreSoloConfirm != value)
                {
                    ignoreSoloConfirm = value;
                }
            }
        }

        /// <summary>
        /// Read at the top of the Solo setter; when true, both sticky multi-solo flags are cleared
        /// before multi is decided.
        /// </summary>
        public bool ResetSoloMulti
        {
            get;
            set;
        }

        private bool ignoreMuteConfirm = false;
        public bool IgnoreMuteConfirm
        {
            get
            {
                return ignoreMuteConfirm;
            }
            set
            {
                if (ignoreMuteConfirm != value)
                {
                    ignoreMuteConfirm = value;
                }
            }
        }

        private bool ignoreConfirmCardioid = false;
        public bool IgnoreConfirmCardioid
        {
            get
            {
                return ignoreConfirmCardioid;
            }
            set
            {
                if (ignoreConfirmCardioid != value)
                {
                    ignoreConfirmCardioid = value;
                }
            }
        }

        private bool multiViewSelectionEnable = false;
        public bool MultiViewSelectionEnable
        {
            get
            {
                return multiViewSelectionEnable;
            }
            set
            {
                multiViewSelectionEnable = value;
            }
        }

        /// <summary>
        /// With multi-view selection on, the controller of the first selected object stands for the
        /// whole selection, so Selection must then hold at least one entry; otherwise this object's
        /// own controller is used.
        /// </summary>
        public bool IsControllerConnected
        {
            get
            {
                if (Selection != null)
                {
                    ControllerViewModel controller = ((App)App.Current).GetController(Selection[0].ControllerID);
                    return controller.IsConnected;
                }
                else
                {
                    ControllerViewModel controller = ((App)App.Current).GetController(ControllerID);
                    return controller.IsConnected;
                }
            }
        }

        private Boolean solo;
        public Boolean Solo
        {
            get
            {
                return solo;
            }

            set
            {
                // The controller is looked up up front only to decide, below, whether a
                // confirmation dialog is worth showing.
                ControllerViewModel controller = ((App)App.Current).GetController(this.ControllerID);
                bool multi = false;
                // Clearing happens before the flags are read, so a caller can force a single solo
                // even after an earlier multi-solo.
                if (ResetSoloMulti)
                {
                    GroupSoloMulti = false;
                    CustomEqSoloMulti = false;
                }
                // && binds tighter than ||, so multi is true for Ctrl held while some solo is
                // already present, or for either sticky flag alone; e.g. GroupSoloMulti true with
                // no key held still gives multi true.
                if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && ContainerViewModel.SoloIsPresent != 0 || GroupSoloMulti || CustomEqSoloMulti)
                {
                    multi = true;
                }
                bool groupSolo = false;
                // Alt on a grouped object turns the change into a group solo and cancels multi;
                // IgnoreAltKey lets callers bypass the live keyboard state.
                if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && !ignoreAltKey && Group!=0)
                {
                    groupSolo = true;
                    multi = false;
                }
                // Asked only when the option is on, not suppressed and the controller is
                // connected; answering No returns before anything changes, including the
                // ignoreSoloChange flag.
                if (((App)App.Current).Option.SoloSendConfirm && !ignoreSoloConfirm && controller.IsConnected)
                {
                   if (MessageBox.Show("Confirm the sending of the Solo command?", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                // A group solo goes to the container for the whole group and leaves this object's
                // solo field untouched.
                if (groupSolo)
                {
                    if (ContainerViewModel != null)
                    {
                        ContainerViewModel.SendGroupSolo(this, value);
                    }
                }
                else
                {
                    if (ContainerViewModel != null)
                    {
                        // When nothing in the container is soloed yet (SoloIsPresent 0), the
                        // container's SaveMute runs before this first solo is applied.
                        if ((value == true) && (ContainerViewModel.SoloIsPresent == 0))
                        {
                            ContainerViewModel.SaveMute();
                        }
                    }
                    // State and notifications change only on a real change; the group and
                    // custom-eq solo bindings are raised only when the object belongs to one.
                    if (value != solo)
                    {
                        solo = value;
                        OnPropertyChanged("Solo");
                        OnPropertyChanged("SoloGroup");
                        if (!ignoreSoloChange)
                        {
                            SendSolo(multi);
                        }

                        if (!NotGrouped)
                        {
                            OnPropertyChanged("GroupSolo");
                        }
                        if (!NotCustomEq)
                        {
                            OnPropertyChanged("CustomEqSolo");
                        }
                    }
                    // Reset even when the value did not change, so an IgnoreSoloChange call never
                    // carries over to a later set.
                    ignoreSoloChange = false;
                }
            }
        }

        /// <summary>
        /// per avere il popup message
        /// </summary>
        private bool popupIsOpen;
        /// <summary>
        /// Each false-to-true change starts its own 2-second System.Timers.Timer whose Elapsed
        /// handler closes the popup, so a message stays up for about two seconds.
        /// </summary>
        public bool PopupIsOpen
        {
            get
            {
                return popupIsOpen;
            }
            set
            {
                if (value != popupIsOpen)
                {
                    popupIsOpen = value;
                    if (value == true)
                    {
                        System.Timers.Timer aTimer =
                            new System.Timers.Timer(2000);
                        aTimer.Elapsed += dt_Tick;
                        aTimer.Enabled = true;
                    }
                    OnPropertyChanged("PopupIsOpen");
                }
            }
        }

        /// <summary>
        /// Stops the timer that fired, since a System.Timers.Timer repeats by default; with no
        /// SynchronizingObject set, Elapsed is raised on a thread-pool thread.
        /// </summary>
        void dt_Tick(object sender, EventArgs e)
        {
            (sender as System.Timers.Timer).Stop();
            PopupIsOpen = false;
        }

        private string popupMessage;
        public string PopupMessage
        {
            get
            {
                return popupMessage;
            }
            set
            {
                if (popupMessage != value)
                {
                    popupMessage = value;
                    OnPropertyChanged("PopupMessage");
                }
            }
        }

        /// <summary>
        /// Forza la visualizzazione di RED in qualunque condizione logica
        /// </summary>
        public bool ForceError
        {
            // Stored on the model; CommStatusFault returns true whenever it is set, unless the
            // application-wide HwFaultCheat hides faults.
            get
            {
                return this.ObjectModel.ForceError;
            }
            set
            {
                // CommStatusFault is raised as well because its value depends on this flag.
                // Setting it is logged at debug level; SetBridgeError sets it when CRC or save
                // queries fail, and a null CommStatusFault clears it.
                if (value != this.ObjectModel.ForceError)
                {
                    this.ObjectModel.ForceError = value;
                    OnPropertyChanged("ForceError");
                    OnPropertyChanged("CommStatusFault");

                    if (ForceError)
                    {
                        App app_current = ((App)App.Current);
                        app_current.Log.Log(GetStringId() + " disabled", KindStringPair.EKind.DEBUG);
                    }
                }
            }
        }

        /// <summary>
        /// Questo parametro wrappa il parametro del modello
        /// Il valore viene determinato dinamicamente dalla presenza di comunicazione o meno
        /// Non memorizza alcuno stato
        /// </summary>
        private int comErrorCount = 0;
        /// <summary>
        /// Deadline 30 seconds after the last fault transition; while faults keep arriving it is
        /// moved forward only once it has passed.
        /// </summary>
        private DateTime comErrorTime;
        public Boolean? CommStatusFault
        {
            // Priority order: HwFaultCheat forces false, then ForceError forces true, then the
            // model's ComError, which may itself be null for unknown, is returned.
            get
            {
                App app_current = ((App)App.Current);
                if (app_current.HwFaultCheat)
                {
                    return false;
                }
                if (this.ObjectModel.ForceError)
                {
                    return true;
                }
                return ObjectModel.ComError;
            }
            set
            {
                // Null is the unknown or offline state; it also clears ForceError so a forced
                // fault does not survive going offline.
                if (value == null)
                {
                    this.ObjectModel.ForceError = false;
                }
                // Only a real change is stored and announced; both synchronization properties are
                // raised because they return null while faulted.
                if (value != ObjectModel.ComError)
                {
                    ObjectModel.ComError = value;
                    OnPropertyChanged("CommStatusFault");
                    OnPropertyChanged("IsEqualizerSynchronized");
                    OnPropertyChanged("IsCustomEqualizerSynchronized");
                    // Any change to true or false restarts the 30-second window.
                    if (value != null)
                    {
                        this.comErrorTime = DateTime.Now.AddSeconds(30.0);
                    }
                }
                // Each true assignment counts one more error even when the state did not change;
                // false or null resets the count, e.g. true, true, false gives 1, 2, 0.
                if (value == true)
                {
                    comErrorCount++;
                    if (DateTime.Now > comErrorTime)
                    {
                        comErrorTime = DateTime.Now.AddSeconds(30.0); //tento poi ogni 30 secondi
                    }
                }
                else
                {
                    comErrorCount = 0;
                }
            }
        }

        
        /// <summary>
        /// Backing flag; the getter hides it behind HwFaultCheat the same way CommStatusFault does.
        /// </summary>
        protected bool generalHwFault = false;
        public bool GeneralHwFault
        {
            get
            {
                App app_current = ((App)App.Current);
                if (app_current.HwFaultCheat)
                {
                    return false;
                }
                return generalHwFault;
            }
            set
            {
                if (generalHwFault != value)
                {
                    generalHwFault = value;
                    OnPropertyChanged("GeneralHwFault");
                }
            }
        }

        /// <summary>
        /// modo indipendente - non per grup
        /// </summary>
        EqualizerViewModel evm = null;
        /// <summary>
        /// These two cached view models, evm and ceqvm, are built lazily by Equalizer and
        /// CustomEqualizer. Setting either to null forces a rebuild on the next read, while the
        /// Clean methods also unhook the handler and clear the filters.
        /// </summary>
        CustomEqualizerViewModel ceqvm = null;
        /// <summary>
        /// Unhooks before dropping the reference so the discarded view model no longer calls
        /// eq_PropertyChanged.
        /// </summary>
        public void EqualizerClean()
        {
            if (evm != null)
            {
                evm.PropertyChanged -= eq_PropertyChanged;
                evm.CleanFilters();
                evm = null;
            }
        }

        public void CustomEqualizerClean()
        {
            if (ceqvm != null)
            {
                ceqvm.PropertyChanged -= ceq_PropertyChanged;
                ceqvm.CleanFilters();
                ceqvm = null;
            }
        }

        /// <summary>
        /// Rebuilds when there is no cached view model or it wraps a different model instance than
        /// the object model now holds. This happens after SynchronizeWithGroup, CopyFrom or a
        /// failed read replaces synopticObject.Equalizer. A missing model is first replaced by a
        /// new EqualizerModel(8, 8).
        /// </summary>
        public EqualizerViewModel Equalizer
        {
            get
            {
                bool ok = true;
                if (evm == null)
                {
                    ok = false;
                }
                else if (evm.Model != this.ObjectModel.Equalizer)
                {
                    ok = false;
                }
                if (ok == false)
                {
                    EqualizerClean();
                    if (synopticObject.Equalizer == null)
                    {
                        synopticObject.Equalizer = new EqualizerModel(8, 8);
                    }
                    evm = new EqualizerViewModel(synopticObject.Equalizer, true, 8, 20, 20000, true); //true-enableNotify
                    // The back-reference lets the equalizer view model reach this object, e.g. for
                    // sampling frequency and totals.
                    evm.SOVM = this;
                    evm.PropertyChanged += eq_PropertyChanged;
                }
                return evm;
            }
        }

        /// <summary>
        /// Same rebuild rule as Equalizer, applied to the custom equalizer model and ceqvm.
        /// </summary>
        public CustomEqualizerViewModel CustomEqualizer
        {
            get
            {
                bool ok = true;
                if (ceqvm == null)
                {
                    ok = false;
                }
                else if (ceqvm.Model != this.ObjectModel.CustomEqualizer)
                {
                    ok = false;
                }
                if (ok == false)
                {
                    CustomEqualizerClean();
                    if (synopticObject.CustomEqualizer == null)
                    {
                        synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
                    }
                    ceqvm = new CustomEqualizerViewModel(synopticObject.CustomEqualizer, true, 8, 20, 20000, true); //true-enableNotify
                    ceqvm.SOVM = this;
                    ceqvm.PropertyChanged += ceq_PropertyChanged;
                }
                return ceqvm;
            }
        }

        /// <summary>
        /// Raises ButtonBase.ClickEvent on the ExpandButton of the detail window, so the button's
        /// own handlers run as for a real click; nothing happens if no such Button is found.
        /// </summary>
        public void ExpandDetailView()
        {
            FrameworkElement buttonBase = LogicalTreeFunctions.UserControlFindElement(this.DetailView, "ExpandButton") as FrameworkElement;
            if (buttonBase != null)
            {
                Button btn = buttonBase as Button;
                if (btn != null)
                {
                    btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
        }


        /// <summary>
        /// Also raises Ignore so bindings to Ignore re-read the model after an AutoIgnore change.
        /// </summary>
        public bool AutoIgnore
        {
            get { return synopticObject.AutoIgnore; }
            set
            {
                if (value != synopticObject.AutoIgnore)
                {
                    synopticObject.AutoIgnore = value;
                    OnPropertyChanged("AutoIgnore");
                    OnPropertyChanged("Ignore");
                }
            }
        }
        /// <summary>
        /// Always writes and notifies, even when the value is unchanged.
        /// </summary>
        public bool Ignore
        {
            get { return synopticObject.Ignore; }
            set
            {
                synopticObject.Ignore = value;
                OnPropertyChanged("Ignore");
            }
        }

        uint _totDelay;
        /// <summary>
        /// GetEqCrc seeds it from the equalizer copy before the algorithms run, so algorithms can
        /// read and update it through SOVM; derived classes may override it.
        /// </summary>
        public virtual uint totDelay
        {
            get
            {
                return _totDelay;
            }
            set
            {
                if (_totDelay != value)
                {
                    _totDelay = value;
                    OnPropertyChanged("totDelay");
                }
            }
        }

        /// <summary>
        /// The base object has no custom delay; overrides supply one.
        /// </summary>
        public virtual uint CustomDelay
        {
            get
            {
                return 0;
            }
        }

        public virtual Boolean CustomPhase
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Seeded by GetEqCrc from the equalizer gain before algorithms run, like totDelay.
        /// </summary>
        float _totGain;
        public float totGain
        {
            get
            {
                return _totGain;
            }
            set
            {
                if (_totGain != value)
                {
                    _totGain = value;
                    OnPropertyChanged("totGain");
                }
            }
        }

        /// <summary>
        /// Seeded by GetEqCrc from the equalizer's inverted-phase flag before algorithms run.
        /// </summary>
        bool _totPhase;
        public virtual Boolean totPhase
        {
            get
            {
                return _totPhase;
            }
            set
            {
                if (_totPhase != value)
                {
                    _totPhase = value;
                    OnPropertyChanged("totPhase");
                }
            }
        }

        /// <summary>
        /// This and the following counters are filled from a CMD_READ_LOG reply in SetBridge; their
        /// setters raise no notification.
        /// </summary>
        public UInt32 nPowerOn
        {
            get
            {
                return synopticObject.nPowerOn;
            }
            set
            {
                if (value != synopticObject.nPowerOn)
                {
                    synopticObject.nPowerOn = value;
                }
            }
        }

        public UInt32 nTimeOn
        {
            get
            {
                return synopticObject.nTimeOn;
            }
            set
            {
                if (value != synopticObject.nTimeOn)
                {
                    synopticObject.nTimeOn = value;
                }
            }
        }

        public UInt32 nSignal
        {
            get
            {
                return synopticObject.nSignal;
            }
            set
            {
                if (value != synopticObject.nSignal)
                {
                    synopticObject.nSignal = value;
                }
            }
        }

        public UInt32 nCompression
        {
            get
            {
                return synopticObject.nCompression;
            }
            set
            {
                if (value != synopticObject.nCompression)
                {
                    synopticObject.nCompression = value;
                }
            }
        }
 
        public UInt32 nTimeSignal
        {
            get
            {
                return synopticObject.nTimeSignal;
            }
            set
            {
                if (value != synopticObject.nTimeSignal)
                {
                    synopticObject.nTimeSignal = value;
                }
            }
        }

        /// <summary>
        /// indica se il dispositivo è uno dei precedenti nella catena di dipendenza di un algo
        /// </summary>
        public Visibility HasAlgoAppliedVisibility
        {
            // Visible when at least one algorithm view model lists this object; raised when
            // AlgoViewModelList is replaced.
            get
            {
                if (AlgoViewModelList.Count == 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Reused list instance that the AlgoList getter clears and refills on every read.
        /// </summary>
        List<AlgorithmModel> algoList = new List<AlgorithmModel>();
        /// <summary>
        /// fornisce l'elenco degli algo a cui sei collegato come dipendenza di un algo
        /// </summary>
        public List<AlgorithmModel> AlgoList
        {
            // Rebuilt on each read by scanning every algorithm model for a reference with this
            // UniqueId; an algorithm that references the object twice appears twice. SendEq and
            // SendCustomEq read Count to decide whether multicast is allowed.
            get
            {
                algoList.Clear();
                foreach (AlgorithmModel model in AlgorithmDataSource.AlgoModelList)
                {
                    foreach (ObjRefModel objRef in model.ObjList)
                    {
                        if (objRef.UniqueId == this.UniqueId)
                        {
                            algoList.Add(model);
                        }
                    }
                }
                return algoList;
            }
            set
            {
                if (algoList != value)
                {
                    algoList = value;
                }
            }
        }

        /// <summary>
        /// Filled in place by ManageAlgoViewModelList; the Selected setter uses it to refresh each
        /// algorithm's selection state.
        /// </summary>
        List<AlgorithmViewModel> algoViewModelList = new List<AlgorithmViewModel>();
        /// <summary>
        /// fornisce l'elenco degli algo a cui sei collegato come dipendenza di un algo
        /// </summary>
        public List<AlgorithmViewModel> AlgoViewModelList
        {
            get
            {
                return algoViewModelList;
            }
            set
            {
                if (algoViewModelList != value)
                {
                    algoViewModelList = value;
                    OnPropertyChanged("HasAlgoAppliedVisibility");
                }
            }
        }
        private string groupingPropertyName;
        public string GroupingPropertyName
        {
            get
            {
                return groupingPropertyName;
            }
            set
            {
                if (value != groupingPropertyName)
                {
                    groupingPropertyName = value;
                }
            }
        }

        /// <summary>
        /// Shared table of group numbers 0..TOT_GROUPS-1, built by the first constructor that
        /// receives a model; e.g. with 4 groups it holds 0, 1, 2, 3. It stays null until then.
        /// </summary>
        private static int[] groupList = null;
        public int[] GroupList
        {
            get
            {
                return groupList;
            }
        }

        /// <summary>
        /// UserControlCreated adds the synchronization icon to the left panel only when this is
        /// null.
        /// </summary>
        public Type ViewType
        {
            get
            {
                return synopticObject.ViewType;
            }
        }

        public Type DetailViewType
        {
            get
            {
                return synopticObject.DetailViewType;
            }
        }

        public Type PropertyViewType
        {
            get
            {
                return synopticObject.PropertyViewType;
            }
        }

        public Type BasePropertyViewType
        {
            get
            {
                return synopticObject.BasePropertyViewType;
            }
        }

        /// <summary>
        /// Detail window of this object when open; the group and custom-eq synchronization code
        /// inserts or removes equalizer views in it when it is an ObjectDetailView.
        /// </summary>
        public Window DetailView { get; set; }
        
        public SynopticObjectModel ObjectModel
        {
            get
            {
                return synopticObject;
            }
        }
        public Boolean IsSub
        {
            get
            {
                return synopticObject.IsSub;
            }
            set
            {
                if (synopticObject.IsSub != value)
                {
                    synopticObject.IsSub = value;
                    OnPropertyChanged("IsSub");
                }
            }
        }

        /// <summary>
        /// Demo-mode samples; DemoStep feeds demoValRed into Signal.RMS and wraps on demoVal0's
        /// length, which is also ten.
        /// </summary>
        ushort[] demoVal0 = new ushort[] { 600, 700, 100, 850, 800, 70, 60, 760, 700, 65 };
        ushort[] demoValRed = new ushort[] { 61, 100, 61, 220, 62, 350, 61, 90, 63, 110 };
        float[] demoVal1 = new float[] { 40.0f, 61.0f, 70.0f, 85.0f, 80.0f, 70.0f, 61.0f, 61.0f, 61.0f, 61.0f };
        byte[] demostatush = new byte[] { STATUS_MUTE, STATUS_MUTE, STATUS_CLIP, STATUS_CLIP, STATUS_OVER, STATUS_OVER, STATUS_WEAK, STATUS_SIGNAL, STATUS_WEAK, STATUS_CLIP };
        byte[] demostatusm = new byte[] { STATUS_MUTE, STATUS_CLIP, STATUS_CLIP, STATUS_OVER, STATUS_CLIP, STATUS_OVER, STATUS_CLIP, STATUS_CLIP, STATUS_CLIP, STATUS_CLIP };
        byte[] demostatusw = new byte[] { STATUS_MUTE, STATUS_CLIP, STATUS_OVER, STATUS_WEAK, STATUS_OVER, STATUS_SIGNAL, STATUS_SIGNAL, STATUS_OVER, STATUS_OVER, STATUS_OVER };
        /// <summary>
        /// StatusString maps CHILD and PARENT to arrows; any other value falls back to the
        /// link-based arrows.
        /// </summary>
        public enum ECollision { NONE, PARENT, CHILD, BUSY };

        private Visibility debugSectionVisibility = Visibility.Hidden;
        public Visibility DebugSectionVisibility
        {
            get
            {
                return debugSectionVisibility;
            }
            set
            {
                if (debugSectionVisibility != value)
                {
                    debugSectionVisibility = value;
                    OnPropertyChanged("DebugSectionVisibility");
                }
            }
        }

        /// <summary>
        /// Leaves the model and signal null; members that forward to the model need the other
        /// constructor.
        /// </summary>
        public SynopticObjectViewModel()
        {
        }
        /// <summary>
        /// The model must be stored before the Signal wrapper is built and before the two screen
        /// calls, which compute the requested CRCs from it. ContainerViewModel is still null here,
        /// so those calls update only this object.
        /// </summary>
        public SynopticObjectViewModel(SynopticObjectModel obj)
        {
            SendEqDisabled = false;
            ignoreAltKey = false;
            ignoreSoloChange = false;
            synopticObject = obj;
            // The shared group table is built once, by the first instance made with a model.
            if (groupList == null)
            {
                groupList = new Int32[ApplicationModel.TOT_GROUPS];
                for (Int32 c = 0; c < ApplicationModel.TOT_GROUPS; c++)
                {
                    groupList[c] = (c);
                }
            }
            DetailView = null;
            signal = new AudioSignalViewModel(obj.Signal, this);
            Signal.PropertyChanged += Signal_PropertyChanged;
            // Sets every bit of the signal's mute mask.
            Signal.MuteMask = 0xFFFFFFFF;
            ScreenEqualizerChanged();
            ScreenCustomEqualizerChanged();
        }

        /// <summary>
        /// Recomputes the requested custom CRC from the current model. With forceOne false it also
        /// re-screens every container object sharing this CustomEqId, this one included, each with
        /// forceOne true so the fan-out does not recurse. Nothing is sent; SendCustomEq compares
        /// the result later.
        /// </summary>
        public void ScreenCustomEqualizerChanged(bool forceOne=false)
        {
            CustomEqCrcReq = GetCustomEqCrc();
            if (forceOne)
            {
                return;
            }
            if (CustomEqId != null)
            {
                if (ContainerViewModel != null)
                {
                    foreach (SynopticObjectViewModel sov in ContainerViewModel.SynopticObjects)
                    {
                        if (sov.CustomEqId == this.CustomEqId)
                        {
                            sov.ScreenCustomEqualizerChanged(forceOne: true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same as ScreenCustomEqualizerChanged for the user equalizer, fanning out to container
        /// objects with the same non-zero Group.
        /// </summary>
        public void ScreenEqualizerChanged(bool forceOne = false)
        {
            UserEqCrcReq = GetEqCrc();
            if (forceOne)
            {
                return;
            }
            if (this.Group > 0)
            {
                if (ContainerViewModel != null)
                {
                    foreach (SynopticObjectViewModel sov in ContainerViewModel.SynopticObjects)
                    {
                        if (sov.Group == this.Group)
                        {
                            sov.ScreenEqualizerChanged(forceOne: true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// indicatore per input/output della sintesi, null =yellow false=green true=red
        /// </summary>
        public virtual bool? InputWarning
        {
            // Thresholds on the signal RMS: below 30 gives true, from 30 to 59 null, 60 or more
            // false; e.g. RMS 45 gives null.
            get
            {
                if ((this.synopticObject.Signal.RMS < 30))
                {
                    return true;
                }
                else if (this.synopticObject.Signal.RMS < 60)
                {
                    return null;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Relays Signal changes. Mute refreshes every mute view, the group and custom-eq ones only
        /// for a member. RMS refreshes InputWarning. A Fault becoming true is logged and reported
        /// in the output panel unless SkipFaultMessage is set; a fault clearing produces no
        /// message.
        /// </summary>
        public virtual void Signal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mute")
            {
                if (!NotGrouped)
                {
                    OnPropertyChanged("GroupMute");
                }
                if (!NotCustomEq)
                {
                    OnPropertyChanged("CustomEqMute");
                }
                OnPropertyChanged("Mute");
                OnPropertyChanged("MuteEx");
            }
            if (e.PropertyName == "RMS")
            {
                OnPropertyChanged("InputWarning");
            }
            if (e.PropertyName == "Fault")
            {
                if ((Signal.Fault) && !SkipFaultMessage)
                {
                    string msg = GetStringId() + " hw fault";
                    App app_current = ((App)App.Current);
                    app_current.Log.Log(msg, KindStringPair.EKind.DEBUG);
                    ((App)App.Current).svm.InsertOutputMessage(
                        DateTime.Now.ToShortTimeString() + ": ID " + GetStringId() +
                        " HW fault. Please open details window in order to obtain more informations.",
                        KindStringPair.EKind.FAULT);
                }
            }
        }

        /// <summary>
        /// Position is stored on the model so it travels with the project; notification fires only
        /// on a change.
        /// </summary>
        public double X
        {
            get { return synopticObject.X; }
            set
            {
                if (synopticObject.X != value)
                {
                    synopticObject.X = value;
                    OnPropertyChanged("X");
                }
            }
        }

        public String GetStringId()
        {
            return synopticObject.GetStringId();
        }

        /// <summary>
        /// Derived classes set it to silence the hardware-fault output message from
        /// Signal_PropertyChanged.
        /// </summary>
        protected bool SkipFaultMessage 
        {
            get
            {
                return skipFaultMessage;
            }
            set
            {
                if (SkipFaultMessage != value)
                {
                    skipFaultMessage = value;
                }
            }
        }
        private bool skipFaultMessage = false;

        /// <summary>
        /// Walks forward from hier along Next links and returns true if this object is reached,
        /// i.e. this is hier or one of its successors; for A→B→C, C.IsInHier(A) is true and
        /// A.IsInHier(C) false. Without a container only the identity test is made.
        /// </summary>
        public bool IsInHier(SynopticObjectViewModel hier)
        {
            if (this.UniqueId == hier.UniqueId)
            {
                return true;
            }
            if (ContainerViewModel != null)
            {
                SynopticObjectViewModel next = ContainerViewModel.GetObjectByUniqueId(hier.Next);
                if (next != null)
                {
                    return this.IsInHier(next);
                }
            }
            return false;
        }
        /// <summary>
        /// Links sovm after this object. It is refused when this object already lies in sovm's
        /// forward chain, which would close a loop, or when either end is already linked (65535
        /// means free). E.g. A.AddNext(B) with both free sets A.Next to B and B.Prev to A; a later
        /// A.AddNext(C) fails.
        /// </summary>
        public Boolean AddNext(SynopticObjectViewModel sovm)
        {
            if (this.IsInHier(sovm))
            {
                return false;
            }
            if ((this.Next == 65535) && (sovm.Prev == 65535))
            {
                this.Next = sovm.UniqueId;
                sovm.Prev = this.UniqueId;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Breaks the link in both directions: the successor's Prev is cleared if it can be found,
        /// and this Next is cleared regardless.
        /// </summary>
        private void DetouchNext()
        {
            if (ContainerViewModel != null)
            {
                SynopticObjectViewModel sovm = ContainerViewModel.GetObjectByUniqueId(Next);
                if (sovm != null)
                {
                    sovm.Prev = 65535;
                }
            }
            Next = 65535;
        }

        /// <summary>
        /// Mirror of DetouchNext for the predecessor side.
        /// </summary>
        private void DetouchPrev()
        {
            if (ContainerViewModel != null)
            {
                SynopticObjectViewModel sovm = ContainerViewModel.GetObjectByUniqueId(Prev);
                if (sovm != null)
                {
                    sovm.Next = 65535;
                }
            }
            Prev = 65535;
        }

        /// <summary>
        /// Detaches both sides, each only when linked.
        /// </summary>
        internal void Unlink()
        {
            if (this.Next != 65535)
                this.DetouchNext();
            if (this.Prev != 65535)
                this.DetouchPrev();
        }

        /// <summary>
        /// Used when a selection moves: a link is kept when the neighbour is also selected, since
        /// it moves too, and cut otherwise.
        /// </summary>
        internal void MoveUnlink()
        {
            if (this.Next != 65535)
                this.MoveDetouchNext();
            if (this.Prev != 65535)
                this.MoveDetouchPrev();
        }

        /// <summary>
        /// Unlike DetouchNext, both ends are cleared only when the successor is found and not
        /// selected; with no container or no neighbour nothing changes.
        /// </summary>
        private void MoveDetouchNext()
        {
            if (ContainerViewModel != null)
            {
                SynopticObjectViewModel sovm = ContainerViewModel.GetObjectByUniqueId(Next);
                if (sovm != null)
                {
                    if (sovm.Selected != true)
                    {
                        sovm.Prev = 65535;
                        Next = 65535;
                    }
                }
            }
        }

        private void MoveDetouchPrev()
        {
            if (ContainerViewModel != null)
            {
                SynopticObjectViewModel sovm = ContainerViewModel.GetObjectByUniqueId(Prev);
                if (sovm != null)
                {
                    if (sovm.Selected != true)
                    {
                        sovm.Next = 65535;
                        Prev = 65535;
                    }
                }
            }
        }

        public double Y
        {
            get { return synopticObject.Y; }
            set
            {
                if (synopticObject.Y != value)
                {
                    synopticObject.Y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        /// <summary>
        /// Always writes and notifies; StringID is raised because the label includes the slave id.
        /// </summary>
        public Byte ID
        {
            get { return synopticObject.SlaveID; }
            set
            {
                synopticObject.SlaveID = value;
                OnPropertyChanged("ID");
                OnPropertyChanged("StringID");
            }
        }

        public Byte ControllerID
        {
            get { return synopticObject.SlaveControllerID; }
            set
            {
                if (value != ControllerID)
                {
                    synopticObject.SlaveControllerID = value;
                    OnPropertyChanged("ControllerID");
                }
            }
        }

        /// <summary>
        /// A real change also marks the project as changed so it is offered for saving.
        /// </summary>
        public UInt16 LogicID
        {
            get { return synopticObject.LogicID; }
            set
            {
                if (synopticObject.LogicID != value)
                {
                    synopticObject.LogicID = value;
                    OnPropertyChanged("LogicID");
                    OnPropertyChanged("StringID");
                    ((App)App.Current).svm.Changed = true;
                }
            }
        }
        public UInt16 TypeID
        {
            get
            {
                return synopticObject.TypeID;
            }
        }
        public String Description
        {
            get { return synopticObject.Identity.Description; }
            set
            {
                synopticObject.Identity.Description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("StringID");
            }
        }
        public virtual string FwRevFormatted
        {
            get
            {
                return Revision;
            }
        }
        /// <summary>
        /// Revision 255 is the unknown value and shows as "--".
        /// </summary>
        public String Revision
        {
            get
            {
                if (synopticObject.Identity.Revision == 255)
                {
                    return "--";
                }
                return synopticObject.Identity.Revision.ToString();
            }
        }

        /// <summary>
        /// Sets the unknown revision value 255; SetBridge calls it when an Init Stream is
        /// acknowledged.
        /// </summary>
        public void InvalidateRevision()
        {
            synopticObject.Identity.Revision = 255;
            OnPropertyChanged("Revision");
        }

        private bool selected = false;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // On a change the object registers with or leaves the main view's multi-selection,
                // then refreshes the selection state of every algorithm and of its group, then
                // notifies.
                if (selected != value)
                {
                    selected = value;
                    if (selected)
                    {
                        ((App)App.Current).svm.MultiselectionViewAdd(this);
                    }
                    else
                    {
                        ((App)App.Current).svm.MultiselectionViewRemove(this);
                    }
                    if (AlgoViewModelList.Count != 0)
                    {
                        foreach (AlgorithmViewModel avm in AlgoViewModelList)
                        {
                            avm.UpdateSelected();
                        }
                    }
                    if (this.Group != 0)
                    {
                        GroupViewModel gvm = GroupDataSource.GroupList.FirstOrDefault(x => x.GroupID == this.Group);
                        if (gvm != null)
                        {
                            gvm.UpdateSelected();
                        }
                    }
                    OnPropertyChanged("Selected");
                    OnPropertyChanged("SelectedBrush");
                }
                // This block runs on every set, changed or not: a selected object moves to the
                // front through GetZOrder and becomes the container's current object.
                if (Selected)
                {
                    ZOrder = ((App)App.Current).svm.GetZOrder(this);
                    if (ContainerViewModel != null)
                    {
                        SynopticObjectViewModel prevCurrent = ContainerViewModel.CurrentObject;
                        ContainerViewModel.CurrentObject = this;
                    }
                }
                else
                {
                    // A deselected object closes its context menu and gives up current-object
                    // status only if it holds it.
                    ObjectContextMenu.IsOpen = false;
                    if (ContainerViewModel != null)
                    {
                        if (ContainerViewModel.CurrentObject == this)
                        {
                            ContainerViewModel.CurrentObject = null;
                        }
                    }
                }
            }
        }
        public int ZOrder
        {
            get { return zOrder; }
            set
            {
                if (value != zOrder)
                {
                    zOrder = value;
                    OnPropertyChanged("ZOrder");
                }
            }
        }
        public Byte Line
        {
            get
            {
                return synopticObject.SlaveLine;
            }
            set
            {
                if (value != synopticObject.SlaveLine)
                {
                    synopticObject.SlaveLine = value;
                    OnPropertyChanged("Line");
                    OnPropertyChanged("StringID");
                }
            }
        }
        ECollision inCollision = ECollision.NONE;
        private int zOrder;
        /// <summary>
        /// A change also raises StatusString, since the arrows there depend on it.
        /// </summary>
        public ECollision InCollision
        {
            get
            {
                return inCollision;
            }
            set
            {
                if (value != inCollision)
                {
                    inCollision = value;
                    OnPropertyChanged("InCollision");
                    OnPropertyChanged("StatusString");
                    OnPropertyChanged("StringId");
                }
            }
        }
        /// <summary>
        /// A collision state wins over the link arrows. Otherwise "↑ " means linked to a
        /// predecessor only, "↓ " to a successor only, "↑↓" both, and a blank neither.
        /// </summary>
        public string StatusString
        {
            get
            {
                switch (InCollision)
                {
                    case ECollision.CHILD: return "↑ ";
                    case ECollision.PARENT: return "↓ ";
                    default:
                        if ((Prev != 65535) && (Next == 65535)) return "↑ ";
                        if ((Prev != 65535) && (Next != 65535)) return "↑↓";
                        if ((Prev == 65535) && (Next != 65535)) return "↓ ";
                        return " ";
                }
            }
        }
        /// <summary>
        /// Reading the label raises AlgorithmStatus, so the Σ marker refreshes whenever StringID is
        /// re-read. The prefix is the project coordinate or, with ShowLogicId, the logic ID and
        /// index in hex plus the model's id; e.g. LogicID 26 and Index 3 give "1A.3 " before the
        /// id. The group tag, link arrows and description follow.
        /// </summary>
        public string StringID
        {
            get
            {
                OnPropertyChanged("AlgorithmStatus");
                string div = synopticObject.GetByProjectCoordinate() + " ";
                if (((App)App.Current).svm.ShowLogicId)
                {
                    div = "" + LogicID.ToString("X") + "." + synopticObject.Index.ToString("X") + " " + synopticObject.GetStringId();
                }
                return div + groupToStringConverter.Convert(Group, null, null, null) + StatusString + synopticObject.Identity.Description;
            }
        }
        /// <summary>
        /// Raises both coordinates so a moved object is redrawn without a setter call.
        /// </summary>
        public void ChangePos()
        {
            OnPropertyChanged("X");
            OnPropertyChanged("Y");
        }
        /// <summary>
        /// Refreshes every binding that depends on model state, e.g. after a project load or a
        /// match.
        /// </summary>
        public virtual void FireAllProperties()
        {
            ChangePos();
            OnPropertyChanged("Line");
            OnPropertyChanged("Selected");
            OnPropertyChanged("SelectedBrush");
            OnPropertyChanged("Group");
            OnPropertyChanged("GroupBrush");
            OnPropertyChanged("StringID");
            OnPropertyChanged("ExpansionVisibility");
            OnPropertyChanged("IsEqualizerSynchronized");
            OnPropertyChanged("CustomEqID");
            OnPropertyChanged("IsCustomEqualizerSynchronized");
            OnPropertyChanged("Matched");
            OnPropertyChanged("MatchedTooltipString");
            OnPropertyChanged("CommStatusFault");
        }
        public void FireStringID()
        {
            OnPropertyChanged("StringID");
        }
        /// <summary>
        /// Rebuilds the algorithm list in place, then raises AlgoViewModelList.
        /// </summary>
        public void FireAlgoList()
        {
            ManageAlgoViewModelList();
            OnPropertyChanged("AlgoViewModelList");
        }
        public void FireGroupBrush()
        {
            OnPropertyChanged("GroupBrush");
        }

        /// <summary>
        /// Reads the model directly, as Group does, so NotGrouped and IsGrouped always agree.
        /// </summary>
        public bool NotGrouped
        {
            get
            {
                return (synopticObject.Group == 0);
            }
        }

        public bool IsGrouped
        {
            get
            {
                return (Group != 0);
            }
        }

        public bool NotCustomEq
        {
            get
            {
                return synopticObject.CustomEqId == null;
            }
        }

        public int? CustomEqId
        {
            get
            {
                return synopticObject.CustomEqId;
            }
            set
            {
                // The model takes the new id before SynchronizeWithCustomEq runs; that method
                // reads the new id through CustomEqId and gets the old one as its argument.
                if (value != synopticObject.CustomEqId)
                {
                    int? prev = synopticObject.CustomEqId;
                    synopticObject.CustomEqId = value;
                    SynchronizeWithCustomEq(prev);
                    OnPropertyChanged("CustomEqId");
                    OnPropertyChanged("StringID");
                    OnPropertyChanged("NotCustomEq");
                }
            }
        }

        public int Group
        {
            get { return synopticObject.Group; }
            set
            {
                // A change is processed only when the value differs; the read-only check comes
                // first.
                if (value != synopticObject.Group)
                {
                    // A read-only object may leave a group (value 0) but not join one. The new
                    // value is written briefly, the warning shown, then the original group
                    // restored by a dispatcher call at ContextIdle priority followed by a Group
                    // notification, so the bound control snaps back.
                    if (!((value == 0) || (RWflag)))
                    {
                        int origValue = synopticObject.Group;
                        synopticObject.Group = value;
                        MessageBox.Show("You cannot add a Read Only device to a group", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        App.Current.Dispatcher.BeginInvoke(new Action(() => { synopticObject.Group = origValue; OnPropertyChanged("Group"); }), DispatcherPriority.ContextIdle, null);
                        return;
                    }
                    // The model is updated first so SynchronizeWithGroup sees the new group, and
                    // gets the old one as its argument.
                    int previousGroup = synopticObject.Group;
                    synopticObject.Group = value;
                    SynchronizeWithGroup(previousGroup);
                    OnPropertyChanged("Group");
                    OnPropertyChanged("GroupBrush");
                    OnPropertyChanged("StringID");
                    OnPropertyChanged("NotGrouped");
                    // Names and group views of both the group left and the group joined are
                    // refreshed, as are the mute texts, which depend on being grouped.
                    GroupNameManager.FireName(previousGroup);
                    GroupNameManager.FireName(synopticObject.Group);
                    GroupNameManager.FireGroup(previousGroup);
                    GroupNameManager.FireGroup(synopticObject.Group);
                    OnPropertyChanged("MuteEx");
                    OnPropertyChanged("MuteText");
                    OnPropertyChanged("MuteTooltip");
                }
            }
        }
        public Boolean LowResEnable
        {
            get { return synopticObject.LowResEnable; }
        }
        public Boolean GroupEnable
        {
            get { return synopticObject.GroupEnable; }
        }
        public Boolean FuncEnable
        {
            get { return synopticObject.FuncEnable; }
        }
        public Boolean MultiEnable
        {
            get { return synopticObject.MultiEnable; }
        }
        /// <summary>
        /// When true, SendEq and SendCustomEq still build the payload but return before any CRC
        /// check or send.
        /// </summary>
        public bool SendEqDisabled { get; set; }
        /// <summary>
        /// ottiene la coppia che punta all'oggetto di eq personalizzato
        /// da implementare solo per le superclassi degli oggetti inversi padre figlio
        /// normalmente printiveci usano la versione della classe modello direttamente
        /// </summary>
        /// <param name="id">l'id di riferimento oppure null per il caso monooggetto</param>
        /// <param name="custEq">custeq locale di ripiego che non è globale e il quale viene perso</param>
        /// <param name="isEqCopied">qualcosa che vorrà il globale?</param>
        /// <returns>la coppia che punta all'oggetto da usare</returns>
        protected virtual CustomEqualizerViewModel getCustomEq(int? id, CustomEqualizerModel custEq, out bool isEqCopied)
        {
            return synopticObject.GetCustomEq(id, custEq, out isEqCopied);
        }

        /// <summary>
        /// metodo stub dele classi contenitore
        /// </summary>
        /// <param name="id"></param>
        /// <param name="custEq"></param>
        /// <returns></returns>
        protected virtual string getCustomEqName(int? id, CustomEqualizerModel custEq)
        {
            // SynchronizeWithCustomEq and SendCustomEq call this and the stubs below, so a class
            // that can be given a CustomEqId must override them.
            throw new NotSupportedException();
        }

        protected virtual byte getCustomEqMulticastAddress(int? id, CustomEqualizerModel custEq)
        {
            throw new NotSupportedException();
        }

        protected virtual void resetCustomEq(int? id)
        {
            throw new NotSupportedException();
        }

        protected virtual void customEqNotifyChanged()
        {
            throw new NotSupportedException();
        }

        protected virtual void customEqDrawFilterLayer()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// sul cambio di riferimento ( id diversi ) a un eq personalizzato 
        /// scatena gli eventi che lo impongono all'oggetto selezionato
        /// per da un lato cambiando lui e la prop visiva sul device object 
        /// e dall'altro attalandosi all'altro oggetto con il device object
        /// tra questi due sistemi nessuno si chiama un altro
        /// </summary>
        /// <param name="prevCustomEqId"></param>
        private void SynchronizeWithCustomEq(int? prevCustomEqId)
        {
            // Hand-over: if the shared custom eq for the previous id still names this object as
            // its SOVM, another container object with that id takes over. The model already holds
            // the new id, so this object cannot be chosen; with no other user the SOVM is left
            // unchanged.
            if (prevCustomEqId != null)
            {
                bool tempisEqCopied;
                CustomEqualizerViewModel custeqvm = getCustomEq(prevCustomEqId, synopticObject.CustomEqualizer, out tempisEqCopied);
                if ((custeqvm != null) && (custeqvm.SOVM == this))
                {
                    SynopticObjectViewModel sovm = ContainerViewModel.SynopticObjects.FirstOrDefault(x => x.CustomEqId == prevCustomEqId);
                    if (sovm != null)
                    {
                        custeqvm.SOVM = sovm;
                    }
                }
            }
            // globalDelete stays true only when no model in the project still uses the previous
            // id. For a null previous id, any model without a custom eq clears it.
            bool globalDelete = true;
            foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
            {
                if (sobjm.CustomEqId == prevCustomEqId)
                {
                    globalDelete = false;
                }
            }
            // The last user has left, so the shared custom eq is reset and the reset logged under
            // its name.
            if (globalDelete && (prevCustomEqId != null))
            {
                resetCustomEq(prevCustomEqId);
                string prevCustomEqName = getCustomEqName(prevCustomEqId, synopticObject.CustomEqualizer);
                string strt = "custom eq " + prevCustomEqName + " reset";
                App app_current = ((App)App.Current);
                app_current.Log.Log(strt, KindStringPair.EKind.INFO);
            }

            // Leaving a shared custom eq: this object gets a new flat local model.
            if (CustomEqId == null)
            {
                if (!globalDelete)
                {
                    getCustomEqMulticastAddress(prevCustomEqId, synopticObject.CustomEqualizer);
                }
                // The cached view model is dropped so CustomEqualizer rebuilds around the new
                // model. The requested CRC is then recomputed for this object only and a forced
                // single send pushes the flat curve. The safe argument starts at UNK, so an
                // enabled confirmation is asked once.
                CustomEqualizerModel custeq = new CustomEqualizerModel(8, 8);
                string str = "obj." + synopticObject.GetByProjectCoordinate();
                App app_current = ((App)App.Current);
                app_current.Log.Log(str + " returns to flat", KindStringPair.EKind.INFO);
                synopticObject.CustomEqualizer = custeq;
                ceqvm = null;
                ScreenCustomEqualizerChanged(forceOne: true);
                EConfirm safe = EConfirm.UNK;
                SendCustomEq(true, ref safe);
                // An open ObjectDetailView gets its own custom-eq view inserted again.
                if (DetailView != null)
                {
                    if (DetailView is ObjectDetailView)
                    {
                        ((ObjectDetailView)DetailView).InsertCustomEqViewIntoObjDetailView(this);
                    }
                }
            }
            else
            {
                // Joining a shared custom eq. getCustomEq returns its view model and reports
                // through isEqCopied that this object's current curve was copied into it, which is
                // logged.
                if (synopticObject.CustomEqualizer == null)
                {
                    synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
                }
                ceqvm = null; //se necessario si riscrive
                bool isEqCopied;
                CustomEqualizerViewModel custeqvm = getCustomEq(CustomEqId, synopticObject.CustomEqualizer, out isEqCopied);
                if (isEqCopied == true)
                {
                    string customEqName = getCustomEqName(CustomEqId, synopticObject.CustomEqualizer);
                    string str = "obj " + synopticObject.GetByProjectCoordinate() +
                        " gives custom eq to custom object for manage it " + customEqName;
                    App app_current = ((App)App.Current);
                    app_current.Log.Log(str, KindStringPair.EKind.INFO);
                }
                if (!globalDelete & (prevCustomEqId != null))
                {
                    getCustomEqMulticastAddress(prevCustomEqId, synopticObject.CustomEqualizer);
                }
                getCustomEqMulticastAddress(CustomEqId, synopticObject.CustomEqualizer);
                // The object adopts the shared model instance, so every member edits and sends the
                // same curve.
                synopticObject.CustomEqualizer = (CustomEqualizerModel)custeqvm.Model;
                ScreenCustomEqualizerChanged(forceOne: true);
                EConfirm safe = EConfirm.UNK;
                SendCustomEq(true, ref safe);
                if (DetailView != null)
                {
                    ObjectDetailView ojdw = DetailView as ObjectDetailView;
                    if (ojdw != null)
                    {
                        // An open detail view drops its embedded equalizer, mirroring the
                        // insertion done when leaving.
                        ojdw.RemoveEq();
                    }
                }
                // Derived hooks redraw and notify; the base versions throw, so only overriding
                // classes may reach this path.
                customEqDrawFilterLayer();
            }
            customEqNotifyChanged();
        }

        /// <summary>
        /// metodo chiamato dopo il cambiamento in GROUP così come dopo un cambiamento diretto sulle risorse
        /// </summary>
        /// <param name="previousGroup"></param>
        private void SynchronizeWithGroup(int previousGroup)
        {
            // Same hand-over as for custom eq. The model already holds the new group, so another
            // member of the previous group is chosen if one remains; ContainerViewModel must be
            // set here.
            if (previousGroup != 0)
            {
                bool tempIsEqCopied;
                GroupViewModel gvm = GroupDataSource.GetGroup(previousGroup, EqualizerModel, out tempIsEqCopied);
                if ((gvm != null) && (gvm.SOVM == this))
                {
                    SynopticObjectViewModel sovm = ContainerViewModel.SynopticObjects.FirstOrDefault(x => x.Group == previousGroup);
                    if (sovm != null)
                    {
                        gvm.SOVM = sovm;
                    }
                }
            }
            // globalDelete stays true only when no model in the project is still in the previous
            // group.
            bool globalDelete = true;
            foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
            {
                if (sobjm.Group == previousGroup)
                {
                    globalDelete = false;
                }
            }
            // The last member has left: the group's multicast address is dropped from this
            // object's list, then the group is reset and the reset logged under the group name.
            if (globalDelete && (previousGroup != 0))
            {
                bool copied;
                RemoveMulticastAddress(GroupDataSource.GetGroup(previousGroup, synopticObject.Equalizer, out copied).MulticastAddress);
                GroupDataSource.ResetGroup(previousGroup);
                string prevGroupName = GroupNameManager.GetGroupName(previousGroup).Name;
                string strt = "group " + prevGroupName + " reset";
                App app_current = ((App)App.Current);
                app_current.Log.Log(strt, KindStringPair.EKind.INFO);
            }

            // Leaving for no group. If the previous group still has members its address is removed
            // here, otherwise above. SetMulticastAddress(0) then clears the list and sends a mask
            // with no bit set.
            if (Group == 0)
            {
                if (!globalDelete)
                {
                    bool copied;
                    RemoveMulticastAddress(GroupDataSource.GetGroup(previousGroup, synopticObject.Equalizer, out copied).MulticastAddress);
                }
                SetMulticastAddress(0);
                // A flat model replaces the shared one, the cached view model is dropped, the
                // requested CRC recomputed and a single forced send made.
                EqualizerModel equ = new EqualizerModel(8, 8);
                string str = "obj." + synopticObject.GetByProjectCoordinate();
                App app_current = ((App)App.Current);
                app_current.Log.Log(str + " returns to flat", KindStringPair.EKind.INFO);
                synopticObject.Equalizer = equ;
                evm = null;
                ScreenEqualizerChanged(forceOne: true);
                EConfirm safe = EConfirm.UNK;
                SendEq(true, ref safe);
                if (DetailView != null)
                {
                    if (DetailView is ObjectDetailView)
                    {
                        ((ObjectDetailView)DetailView).InsertEqViewIntoObjDetailView(this);
                    }
                }
            }
            else
            {
                // The model offered to GetGroup is a new flat one, not the object's previous
                // curve; isEqCopied reports whether it was copied into the group, which is logged.
                synopticObject.Equalizer = new EqualizerModel(8, 8);
                bool isEqCopied = false;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, synopticObject.Equalizer, out isEqCopied);
                evm = null; //se necessario si riscrive
                if (isEqCopied == true)
                {
                    string str = "obj " + synopticObject.GetByProjectCoordinate() + " gives eq to group " + GroupNameManager.GetGroupName(Group).Name;
                    App app_current = ((App)App.Current);
                    app_current.Log.Log(str, KindStringPair.EKind.INFO);
                }
                // Moving between two groups while the old one keeps members: its address is
                // removed from the list. The & operator evaluates both sides, which are plain
                // comparisons.
                if (!globalDelete & (previousGroup != 0))
                {
                    bool copied = true;
                    RemoveMulticastAddress(GroupDataSource.GetGroup(previousGroup, synopticObject.Equalizer, out copied).MulticastAddress);
                }
                // The object joins the group's multicast address and adopts the shared model
                // instance, then its requested CRC is recomputed and sent to this device alone.
                SetMulticastAddress(gvm.MulticastAddress);
                synopticObject.Equalizer = gvm.Model;
                ScreenEqualizerChanged(forceOne: true);
                EConfirm safe = EConfirm.UNK;
                SendEq(true, ref safe);
                if (DetailView != null)
                {
                    ObjectDetailView ojdw = DetailView as ObjectDetailView;
                    if (ojdw != null)
                    {
                        ojdw.RemoveEq();
                    }
                }
                // The open GroupView for the new group, if any, redraws its filter layer; the loop
                // stops at the first match.
                foreach (Window gw in System.Windows.Application.Current.Windows)
                {
                    if (gw.GetType() == typeof(GroupView))
                    {
                        GroupViewModel gvmm = gw.DataContext as GroupViewModel;
                        if (gvmm != null)
                        {
                            if (gvmm.GroupID == Group)
                            {
                                (gw as GroupView).DrawFilterLayer();
                                break;
                            }
                        }
                    }
                }
            }
            // Notifies group listeners once after either path.
            GroupDataSource.NotifyChanged();
        }

        /// <summary>
        /// Shared converter used by StringID to render the group tag.
        /// </summary>
        private static GroupToStringConverter groupToStringConverter = new GroupToStringConverter();

        internal void RemoveFilterLayer()
        {
            foreach (Window gw in System.Windows.Application.Current.Windows)
            {
                if (gw.GetType() == typeof(GroupView))
                {
                    GroupViewModel gvmm = gw.DataContext as GroupViewModel;
                    if (gvmm != null)
                    {
                        if (gvmm.GroupID == Group)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brush comes from the group data source; FireGroupBrush refreshes it when group colours
        /// change.
        /// </summary>
        public Brush GroupBrush
        {
            get { return GroupDataSource.GetVmGroupBrush(synopticObject.Group); }
        }
        /// <summary>
        /// Each call marks the object matched and feeds the next demoValRed sample into Signal.RMS,
        /// wrapping after ten; e.g. the 11th call uses index 0 again.
        /// </summary>
        public virtual void DemoStep()
        {
            Matched = SynopticObjectModel.EMatchStatus.MATCHED;
            Signal.RMS = demoValRed[demoIndex];
            demoIndex++;
            if (demoIndex == demoVal0.Length)
            {
                demoIndex = 0;
            }
        }

        int demoIndex = 0;
        /// <summary>
        /// Status codes used in the demo tables above.
        /// </summary>
        const Byte STATUS_MUTE = 0;
        const Byte STATUS_CLIP = 1;
        const Byte STATUS_OVER = 2;
        const Byte STATUS_WEAK = 3;
        const Byte STATUS_SIGNAL = 4;
        /// <summary>
        /// Base handler: the first byte is the status kind, and only kind 0 is decoded, by passing
        /// the buffer and offset 1 to Signal.FromBuffer. Other kinds are left to overrides.
        /// </summary>
        public virtual void SetStatus(Byte[] data)
        {
            int ptr = 0;
            Byte status = data[ptr++];
            switch (status)
            {
                case 0:
                    Signal.FromBuffer(data, ptr);
                    break;
            }
            // A model with no description gets "test" so labels have text.
            if (Description == null)
            {
                Description = "test";
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Dispatches on the embedded command of an acknowledged reply. Most cases pop a short
        /// confirmation, acknowledged sends copy the requested CRC into the device CRC, and CRC
        /// queries overwrite it. Firmware replies move counters and deadlines. The default case
        /// sits mid-switch but still matches only unlisted commands.
        /// </summary>
        public virtual void SetBridge(PDU receive)
        {
            App app_current = ((App)App.Current);
            switch (receive.EmbeddedCommand)
            {
                // Embedded command 7 is acknowledged silently.
                case 7: //multicast set
                    break;
                case ApplicationModel.CMD_SET_LOGIC_ID:
                    // LogicID 0xFFFF counts as unset, so no confirmation is logged or shown.
                    if (LogicID == 0xFFFF)
                    {
                        break;
                    }
                    String msgs = "saved logic id " + LogicID.ToString() + " to:" + GetStringId();
                    app_current = ((App)App.Current);
                    app_current.Log.Log(msgs, KindStringPair.EKind.DEBUG);
                    PopupMessage = "Save Logic ID OK ";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_GET_LOGIC_ID:
                    // Two bytes at offset 5, read by BitConverter in the machine's byte order,
                    // which is little-endian on Windows.
                    LogicID = BitConverter.ToUInt16(receive.data, 5);
                    break;
                case ApplicationModel.CMD_SET_MULTICAST_ADDR:
                    PopupMessage = "Set MCast";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SET_MUTE:
                    PopupMessage = "Mute Status OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_READ_LOG:
                    // Five consecutive 4-byte counters starting at offset 9, each read in machine
                    // byte order.
                    nPowerOn = BitConverter.ToUInt32(receive.data, 9);
                    nTimeOn = BitConverter.ToUInt32(receive.data, 13);
                    nSignal = BitConverter.ToUInt32(receive.data, 17);
                    nCompression = BitConverter.ToUInt32(receive.data, 21);
                    nTimeSignal = BitConverter.ToUInt32(receive.data, 25);
                    OnPropertyChanged("Line");
                    break;
                case ApplicationModel.CMD_RAW_UPDATE_STREAM:
                    PopupMessage = "Update";
                    PopupIsOpen = true;
                    // Each acknowledged data packet counts one more sent packet and pushes both
                    // deadlines forward from now, using the FirmwareUpgradeDelay setting in
                    // milliseconds and FirmwareUpgradeTotalDelay in seconds.
                    FirmwareUpgradeSentPackets += 1;
                    int firmwareUpgradeDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeDelay"];
                    ((App)App.Current).SetFirmwareUpgradeDelay(DateTime.Now.AddMilliseconds(firmwareUpgradeDelay));
                    int firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                    ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                    break;
                case ApplicationModel.CMD_SET_HARDWARE:
                    // Set Hardware is the last command queued for a section; during an upgrade its
                    // acknowledgement checkpoints progress and resets the error count, so a later
                    // retry resumes from here.
                    if ((GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE) ||
                        (GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE_TCP))
                    {
                        PopupMessage = "Firmware Update Set Hardware";
                        PopupIsOpen = true;
                        SaveSentPackets();
                        fuErrors = 0;
                    }
                    break;
                case ApplicationModel.CMD_RAW_INIT_STREAM:
                    // Status byte 2 of the Init Stream reply aborts the upgrade: the queue is
                    // cleared, the controller stopped according to its connection kind, the files
                    // closed, the user warned, and the upgrade flow restarted through FUUnlock and
                    // FirmwareUpgrade.
                    if (receive.data[receive.EmbeddedDataIndex] == 2) //TIMEOUT
                    {
                        ControllerViewModel controller = app_current.GetController(ControllerID);
                        this.GetController().CommandQueue.Clear();
                        if (controller.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                        {
                            controller.State = ControllerViewModel.EState.STOP_TCP;
                        }
                        else
                        {
                            controller.State = ControllerViewModel.EState.STOP;
                        }
                        fuf.Close();
                        firmwareUpgradeFile.Close();
                        firmwareUpgradeFile.Dispose();
                        MessageBox.Show("Firmware Upgrade TimeOut! Please Retry", app_current.svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                        ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                        app_current.svm.FUUnlock();
                        app_current.svm.FirmwareUpgrade();
                    }
                    else
                    {
                        // A good Init Stream refreshes the total deadline and marks the revision
                        // unknown until it is read again.
                        firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                        ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                        PopupMessage = "Init Stream OK";
                        PopupIsOpen = true;
                        InvalidateRevision();
                    }
                    break;
                // Open and close stream acknowledgements only push the total deadline forward.
                case ApplicationModel.CMD_RAW_OPEN_STREAM:
                    firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                    ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                    break;
                case ApplicationModel.CMD_RAW_CLOSE_STREAM:
                    firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                    ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                    break;
                case ApplicationModel.CMD_RAW_SYSTEM_RESET:
                    // During an upgrade the reset acknowledgement ends it: the end handler runs
                    // and the controller returns to RS232 mode or to STOP.
                    if ((GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE) ||
                        (GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE_TCP))
                    {
                        ((App)App.Current).svm.FUEndManage();
                        if (GetController().ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                        {
                            GetController().State = ControllerViewModel.EState.RS232;
                        }
                        else
                        {
                            GetController().State = ControllerViewModel.EState.STOP;
                        }
                    }
                    break;
                default:
                    PopupMessage = "OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SET_PRESET:
                    PopupMessage = "Set Preset OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SET_USER_EQUALIZER_FILTER_DATA:
                    // The device has taken the requested curve, so the requested CRC becomes the
                    // device CRC and IsEqualizerSynchronized turns true without a read-back.
                    UserEqCrc = UserEqCrcReq;
                    PopupMessage = "Send User Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SET_EQ_FILTER_DATA_DESCR:
                    UserEqCrc = UserEqCrcReq;
                    PopupMessage = "Send User Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SAVE_USER_EQ:
                    // One save command covers both curves, so both saved CRCs are recorded from
                    // the device CRCs.
                    UserEqCrcSaved = UserEqCrc;
                    CustomEqCrcSaved = CustomEqCrc;
                    PopupMessage = "Save User/Custom Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_GET_CRC_USER_EQ:
                    // The CRC reply is big-endian at offsets 5 and 6; e.g. bytes 0x12 and 0x34
                    // give 0x1234. The Int16 cast makes values from 0x8000 negative, matching the
                    // Int16 CRCs computed locally.
                    UserEqCrc = (Int16)((receive.data[0 + 5] << 8) | (receive.data[1 + 5]));
                    break;
                case ApplicationModel.CMD_GET_EQ_FILTER_DATA_DESCR:
                    GetEqUnpack(receive);
                    PopupMessage = "Get User Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR:
                    CustomEqCrc = CustomEqCrcReq;
                    PopupMessage = "Send Custom Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_GET_CUSTOM_EQ_FILTER_DATA_DESCR:
                    GetCustomEqUnpack(receive);
                    PopupMessage = "Get Custom Eq OK";
                    PopupIsOpen = true;
                    break;
                case ApplicationModel.CMD_GET_CRC_CUSTOM_EQ:
                    CustomEqCrc = (Int16)((receive.data[0 + 5] << 8) | (receive.data[1 + 5]));
                    break;
                case ApplicationModel.CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA:
                    CustomEqCrc = CustomEqCrcReq;
                    PopupMessage = "Send Custom Eq OK";
                    PopupIsOpen = true;
                    break;
            }
        }
        /// <summary>
        /// Handles an error reply; the failing command is read big-endian from bytes 3 and 4, and
        /// every path returns true.
        /// </summary>
        public virtual bool SetBridgeError(PDU pDU)
        {
            App curApp = ((App)App.Current);
            ControllerViewModel controller = curApp.GetController(ControllerID);
            UInt16 errorcommand = (UInt16)((pDU.data[3] << 8) | (pDU.data[4]));

            switch (errorcommand)
            {
                default:
                    break;
                case ApplicationModel.CMD_GET_LOGIC_ID:
                    // A device that rejects either logic-id command turns logic-id support off for
                    // the whole application.
                    curApp.svm.LogicIdSupported = false;
                    return true;
                case ApplicationModel.CMD_SET_LOGIC_ID:
                    curApp.svm.LogicIdSupported = false;
                    return true;
                case ApplicationModel.CMD_RAW_UPDATE_STREAM:
                    // Firmware packet failures are retried: for errors 1 to 10 this object's
                    // queued packets are removed and re-queued from the last checkpoint by
                    // FirmwareUpgradePrepare. The 11th error aborts, stops the controller and
                    // restarts the upgrade flow. FirmwareUpgradePrepare needs a manager stored by
                    // an earlier call.
                    fuErrors++;
                    if (fuErrors > MAX_FU_ERRORS)
                    {
                        RemovePackets();
                        if (controller.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                        {
                            controller.State = ControllerViewModel.EState.STOP_TCP;
                        }
                        else
                        {
                            controller.State = ControllerViewModel.EState.STOP;
                        }
                        MessageBox.Show("Firmware Upgrade Failed! Please Retry", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
                        curApp.svm.FUUnlock();
                        curApp.svm.FirmwareUpgrade();
                    }
                    else
                    {
                        RemovePackets();
                        FirmwareUpgradePrepare();
                    }
                    break;
                case ApplicationModel.CMD_RAW_INIT_STREAM:
                case ApplicationModel.CMD_RAW_OPEN_STREAM:
                case ApplicationModel.CMD_RAW_CLOSE_STREAM:
                case ApplicationModel.CMD_SET_HARDWARE:
                    // Stream-control and Set Hardware errors follow the same retry rule, but only
                    // while the controller is in an upgrade state.
                    if ((GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE) ||
                        (GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE_TCP))
                    {
                        fuErrors++;
                        if (fuErrors > MAX_FU_ERRORS)
                        {
                            RemovePackets();
                            if (controller.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                            {
                                controller.State = ControllerViewModel.EState.STOP_TCP;
                            }
                            else
                            {
                                controller.State = ControllerViewModel.EState.STOP;
                            }
                            MessageBox.Show("Firmware Upgrade Failed! Please Retry", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
                            curApp.svm.FUUnlock();
                            curApp.svm.FirmwareUpgrade();
                        }
                        else
                        {
                            RemovePackets();
                            FirmwareUpgradePrepare();
                        }
                    }
                    break;
                case ApplicationModel.CMD_RAW_SYSTEM_RESET:
                    // A failed reset during an upgrade returns the controller to RS232 mode or to
                    // IDLE, not STOP as after a successful reset.
                    if ((GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE) ||
                        (GetController().State == ControllerViewModel.EState.FIRMWARE_UPGRADE_TCP))
                    {
                        if (GetController().ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                        {
                            GetController().State = ControllerViewModel.EState.RS232;
                        }
                        else
                        {
                            GetController().State = ControllerViewModel.EState.IDLE;
                        }
                    }
                    return true;

                case ApplicationModel.CMD_GET_CRC_USER_EQ:
                    // Failed CRC or save queries force the object into error, which
                    // CommStatusFault reports until ForceError is cleared.
                    this.ForceError = true;
                    return true;

                case ApplicationModel.CMD_GET_CRC_CUSTOM_EQ:
                    this.ForceError = true;
                    return true;

                case ApplicationModel.CMD_SAVE_USER_EQ:
                    this.ForceError = true;
                    return true;


                case ApplicationModel.CMD_SET_MULTICAST_ADDR:
                        // A rejected multicast setting is logged and popped, and the identity's
                        // multicast state is reset.
                        string msg = "ERROR set mcast to" + synopticObject.GetByProjectCoordinate();
                        curApp.Log.Log(msg, KindStringPair.EKind.DEBUG);
                        PopupMessage = "ERROR Set MCast";
                        PopupIsOpen = true;
                        ObjectModel.Identity.MulticastReset();
                    break;
            }
            return true;
        }

        public virtual void SetBridgeNotimplemented(PDU receive)
        {
            if(System.Windows.Application.Current==null){return;}
        }

        /// <summary>
        /// A new brush is built on every read: red when selected, black otherwise.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                if (Selected)
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else
                {
                    return new SolidColorBrush(Colors.Black);
                }
            }
        }

        /// <summary>
        /// Solo is sent by the container, which knows the other soloed objects; without one nothing
        /// is sent.
        /// </summary>
        private void SendSolo(bool multi)
        {
            if (ContainerViewModel != null)
            {
                ContainerViewModel.SendSolo(this, multi);
            }
        }

        /// <summary>
        /// Computes the CRC the device would report for the current custom curve without touching
        /// the cached view model. The model is copied into a throwaway view model, coefficients are
        /// recalculated at this object's sampling frequency, and the result is serialized into a
        /// scratch PDU and checksummed.
        /// </summary>
        public short GetCustomEqCrc()
        {
            CustomEqualizerViewModel eqViewModel = new CustomEqualizerViewModel(new CustomEqualizerModel(8, 8), false, 8, 20, 20000, enableNotify: true);
            if (synopticObject.CustomEqualizer == null)
            {
                synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
            }
            eqViewModel.Model.CopyFrom(synopticObject.CustomEqualizer);
            eqViewModel.CheckEnabledFilterNum();
            eqViewModel.SOVM = this;
            eqViewModel.RecalcAllFilterCoef(GetSamplingFreq());
            PDU pDU = new PDU();
            int c = 0;
            Int16 crc;
            if (ObjectModel.Identity.CustomEqDescr)
            {
                ((CustomEqualizerModel)eqViewModel.Model).ToBufferDescr(pDU.data, ref c, GetSamplingFreq());
                // In descriptor format the first 40 bytes are left out of the CRC; e.g. c = 100
                // gives the CRC of bytes 40 to 99, 60 bytes.
                crc = SubnetModel.CrcCalc(pDU.data, 40, (c - 40));
            }
            else
            {
                ((CustomEqualizerModel)eqViewModel.Model).ToBuffer(pDU.data, ref c);
                // Legacy format covers the whole serialized filter data; SendCustomEq puts four
                // prefix bytes before the same data and starts its CRC after them, so both agree.
                crc = SubnetModel.CrcCalc(pDU.data, 0, c);
            }
            return crc;
        }

        /// <summary>
        /// produce uniquamente il safe che verrà utilizzato per la successiva invocazione di sendeq
        /// </summary>
        /// <returns></returns>
        public short GetEqCrc()
        {
            // Same as GetCustomEqCrc for the user equalizer, but every algorithm is applied first,
            // as in SendEq, so the requested CRC matches what will be sent.
            EqualizerViewModel eqViewModel = new EqualizerViewModel(new EqualizerModel(8, 8), false, 8, 20, 20000, enableNotify: true);
            if (synopticObject.Equalizer == null)
            {
                synopticObject.Equalizer = new EqualizerModel(8, 8);
            }
            eqViewModel.Model.CopyFrom(synopticObject.Equalizer);
            eqViewModel.CheckEnabledFilterNum();
            eqViewModel.SOVM = this;
            // Totals are seeded on this object before Apply and refreshed by UpdateTotalValues
            // once all algorithms have run, so reading this CRC also updates totDelay, totGain and
            // totPhase.
            eqViewModel.SOVM.totDelay = eqViewModel.Delay;
            eqViewModel.SOVM.totGain = eqViewModel.Gain;
            eqViewModel.SOVM.totPhase = eqViewModel.InvertedPhase;
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                avm.Apply(eqViewModel);
            }
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                avm.UpdateTotalValues(eqViewModel);
            }
            eqViewModel.RecalcAllFilterCoef(GetSamplingFreq());
            EqualizerModel eq = eqViewModel.Model;
            PDU pDU = new PDU();
            int c = 0;
            Int16 crc;
            if (ObjectModel.Identity.EqDescr)
            {
                eq.ToBufferDescr(pDU.data, ref c, GetSamplingFreq());
                crc = SubnetModel.CrcCalc(pDU.data, 40, (c - 40));
            }
            else
            {
                eq.ToBuffer(pDU.data, ref c);
                crc = SubnetModel.CrcCalc(pDU.data, 0, c);
            }
            return crc;
        }

        /// <summary>
        /// Applies only delay algorithms to a copy of the cached equalizer and returns the
        /// resulting gain; the live equalizer is not changed.
        /// </summary>
        public float GetGmin()
        {
            EqualizerViewModel eqViewModel = new EqualizerViewModel(new EqualizerModel(8, 8), false, 8, 20, 20000, enableNotify: true);
            eqViewModel.Model.CopyFrom(Equalizer.Model);
            eqViewModel.SOVM = this;
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                if (avm is AlgoDelayViewModel)
                {
                    avm.Apply(eqViewModel);
                }
            }
            return eqViewModel.Gain;
        }
        public uint GetDmin()
        {
            // All algorithms act on a copy of the cached equalizer, so the live one is not
            // changed.
            EqualizerViewModel eqViewModel = new EqualizerViewModel(new EqualizerModel(8, 8), false, 8, 20, 20000, enableNotify: true);
            eqViewModel.Model.CopyFrom(Equalizer.Model);
            eqViewModel.SOVM = this;
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                avm.Apply(eqViewModel);
            }
            // The result is the headroom left under the delay ceiling after algorithms. For
            // example, an applied delay of 1500 gives 4500.
            return EqualizerModel.MAX_DELAY_SAMPLES - eqViewModel.Delay;
        }

        /// <summary>
        /// Seeds UnlimitedDelay with the live delay, lets every algorithm act on the copy, and
        /// accepts only a total strictly below MAX_DELAY_SAMPLES; reaching the maximum exactly
        /// fails.
        /// </summary>
        public bool CheckDelay()
        {
            EqualizerViewModel eqViewModel = new EqualizerViewModel(new EqualizerModel(8, 8), false, 8, 20, 20000, enableNotify: true);
            eqViewModel.Model.CopyFrom(Equalizer.Model);
            eqViewModel.UnlimitedDelay = Equalizer.Delay;
            eqViewModel.SOVM = this;
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                avm.Apply(eqViewModel);
            }
            return eqViewModel.UnlimitedDelay < EqualizerModel.MAX_DELAY_SAMPLES;
        }

        /// <summary>
        /// True when any algorithm view model contains this object's UniqueId; AlgorithmStatus
        /// turns it into the Σ marker.
        /// </summary>
        private bool IsAlgorithmed
        {
            get
            {
                foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
                {
                    if (avm.Contains(this.UniqueId))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// utilizzato per i soli simboli di sintesi
        /// </summary>
        public string AlgorithmStatus
        {
            get
            {
                if (IsAlgorithmed)
                {
                    return " Σ ";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The safe argument is passed by ref through the group fan-out so the confirmation is
        /// asked at most once per operation: UNK asks and stores YES or NO, and later members reuse
        /// the answer. Values without a case in the send switches send without asking.
        /// </summary>
        public enum EConfirm { YES, NO, UNK, CONFIRM0, CONFIRM1, SEND_ONLY, UNDO };
        public void SendCustomEq(bool forceSingle, ref EConfirm safe)
        {
            // Devices without custom-eq support skip everything, including building the payload.
            if (!ObjectModel.Identity.CustomEq)
            {
                return;
            }

            //per la sendcustomeq
            CustomEqualizerViewModel eqViewModel = new CustomEqualizerViewModel(new CustomEqualizerModel(8, 8), true, 8, 20, 20000, enableNotify: true);
            if (synopticObject.CustomEqualizer == null)
            {
                synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
            }
            eqViewModel.Model.CopyFrom(synopticObject.CustomEqualizer);
            eqViewModel.CheckEnabledFilterNum();
            eqViewModel.SOVM = this;
            eqViewModel.RecalcAllFilterCoef(GetSamplingFreq());
            CustomEqualizerModel eq = (CustomEqualizerModel)eqViewModel.Model;

            PDU pDU = new PDU();
            int c = 0;
            Int16 crc;
            if (ObjectModel.Identity.CustomEqDescr)
            {
                eq.ToBufferDescr(pDU.data, ref c, GetSamplingFreq());
                crc = SubnetModel.CrcCalc(pDU.data, 40, (c - 40));
            }
            else
            {
                // Legacy layout: the four bytes 0, 0, 0, 1 come before the filter data, the same
                // bytes Startup passes when asking for the custom CRC, and the CRC starts after
                // them.
                pDU.data[c++] = 0;
                pDU.data[c++] = 0;
                pDU.data[c++] = 0;
                pDU.data[c++] = 1;
                eq.ToBuffer(pDU.data, ref c);
                crc = SubnetModel.CrcCalc(pDU.data, 4, (c - 4));
            }
            if (SendEqDisabled)
            {
                return;
            }
            // Single path, taken with no shared id or when forced: skip when already in sync,
            // faulted, offline or read-only, then confirm if enabled, then queue one packet on
            // this object's controller.
            if ((CustomEqId == null)||(forceSingle))
            {
                if (CustomEqCrcReq == CustomEqCrc)
                {
                    return;
                }
                if (CommStatusFault == true)
                {
                    return;
                }
                if (!((App)App.Current).svm.IsConnected)
                {
                    return;
                }
                if (RWflag == false)
                {
                    return;
                }
                if (((App)App.Current).Option.EqSendConfirm)
                {
                    switch (safe)
                    {
                        case EConfirm.YES: break;
                        case EConfirm.NO: return;
                        case EConfirm.UNK:
                            if (MessageBox.Show("Confirm the Custom Eq sending?", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                safe = EConfirm.NO;
                                return;
                            }
                            else
                            {
                                safe = EConfirm.YES;
                            }
                            break;
                    }
                }
                CommandModel cm = new CommandModel();
                if (ObjectModel.Identity.CustomEqDescr)
                {
                    cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR, pDU.data, 20, 0, 3, 1600, true);
                }
                else
                {
                    cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA, pDU.data, 20, 0, 3, 1600, true);
                }
            
                this.GetController().CommandQueue.Enqueue(cm);
            }
            else
            {
                // Shared path: members are all container objects with the same id that are not
                // faulted, this one included. The query is lazy, so Count, ElementAt and each loop
                // run the filter again.
                if (ContainerViewModel != null)
                {
                    IEnumerable<SynopticObjectViewModel> members = ContainerViewModel.SynopticObjects.Where(
                        x => (x.CustomEqId == this.CustomEqId)
                            && x.CommStatusFault != true);
                    // Multicast is allowed only when every member has no algorithm, the same
                    // sampling frequency as the first member, and multicast support.
                    bool broadcast = false;
                    if (members.Count() > 0)
                    {
                        broadcast = true;
                        double samplingFreq = members.ElementAt(0).GetSamplingFreq();
                        foreach (SynopticObjectViewModel sovmi in members)
                        {
                            if (sovmi.AlgoList.Count > 0)
                            {
                                broadcast = false;
                                break;
                            }
                            if (samplingFreq != sovmi.GetSamplingFreq())
                            {
                                broadcast = false;
                                break;
                            }
                            if (sovmi.ObjectModel.Identity.Multicast == false)
                            {
                                broadcast = false;
                                break;
                            }
                        }
                    }
                    // A container that has disabled multicast forces members to be sent one by
                    // one.
                    if (ContainerViewModel.IsMulticastSupported == false)
                    {
                        ((App)App.Current).Log.Log("multicast impedito per errore precedente", KindStringPair.EKind.DEBUG);
                        broadcast = false;
                    }

                    if (broadcast)
                    {
                        // Skipped when this object's CRCs already agree; one packet built from
                        // this object's data goes to the shared eq's multicast address, which
                        // derived classes supply.
                        if (CustomEqCrcReq != CustomEqCrc)
                        {
                            CommandModel cm = new CommandModel();
                            if (ObjectModel.Identity.CustomEqDescr)
                            {
                                cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR, pDU.data, 20, 0, 3, 1600, true);
                            }
                            else
                            {
                                cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA, pDU.data, 20, 0, 3, 1600, true);
                            }
                            cm.IsGeneric = true;
                            ContainerViewModel.SendMulticast(cm.ToMulticast(getCustomEqMulticastAddress(CustomEqId, null)));
                        }
                    }
                    else
                    {
                        // Each member sends itself with forceSingle true, sharing one confirmation
                        // answer through the safe argument.
                        foreach (SynopticObjectViewModel sovm_i in members)
                        {
                            sovm_i.SendCustomEq(true, ref safe);
                        }
                    }
                }
            }
        }

        public void SendEq(bool forceSingle, ref EConfirm safe)
        {
            //per la sendeq
            EqualizerViewModel eqViewModel = new EqualizerViewModel(new EqualizerModel(8, 8), true, 8, 20, 20000, enableNotify: true);
            // The throwaway view model is not drawn, since it only produces the payload.
            eqViewModel.drawable = false;
            if (synopticObject.Equalizer == null)
            {
                synopticObject.Equalizer = new EqualizerModel(8, 8);
            }
            eqViewModel.Model.CopyFrom(synopticObject.Equalizer);
            eqViewModel.CheckEnabledFilterNum();
            eqViewModel.SOVM = this;
            // Algorithms are applied to the copy, never to the edited curve, so the payload
            // carries their effect while the screen keeps the user's values.
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                avm.Apply(eqViewModel);
            }
            eqViewModel.RecalcAllFilterCoef(GetSamplingFreq());
            EqualizerModel eq = eqViewModel.Model;


            PDU pDU = new PDU();
            int c = 0;
            Int16 crc;
            if (ObjectModel.Identity.EqDescr)
            {
                eq.ToBufferDescr(pDU.data, ref c, GetSamplingFreq());
                crc = SubnetModel.CrcCalc(pDU.data, 40, (c - 40));
            }
            else
            {
                eq.ToBuffer(pDU.data, ref c);
                crc = SubnetModel.CrcCalc(pDU.data, 0, c);
            }
            if (SendEqDisabled)
            {
                return;
            }
            // Same single-path checks as SendCustomEq; the requested CRC in hex is attached for
            // the packet log.
            if ((Group == 0)||(forceSingle))
            {
                if (UserEqCrcReq == UserEqCrc)
                {
                    return;
                }
                if (CommStatusFault == true)
                {
                    return;
                }
                if (!(((App)App.Current).svm.IsConnected))
                {
                    return;
                }
                if (RWflag == false)
                {
                    return;
                }
                if (((App)App.Current).Option.EqSendConfirm)
                {
                    switch (safe)
                    {
                        case EConfirm.YES: break;
                        case EConfirm.NO: return;
                        case EConfirm.UNK:
                            if (MessageBox.Show("Confirm the sending of the Eq command?", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                safe = EConfirm.NO;
                                return;
                            }
                            else
                            {
                                safe = EConfirm.YES;
                            }
                            break;
                    }
                }
                CommandModel cm = new CommandModel();
                cm.Pdu.UserDataLog = UserEqCrcReq.ToString("X");
                if (ObjectModel.Identity.EqDescr)
                {
                    cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_EQ_FILTER_DATA_DESCR, pDU.data, 20, 0, 3, 1600, true);
                }
                else
                {
                    cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_USER_EQUALIZER_FILTER_DATA, pDU.data, 20, 0, 3, 1600, true);
                }
            
                this.GetController().CommandQueue.Enqueue(cm);
            }
            else
            {
                // Group path: non-faulted members of the same group, this one included, filtered
                // lazily as in SendCustomEq.
                if (ContainerViewModel != null)
                {
                    IEnumerable<SynopticObjectViewModel> members = ContainerViewModel.SynopticObjects.Where(x => (x.Group == this.Group)
                        && x.CommStatusFault != true
                        );
                    bool broadcast = false;
                    if (members.Count() > 0)
                    {
                        broadcast = true;
                        double samplingFreq = members.ElementAt(0).GetSamplingFreq();
                        foreach (SynopticObjectViewModel sovmi in members)
                        {
                            if (sovmi.AlgoList.Count > 0)
                            {
                                broadcast = false;
                                break;
                            }
                            if (samplingFreq != sovmi.GetSamplingFreq())
                            {
                                broadcast = false;
                                break;
                            }
                            if (sovmi.ObjectModel.Identity.Multicast == false)
                            {
                                broadcast = false;
                                break;
                            }
                        }
                    }
                    if (ContainerViewModel.IsMulticastSupported == false)
                    {
                        ((App)App.Current).Log.Log("multicast impedito per errore precedente", KindStringPair.EKind.DEBUG);
                        broadcast = false;
                    }

                    if (broadcast)
                    {
                        // Skipped when this object's CRCs agree; one packet goes to the group's
                        // multicast address from GroupDataSource.
                        if (UserEqCrcReq != UserEqCrc)
                        {
                            CommandModel cm = new CommandModel();
                            if (ObjectModel.Identity.EqDescr)
                            {
                                cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_EQ_FILTER_DATA_DESCR, pDU.data, 20, 0, 3, 1600, true);
                            }
                            else
                            {
                                cm.Embed(this.Line, this.ID, (byte)c, ApplicationModel.CMD_SET_USER_EQUALIZER_FILTER_DATA, pDU.data, 20, 0, 3, 1600, true);
                            }
                            cm.IsGeneric = true;
                            cm.Pdu.UserDataLog = UserEqCrcReq.ToString("X");
                            bool tempIsEqCopied;
                            ContainerViewModel.SendMulticast(cm.ToMulticast(GroupDataSource.GetGroup(Group, null, out tempIsEqCopied).MulticastAddress));
                        }
                    }
                    else
                    {
                        // Each member sends itself, sharing the confirmation answer.
                        foreach (SynopticObjectViewModel sovm_i in members)
                        {
                            sovm_i.SendEq(true, ref safe);
                        }
                    }
                }
            }
        }

        public void GetCustomEqSend()
        {
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 0, ApplicationModel.CMD_GET_CUSTOM_EQ_FILTER_DATA_DESCR, null, 20, 0, 3, 1600, true);
        }

        public void GetEqSend()
        {
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 0, ApplicationModel.CMD_GET_EQ_FILTER_DATA_DESCR, null, 20, 0, 3, 1600, true);
        }

        /// <summary>
        /// Decodes a custom-eq read reply into the object's model; an invalid curve is replaced by
        /// a flat one and logged. The CustomEqualizer getter then rebuilds around the new model.
        /// Both CRCs are set to the recomputed value, so the object counts as synchronized with
        /// what it just read.
        /// </summary>
        public void GetCustomEqUnpack(PDU receive)
        {
            CustomEqualizerModel eqm = CustomEqualizerModel;
            eqm.FromBuffer(receive.data, GetSamplingFreq());
            string msg = "";
            if (!eqm.Validate(ref msg))
            {
                ObjectModel.CustomEqualizer = new CustomEqualizerModel(8, 8);
                string str = "Object " + ObjectModel.GetByProjectCoordinate() + ": error reading custom equalizer from device, reverting to flat";
                App app_current = ((App)App.Current);
                app_current.Log.Log(str, KindStringPair.EKind.DEBUG);
            }
            CustomEqualizer.AsseXUpdate();
            CustomEqualizer.UpdateFiltersIsActive();
            CustomEqCrcReq = GetCustomEqCrc();
            CustomEqCrc = CustomEqCrcReq;
        }

        /// <summary>
        /// Refresh without a reply: only the requested CRC is recomputed, so a curve different from
        /// the device's shows as out of sync.
        /// </summary>
        public void GetCustomEqUnpack()
        {
            if (!ObjectModel.Identity.CustomEq)
            {
                return;
            }
            CustomEqualizer.AsseXUpdate();
            CustomEqualizer.UpdateFiltersIsActive();
            CustomEqCrcReq = GetCustomEqCrc();
        }

        /// <summary>
        /// Same as the custom version for the user equalizer; a valid curve that still produced
        /// validation text is logged as a warning.
        /// </summary>
        public void GetEqUnpack(PDU receive)
        {
            EqualizerModel eqm = EqualizerModel;
            eqm.FromBuffer(receive.data, GetSamplingFreq());
            string msg = "";
            if (!eqm.Validate(ref msg))
            {
                ObjectModel.Equalizer = new EqualizerModel(8, 8);
                string str = "Object " + ObjectModel.GetByProjectCoordinate() + ": error reading equalizer from device, reverting to flat";
                App app_current = ((App)App.Current);
                app_current.Log.Log(str, KindStringPair.EKind.DEBUG);
            }
            else
            {
                if (msg.Length>0)
                {
                    string str = "Object " + ObjectModel.GetByProjectCoordinate() + ":"+msg;
                    App app_current = ((App)App.Current);
                    app_current.Log.Log(str, KindStringPair.EKind.WARNING);
                }
            }
            Equalizer.AsseXUpdate();
            Equalizer.UpdateFiltersIsActive();
            UserEqCrcReq = GetEqCrc();
            UserEqCrc = UserEqCrcReq;
        }

        /// <summary>
        /// Refresh without a reply: recomputes only the requested CRC.
        /// </summary>
        public void GetEqUnpack()
        {
            Equalizer.AsseXUpdate();
            Equalizer.UpdateFiltersIsActive();
            UserEqCrcReq = GetEqCrc();
        }

        /// <summary>
        /// A save is queued when none was recorded or the recorded CRC differs from the device CRC.
        /// For a shared id every project model with that id is checked against this object's
        /// CustomEqCrc, and each save is addressed to that member's line and ID.
        /// </summary>
        public void SaveCustomEq(bool forceSingle = false)
        {
            if (!ObjectModel.Identity.CustomEq)
            {
                return;
            }
            if ((CustomEqId == null)||(forceSingle))
            {
                if ((CustomEqCrcSavedFlag == false) || (CustomEqCrcSaved != CustomEqCrc))
                {
                    launchSaveEqCommand(this.Line, this.ID);
                }
            }
            else
            {
                foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
                {
                    if (sobjm.CustomEqId == CustomEqId)
                    {
                        if ((sobjm.CustomEqCrcSavedFlag == false) || (sobjm.CustomEqCrcSaved != CustomEqCrc))
                        {
                            launchSaveEqCommand(sobjm.SlaveLine, sobjm.SlaveID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether any save was queued, so callers can tell a no-op from a real save. Group
        /// members are checked against this object's UserEqCrc.
        /// </summary>
        public bool SaveEq(bool forceSingle = false)
        {
            bool sent = false;
            if ((Group == 0) || (forceSingle))
            {
                if ((UserEqCrcSavedFlag == false) || (UserEqCrcSaved != UserEqCrc))
                {
                    launchSaveEqCommand(this.Line, this.ID);
                    sent = true;
                }
            }
            else
            {
                foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
                {
                    if (sobjm.Group == Group)
                    {
                        if ((sobjm.UserEqCrcSavedFlag == false) || (sobjm.UserEqCrcSaved != UserEqCrc))
                        {
                            launchSaveEqCommand(sobjm.SlaveLine, sobjm.SlaveID);
                            sent = true;
                        }
                    }
                }
            }
            return sent;
        }

        /// <summary>
        /// One-byte zero payload, always queued on this object's controller; the reply is handled
        /// by the CMD_SAVE_USER_EQ case of SetBridge.
        /// </summary>
        private void launchSaveEqCommand(Byte subnetid, Byte slaveid)
        {
            CommandModel cm = new CommandModel();
            cm.Embed(subnetid, slaveid, (byte)1, (UInt16)ApplicationModel.CMD_SAVE_USER_EQ, new byte[1], 20, 0, 3, 1600, true);
            GetController().CommandQueue.Enqueue(cm);
        }

        /// <summary>
        /// Asks the device CRC of this object, or of every project model sharing its id; replies
        /// land in SetBridge's CRC cases.
        /// </summary>
        public void CheckCustomEq()
        {
            if (CustomEqId == null)
            {
                CommandModel cm = new CommandModel();
                cm.Embed(this.Line, this.ID, (byte)1, (UInt16)ApplicationModel.CMD_GET_CRC_CUSTOM_EQ, new byte[1], 20, 0, 3, 1600, true);
                GetController().CommandQueue.Enqueue(cm);
            }
            else
            {
                foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
                {
                    if (sobjm.CustomEqId == CustomEqId)
                    {
                        CommandModel cm = new CommandModel();
                        cm.Embed(sobjm.SlaveLine, sobjm.SlaveID, (byte)1, (UInt16)ApplicationModel.CMD_GET_CRC_CUSTOM_EQ, new byte[1], 20, 0, 3, 1600, true);
                        GetController().CommandQueue.Enqueue(cm);
                    }
                }
            }
        }

        /// <summary>
        /// Same as CheckCustomEq for the user equalizer, keyed on Group.
        /// </summary>
        public void CheckEq()
        {
            if (Group == 0)
            {
                CommandModel cm = new CommandModel();
                cm.Embed(this.Line, this.ID, (byte)1, (UInt16)ApplicationModel.CMD_GET_CRC_USER_EQ, new byte[1], 20, 0, 3, 1600, true);
                GetController().CommandQueue.Enqueue(cm);
            }
            else
            {
                foreach (SynopticObjectModel sobjm in SynopticDataSource.ObjList)
                {
                    if (sobjm.Group == Group)
                    {
                        CommandModel cm = new CommandModel();
                        cm.Embed(sobjm.SlaveLine, sobjm.SlaveID, (byte)1, (UInt16)ApplicationModel.CMD_GET_CRC_USER_EQ, new byte[1], 20, 0, 3, 1600, true);
                        GetController().CommandQueue.Enqueue(cm);
                    }
                }
            }
        }

        /// <summary>
        /// Overridable so derived devices can report another rate; every CRC, send and unpack path
        /// calls this.
        /// </summary>
        public virtual double GetSamplingFreq()
        {
            return ObjectModel.SamplingFreq;
        }

        /// <summary>
        /// Applies a matched project model to this live object; a model of another concrete type is
        /// ignored, and a grouped source throws. The user eq is copied only for descriptor-capable
        /// devices that are ungrouped. Both cached views are dropped, multicast cleared, and the
        /// mute copied when the source has a signal.
        /// </summary>
        public virtual void MatchFrom(SynopticObjectModel _src)
        {
            if (ObjectModel.GetType() != _src.GetType())
            {
                return;
            }
            if (_src.Group != 0)
            {
                throw new Exception("il gruppo dev'essere 0");
            }
            LogicID = _src.LogicID;
            evm = null;
            if (synopticObject.Identity.EqDescr)
            {
                if (Group == 0)
                {
                    synopticObject.Equalizer = new EqualizerModel(8, 8);
                    if (_src.Equalizer != null)
                    {
                        synopticObject.Equalizer.CopyFrom(_src.Equalizer);
                    }
                }
            }
            ceqvm = null;
            SetMulticastAddress(0);
            if (_src.Signal != null)
            {
                Signal.Mute = _src.Signal.Mute;
            }
        }

        /// <summary>
        /// Full copy from a model of the same type. Group and custom-eq id are written to the model
        /// directly, bypassing the Group and CustomEqId setters and their synchronization and
        /// sends. For a group or shared id the source curve is offered to the shared store and the
        /// shared model adopted.
        /// </summary>
        public virtual void CopyFrom(SynopticObjectModel _src)
        {
            if (ObjectModel.GetType() != _src.GetType())
            {
                return;
            }
            Next = _src.NextId;
            Prev = _src.PrevId;
            synopticObject.Autopos = _src.Autopos;
            X = _src.X;
            Y = _src.Y;
            synopticObject.Group = _src.Group;
            synopticObject.CustomEqId = _src.CustomEqId;
            LogicID = _src.LogicID;
            if (Group == 0)
            {
                evm = null;
                synopticObject.Equalizer = new EqualizerModel(8, 8);
                if (_src.Equalizer != null)
                {
                    synopticObject.Equalizer.CopyFrom(_src.Equalizer);
                }
                SetMulticastAddress(0);
            }
            else
            {
                EqualizerModel temp = new EqualizerModel(8, 8);
                temp.CopyFrom(_src.Equalizer);
                bool isEqCopied;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, temp, out isEqCopied);
                evm = null; //se necessario si riscrive
                synopticObject.Equalizer = gvm.Model;
                SetMulticastAddress(gvm.MulticastAddress);
            }
            if (CustomEqId == null)
            {
                ceqvm = null;
                synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
                if (_src.CustomEqualizer != null)
                {
                    synopticObject.CustomEqualizer.CopyFrom(_src.CustomEqualizer);
                }
            }
            else
            {
                ceqvm = null;
                CustomEqualizerModel temp = new CustomEqualizerModel(8, 8);
                temp.CopyFrom(_src.CustomEqualizer);
                bool isEqCopied;
                CustomEqualizerViewModel custeqvm = getCustomEq(CustomEqId, temp, out isEqCopied);
                synopticObject.CustomEqualizer = (CustomEqualizerModel)custeqvm.Model;
            }
            if (_src.Signal != null)
            {
                synopticObject.Signal.CopyFrom(_src.Signal);
            }
            ForceError = _src.ForceError;
        }

        /// <summary>
        /// Leaves any group first, which resynchronizes and sends a flat curve, then pastes the
        /// source curve. Coefficients are recalculated at a fixed 96000 rather than
        /// GetSamplingFreq, and the requested CRC is recomputed; nothing more is sent here.
        /// </summary>
        public virtual void PasteExec(SynopticObjectViewModel _src)
        {
            Group = 0;
            Equalizer.PasteExec(_src.Equalizer);
            Equalizer.RecalcAllFilterCoef(96000);
            UserEqCrcReq = GetEqCrc();
        }

        /// <summary>
        /// State of the file-based firmware upgrade; fu_sentPacketSave is the checkpoint that
        /// resends resume from.
        /// </summary>
        FileStream firmwareUpgradeFile = null;
        FirmwareUpgradeFile fuf = null;
        UInt32 fu_streamType = 0;
        UInt32 fu_streamDevice = 0;
        UInt32 fu_streamStart = 0;
        UInt32 fu_len = 0;
        Byte[] fu_rawData = null;
        int fu_rawDataIndex = 0;
        Byte[] fu_hardwareSet = null;
        UInt32 fu_sentPacketSave = 0;

        /// <summary>
        /// Runs only when the container grants the upgrade lock. It opens the file, sums the
        /// lengths from GetSectionLen into FirmwareUpgradeTotal, resets the counters and queues the
        /// first section. An exception closes whatever was opened and ends the attempt without a
        /// message.
        /// </summary>
        public void FirmwareUpgrade(String filename)
        {
            if (ContainerViewModel != null)
            {
                if (ContainerViewModel.FULock(this) == true)
                {
                    try
                    {
                        firmwareUpgradeFile = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read);
                        fuf = new FirmwareUpgradeFile();
                        fuf.Open(firmwareUpgradeFile);
                        List<uint> lenv = fuf.GetSectionLen();
                        uint lent = 0;
                        foreach (UInt32 lenp in lenv)
                        {
                            lent += lenp;
                        }
                        FirmwareUpgradeTotal = lent;
                        firmwareUpgradeSentPackets = 0;
                        fuPacketsToSend = 0;
                        FirmwareUpgradeSection();
                    }
                    catch (Exception)
                    {
                        if (fuf != null)
                        {
                            fuf.Close();
                        }
                        if (firmwareUpgradeFile != null)
                        {
                            firmwareUpgradeFile.Close();
                            firmwareUpgradeFile.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checkpoints progress, resets the error count and queues the current section. When
        /// GetCurSection returns null the upgrade is complete if the sent count equals the total: a
        /// system reset is queued, the files closed, and TCP controllers restart UDP reading.
        /// Otherwise the mismatch is reported.
        /// </summary>
        void FirmwareUpgradeSection()
        {
            SaveSentPackets();
            fuErrors = 0;
            UInt32 streamType;
            UInt32 streamDevice;
            UInt32 streamStart;
            Byte[] FwData = fuf.GetCurSection(out streamType, out streamDevice, out streamStart);
            if (FwData!=null)
            {
                int firmwareUpgradeTotalDelay = (int)NorroVia.Properties.Settings.Default["FirmwareUpgradeTotalDelay"];
                ((App)App.Current).SetFirmwareUpgradeTotalDelay(DateTime.Now.AddSeconds(firmwareUpgradeTotalDelay));
                FirmwareUpgrade(fuf.Brand, fuf.Id, fuf.HwSet, streamType, streamDevice, streamStart, FwData);
            }
            else
            {
                if(FirmwareUpgradeSentPackets == this.FirmwareUpgradeTotal)
                {
                    this.FirmwareUpgradeViewVisible = false;
                    if (ContainerViewModel != null)
                    {
                        ContainerViewModel.FireRequestRefresh();
                    }
                    CommandModel cm;
                    cm = new CommandModel();
                    cm.Embed(this.Line, this.ID, 0, ApplicationModel.CMD_RAW_SYSTEM_RESET, null, 20, 0, 3, 1600, true);
                    this.GetController().CommandQueue.Enqueue(cm);
                    fuf.Close();
                    firmwareUpgradeFile.Close();
                    firmwareUpgradeFile.Dispose();
                    if (GetController().ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                    {
                        ((App)App.Current).UdpRead();
                    }
                }
                else
                {
                    MessageBox.Show("Firmware upgrade wrong packet number, sent:" + FirmwareUpgradeSentPackets.ToString() + " requested:" + FirmwareUpgradeTotal.ToString() + " prepared:" + fuPacketsToSend.ToString(), ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
                    fuf.Close();
                    firmwareUpgradeFile.Close();
                    firmwareUpgradeFile.Dispose();
                }
            }
        }

        /// <summary>
        /// A file for another brand or type is rejected with a warning, the lock released and the
        /// controller stopped, unless checkType is false or ID is 0. Returns 1 when the section was
        /// queued and 0 when rejected.
        /// </summary>
        public int FirmwareUpgrade(Byte brand, UInt16 id, Byte[] hwSet, UInt32 type, UInt32 device, UInt32 start, Byte[] rawData, bool checkType = true)
        {
            if ((brand != synopticObject.Identity.Brand) || (id != synopticObject.Identity.TypeID))
            {
                if (checkType && ID > 0)
                {
                    MessageBox.Show("Firmware Upgrade incompatible Device", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    ((App)App.Current).svm.FUUnlock();
                    GetController().State = ControllerViewModel.EState.STOP;
                    return 0;
                }
            }
            FirmwareUpgrade(type, device, start, (UInt32)rawData.Length, rawData, 0, hwSet);
            return 1;
        }

        /// <summary>
        /// Queues a whole section: Init Stream with type, device and start as three 4-byte values
        /// in machine byte order, then Open Stream with the length, the data chunks, Close Stream
        /// and Set Hardware. Progress is first reset to the checkpoint.
        /// </summary>
        void FirmwareUpgrade(UInt32 streamType, UInt32 streamDevice, UInt32 streamStart, UInt32 len, Byte[] rawData, int rawDataIndex, Byte[] hardwareSet)
        {
            fu_streamType = streamType;
            fu_streamDevice = streamDevice;
            fu_streamStart = streamStart;
            fu_len = len;
            fu_rawData = rawData;
            fu_rawDataIndex = rawDataIndex;
            fu_hardwareSet = hardwareSet;
            FirmwareUpgradeSentPackets = fu_sentPacketSave;
            CommandModel cm = new CommandModel();
            Byte[] userData = new Byte[12];
            int ptr = 0;
            Byte[] stTp = BitConverter.GetBytes(streamType);
            userData[ptr++] = stTp[0];
            userData[ptr++] = stTp[1];
            userData[ptr++] = stTp[2];
            userData[ptr++] = stTp[3];
            Byte[] stDev = BitConverter.GetBytes(streamDevice);
            userData[ptr++] = stDev[0];
            userData[ptr++] = stDev[1];
            userData[ptr++] = stDev[2];
            userData[ptr++] = stDev[3];
            Byte[] stSt = BitConverter.GetBytes(streamStart);
            userData[ptr++] = stSt[0];
            userData[ptr++] = stSt[1];
            userData[ptr++] = stSt[2];
            userData[ptr++] = stSt[3];
            cm.Embed(this.Line, this.ID, 12, ApplicationModel.CMD_RAW_INIT_STREAM, userData, 20, 0, 3, 1600, true);
            this.GetController().CommandQueue.Enqueue(cm);
            ptr = 0;
            Byte[] stLn = BitConverter.GetBytes(len);
            ptr = 0;
            userData[ptr++] = stLn[0];
            userData[ptr++] = stLn[1];
            userData[ptr++] = stLn[2];
            userData[ptr++] = stLn[3];
            CommandModel cm1 = new CommandModel();
            Byte timeout = 8;
            int delayCommand = 2000;
            cm1.Embed(this.Line, this.ID, 4, ApplicationModel.CMD_RAW_OPEN_STREAM, userData, timeout, 0, 3, delayCommand, true, "raw open stream", null, this.ObjectModel.Identity.Description);
            this.GetController().CommandQueue.Enqueue(cm1);
            int imax = rawData.Length;
            byte max = 245;
            ptr = rawDataIndex;
            int count = 0;
            // Chunks are at most 245 bytes and only the last one is shorter; e.g. 600 bytes give
            // 245, 245 and 110. Each packet gets the offset into rawData, and fuPacketsToSend
            // counts packets across sections.
            while (ptr < imax)
            {
                if ((ptr + max) > imax)
                {
                    max = (Byte)(imax - ptr);
                }
                CommandModel cm2 = new CommandModel();
                cm2.Embed(this.Line, this.ID, max, ApplicationModel.CMD_RAW_UPDATE_STREAM, rawData, timeout, ptr, 0, delayCommand, true, "raw update stream", null, this.ObjectModel.Identity.Description);
                ptr += max;
                this.GetController().CommandQueue.Enqueue(cm2);
                count++;
                fuPacketsToSend++;
            }
            CommandModel cm3 = new CommandModel();
            cm3.Embed(this.Line, this.ID, 0, ApplicationModel.CMD_RAW_CLOSE_STREAM, null, timeout, 0, 3, delayCommand, true, "raw close stream", null, this.ObjectModel.Identity.Description);
            this.GetController().CommandQueue.Enqueue(cm3);
            CommandModel cm4 = new CommandModel();
            // The 10-byte hardware set goes last; its acknowledgement is the checkpoint for the
            // section.
            cm4.Embed(this.Line, this.ID, 10, ApplicationModel.CMD_SET_HARDWARE, hardwareSet, 20, 0, 3, 1600, true, "set hardware", null, this.ObjectModel.Identity.Description);
            this.GetController().CommandQueue.Enqueue(cm4);
            FirmwareUpgradeViewVisible = true;
            if (ContainerViewModel != null)
            {
                ContainerViewModel.FireRequestRefresh();
            }
        }

        uint firmwareUpgradeTotal = 0;
        public UInt32 FirmwareUpgradeTotal
        {
            get
            {
                return firmwareUpgradeTotal;
            }
            set
            {
                if (value != firmwareUpgradeTotal)
                {
                    firmwareUpgradeTotal = value;
                    OnPropertyChanged("FirmwareUpgradeTotal");
                }
            }
        }

        uint firmwareUpgradeSentPackets = 0;
        public UInt32 FirmwareUpgradeSentPackets
        {
            get
            {
                return firmwareUpgradeSentPackets;
            }
            set
            {
                if (value != firmwareUpgradeSentPackets)
                {
                    firmwareUpgradeSentPackets = value;
                    OnPropertyChanged("FirmwareUpgradeSentPackets");
                }
            }
        }

        uint fuPacketsToSend = 0;
        /// <summary>
        /// Errors that SetBridgeError retries before an upgrade is aborted; the 11th error aborts.
        /// </summary>
        int MAX_FU_ERRORS = 10;
        int fuErrors = 0;
        bool fuViewVisible = false;
        public bool FirmwareUpgradeViewVisible
        {
            get
            {
                return fuViewVisible;
            }
            set
            {
                if (value != fuViewVisible)
                {
                    fuViewVisible = value;
                    OnPropertyChanged("FirmwareUpgradeViewVisible");
                }
            }
        }

        public FirmwareUpgradeView fuv;

        /// <summary>
        /// Stores the current progress as the point that resends resume from.
        /// </summary>
        internal void SaveSentPackets()
        {
            fu_sentPacketSave = FirmwareUpgradeSentPackets;
        }

        private bool firstVerbose;
        /// <summary>
        /// Arms the one-time check in SetStatusBase that asks for verbose status after the first
        /// status frame whose byte 0 is 1.
        /// </summary>
        public virtual void InitStatus()
        {
            firstVerbose = true;
        }

        /// <summary>
        /// Last mute seen by SoloMuteManage; it starts null, so the first known mute counts as a
        /// change.
        /// </summary>
        private Boolean? oldmute = null;
        /// <summary>
        /// Acts only when the mute differs from the last seen value. A muted object that was soloed
        /// drops its solo locally, in the field only with no SendSolo, and refreshes the solo
        /// bindings. Group and custom-eq mute views are refreshed on every change.
        /// </summary>
        public void SoloMuteManage()
        {
            if (signal.Mute != oldmute)
            {
                if ((Mute == true) && (Solo == true))
                {
                    solo = false;
                    OnPropertyChanged("Solo");
                    if (!NotGrouped)
                    {
                        OnPropertyChanged("GroupSolo");
                    }
                    if (!NotCustomEq)
                    {
                        OnPropertyChanged("CustomEqSolo");
                    }
                }
                OnPropertyChanged("GroupMute");
                OnPropertyChanged("CustomEqMute");
                OnPropertyChanged("MuteGroup");
            }
            oldmute = signal.Mute;
        }

        /// <summary>
        /// Binding entry for the mute button: an ungrouped object mutes itself, a grouped one mutes
        /// its whole group with null taken as unmuted. A missing group view model throws.
        /// </summary>
        public bool? MuteEx
        {
            get
            {
                return Mute;
            }
            set
            {
                if (!RWflag)
                {
                    return;
                }
                if (NotGrouped)
                {
                    Mute = value;
                }
                else
                {
                    bool isEqCopied = false;
                    GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                    if (gvm != null)
                    {
                        gvm.Mute = value == true;
                    }
                    else
                    {
                        throw new Exception("group view model not found");
                    }
                }
            }
        }

        /// <summary>
        /// Time of the last accepted status frame; it starts at DateTime.MinValue, so the first
        /// frame always passes the rate limit.
        /// </summary>
        private DateTime prev;
        long deltamax;

        public virtual bool? Mute
        {
            get
            {
                return Signal.Mute;
            }
            set
            {
                if (!RWflag)
                {
                    return;
                }
                // For ID 255 the mixed-selection flag is cleared on every set, before and after
                // the change test.
                if (ID == 255)
                {
                    MultiMuteIsDifferent = false;
                }
                if (value != Signal.Mute)
                {
                    if (ID == 255)
                    {
                        MultiMuteIsDifferent = false;
                    }
                    if (!muteExclusive)
                    {
                        bool alt = false;
                        // Confirmation works as for Solo; answering No leaves the mute unchanged.
                        if (((App)App.Current).Option.MuteSendConfirm & !IgnoreMuteConfirm & IsControllerConnected)
                        {
                            if (MessageBox.Show("Confirm the sending of the Mute command?", ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        alt = false;
                        // Alt on a grouped object sends a group mute to the group's multicast
                        // address instead of changing this object; value must be non-null here
                        // since its Value is read.
                        if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && !ignoreAltKey && (Group!=0))
                        {
                            alt = true;
                        }
                        if (alt)
                        {
                            if (ContainerViewModel != null)
                            {
                                GroupViewModel gvm = GroupDataSource.GroupList.FirstOrDefault(x => x.GroupID == Group);
                                ContainerViewModel.SendGroupMute(this, value.Value, gvm.MulticastAddress);
                            }
                        }
                        else
                        {
                            // Local path: Signal.Mute raises Signal_PropertyChanged, which
                            // refreshes the mute bindings. With a multi-selection the new value is
                            // copied to every selected object, and solo is reconciled afterwards.
                            Signal.Mute = value;
                            if (Selection != null)
                            {
                                MultiSelectionChange();
                            }
                            SoloMuteManage();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the current mute as a 4-byte mask: every bit set when muted, no bit set when
        /// unmuted or unknown.
        /// </summary>
        public virtual void WriteMute()
        {
            Byte[] userData = new Byte[4];
            if (Mute == true)
            {
                userData[0] = 0xff;
                userData[1] = 0xff;
                userData[2] = 0xff;
                userData[3] = 0xff;
            }
            CommandModel cm = new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, userData, 4, 0, 3, 1000, true, "set mute", null, this.ObjectModel.Identity.Description);
            cm.IsGeneric = true;
            GetController().CommandQueue.Enqueue(cm);
        }
        /// <summary>
        /// Group 0 reads as not muted; otherwise the group view model's mute is returned.
        /// </summary>
        public Boolean? MuteGroup
        {
            get
            {
                if (Group == 0)
                {
                    return false;
                }
                bool isEqCopied = false;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                return gvm.Mute;
            }
            set
            {
                bool isEqCopied = false;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                if (gvm.Mute != value)
                {
                    gvm.Mute = value;
                }
            }
        }

        /// <summary>
        /// usato per benimostrare totali mute e solo
        /// </summary>
        public Boolean SoloGroup
        {
            // Group 0 reads as not soloed; otherwise the group's solo is returned.
            get
            {
                if (Group == 0)
                {
                    return false;
                }
                bool isEqCopied = false;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                return gvm.Solo;
            }
            set
            {
                bool isEqCopied = false;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                if (gvm.Solo != value)
                {
                    gvm.Solo = value;
                }
            }
        }

        public void UpdateGroupMuteSolo()
        {
            OnPropertyChanged("MuteGroup");
            OnPropertyChanged("SoloGroup");
        }

        public double FPS { get; set; }
        public double FPSMax { get; set; }
        public double FPSMin { get; set; }
        public double Elapsed { get; set; }
        public long Deltamax
        {
            get
            {
                return deltamax;
            }
            set
            {
                deltamax = value;
                OnPropertyChanged("Deltamax");
            }
        }
        public Int32 FrameCount { get; set; }
        /// <summary>
        /// Rate limit: a frame arriving less than svm.milliPerSlave ms after the last accepted one
        /// returns false and does not reset the clock; e.g. with 100 ms a frame 60 ms later is
        /// dropped.
        /// </summary>
        public bool SetStatusBase(byte[] data)
        {
            // Once per InitStatus, the first frame whose byte 0 is 1 asks for verbose status level
            // 1 unless the detail is expanded and visible.
            if (firstVerbose)
            {
                if (data[0] == 1)
                {
                    firstVerbose = false;
                    if ((detailMode != EDetailMode.ModeExpand) || (ExpansionVisibility != System.Windows.Visibility.Visible))
                    {
                        GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 1, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 1 }, 4, 0, 3, 1000, true, "set verbose status", null, this.ObjectModel.Identity.Description));
                    }
                }
            }
            DateTime now = DateTime.Now;
            TimeSpan delta = now - prev;
            if (delta.TotalMilliseconds < ((App)App.Current).svm.milliPerSlave)
            {
                return false;
            }
            prev = now;
            FrameCount++;
            if (ContainerViewModel != null)
            {
                // FPS is frames per second since measuring began, truncated to whole frames; e.g.
                // 7 frames over 2300 ms gives 3. Max and min are updated from it.
                if (ContainerViewModel.IsFpsActive)
                {
                    Elapsed += delta.TotalMilliseconds;
                    FPS = (Int32)(((double)1000 * FrameCount) / Elapsed);
                    OnPropertyChanged("FPS");
                    if (FPS > FPSMax)
                    {
                        FPSMax = FPS;
                        OnPropertyChanged("FPSMax");
                    }
                    double curMax = FPS;
                    if (FPS < FPSMin)
                    {
                        FPSMin = FPS;
                        double curMin = FPSMin;
                        OnPropertyChanged("FPSMin");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 0xFFFFFFFF stands for no step given, which selects IGNORE_STEP; any other value is used
        /// as is.
        /// </summary>
        protected void PresetStartIgnore(uint step = 0xFFFFFFFF)
        {
            if (step == 0xFFFFFFFF)
            {
                ignorePreset = IGNORE_STEP;
            }
            else
            {
                ignorePreset = step;
            }
        }

        /// <summary>
        /// 65535 means no successor; StringID is raised because the label shows link arrows.
        /// </summary>
        public UInt16 Next
        {
            get
            {
                return synopticObject.NextId;
            }
            set
            {
                if (Next != value)
                {
                    synopticObject.NextId = value;
                    OnPropertyChanged("Next");
                    OnPropertyChanged("StringID");
                }
            }
        }
        public UInt16 Prev
        {
            get
            {
                return synopticObject.PrevId;
            }
            set
            {
                if (Prev != value)
                {
                    synopticObject.PrevId = value;
                    OnPropertyChanged("Prev");
                    OnPropertyChanged("StringID");
                }
            }
        }

        /// <summary>
        /// Shifts every successor down by h, following Next links to the end of the chain; with
        /// A→B→C, A.RecursePosition(10) moves B and C by 10 each and leaves A where it is.
        /// </summary>
        internal void RecursePosition(double h)
        {
            if (Next != 65535)
            {
                if (ContainerViewModel != null)
                {
                    SynopticObjectViewModel sovm = ContainerViewModel.GetObjectByUniqueId(Next);
                    if (sovm != null)
                    {
                        sovm.Y += h;
                        sovm.RecursePosition(h);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the object's index on screen as its logic ID; nothing is sent until LogicIdSave.
        /// </summary>
        public void LogicIdVideoSave()
        {
            LogicID = synopticObject.Index;
        }

        /// <summary>
        /// Writes the logic ID as 2 bytes in machine byte order through AddCommand and logs it. It
        /// then mirrors the ID into the registered model found by ID, line and controller, and
        /// throws if that model is missing. SetBridge handles the acknowledgement.
        /// </summary>
        public void LogicIdSave()
        {
            Byte[] userData = BitConverter.GetBytes(LogicID);
            CommandModel cm = new CommandModel(Line, ID, 2, ApplicationModel.CMD_SET_LOGIC_ID, userData, 4, 0, 3, 1000, true, "set logic ID", null, this.ObjectModel.Identity.Description);
            cm.IsGeneric = true;
            GetController().AddCommand(cm);
            String msg = "savelogic id " + LogicID.ToString() + " to:" + GetStringId();
            App app_current = ((App)App.Current);
            app_current.Log.Log(msg, KindStringPair.EKind.DEBUG);
            SynopticObjectModel som = SynopticDataSource.GetModel(ID, Line, ControllerID, true);
            if (som != null)
            {
                som.LogicID = LogicID;
            }
            else
            {
                throw new Exception("LogicIdSave registered object not found");
            }
        }

        protected int speakerIndex;
        public int SpeakerIndex
        {
            get
            {
                return speakerIndex;
            }
            set
            {
                if (speakerIndex != value)
                {
                    speakerIndex = value;
                }
            }
        }

        public virtual bool AutoTest(bool inc, bool modeIndex, bool rst)
        {
            return true;
        }

        /// <summary>
        /// A mask with no bit set, in machine byte order.
        /// </summary>
        public virtual void DisableMute()
        {
            uint mask = 0;
            Byte[] userData = BitConverter.GetBytes(mask);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, userData, 4, 0, 3, 1000, true, "set mute", null, this.ObjectModel.Identity.Description));
        }

        /// <summary>
        /// Every bit of the mask set.
        /// </summary>
        public virtual void EnableMute()
        {
            uint mask = 0xFFFFFFFF;
            Byte[] userData = BitConverter.GetBytes(mask);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, userData, 4, 0, 3, 1000, true, "set mute", null, this.ObjectModel.Identity.Description));
        }

        public virtual bool ElectronicFault
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null when unlinked; otherwise the container's lookup, so ContainerViewModel must be set.
        /// </summary>
        internal SynopticObjectViewModel GetPrev()
        {
            if (this.Prev == 65535)
            {
                return null;
            }
            return ContainerViewModel.GetObjectByUniqueId(this.Prev);
        }

        /// <summary>
        /// With hierarchy layout on, the successor gets this object's X and a Y 2 units below this
        /// control's measured height; e.g. Y 100 and height 40 give 142. The container then
        /// resolves overlaps and the step repeats down the chain. Without UC the successor keeps
        /// its Y.
        /// </summary>
        internal void PosHierarchy()
        {
            if (!((App)App.Current).Options2.Hierarchy)
            {
                return;
            }
            SynopticObjectViewModel sovm = GetNext();
            if (sovm != null)
            {
                sovm.X = X;
                if (UC != null)
                {
                    sovm.Y = Y + UC.DesiredSize.Height + 2.0;
                }
                int recursion = 0;
                ContainerViewModel.CheckPosition(sovm, ref recursion);
                sovm.PosHierarchy();
            }
        }

        /// <summary>
        /// Walks Prev links to the head of the chain. Each visited object decrements its own
        /// parentRecursion and throws on reaching exactly 0; the catch returns the object that
        /// threw. The svm argument serves only the first step, and deeper steps use each object's
        /// container.
        /// </summary>
        internal SynopticObjectViewModel GetFirstParent(SynopticViewModel svm = null)
        {
            try
            {
                parentRecursion--;
                if (parentRecursion == 0)
                {
                    throw new Exception("almost stack overflow");
                }
                if (this.Prev == 65535)
                {
                    return this;
                }
                SynopticObjectViewModel m = null;
                if(svm!=null)
                {
                    m = svm.GetObjectByUniqueId(this.Prev);
                }
                else if (ContainerViewModel != null)
                {
                    m = ContainerViewModel.GetObjectByUniqueId(this.Prev);
                }
                if (m != null)
                {
                    return m.GetFirstParent();
                }
            }
            catch
            {
                return this;
            }
            return this;
        }

        internal SynopticObjectViewModel GetNext()
        {
            if (this.Next == 65535)
            {
                return null;
            }
            return ContainerViewModel.GetObjectByUniqueId(this.Next);
        }

        internal int parentRecursion;
        /// <summary>
        /// The main view's selection while multi-view selection is enabled, else null;
        /// IsControllerConnected, the Mute setter and the multi-selection methods branch on that.
        /// </summary>
        public List<SynopticObjectViewModel> Selection
        {
            get
            {
                if (multiViewSelectionEnable == true)
                {
                    return ((App)App.Current).svm.Selection;
                }
                return null;
            }
        }
        protected int listenerCount = 0;

        private bool multiMuteIsDifferent = false;
        public bool MultiMuteIsDifferent
        {
            get
            {
                return multiMuteIsDifferent;
            }
            set
            {
                if (value != multiMuteIsDifferent)
                {
                    multiMuteIsDifferent = value;
                    OnPropertyChanged("MultiMuteIsDifferent");
                }
            }
        }

        /// <summary>
        /// Combined mute of the selection: the first value when all agree, otherwise false with
        /// MultiMuteIsDifferent set; e.g. true, true, null gives false and mixed. The result goes
        /// into Signal directly, bypassing the Mute setter, its confirmation and its propagation.
        /// </summary>
        public virtual void MultiSelectionUpdate()
        {
            MultiMuteIsDifferent = false;
            bool? check = Selection[0].Mute;
            for (int i = 1; i < Selection.Count; i++)
            {
                if (Selection[i].Mute != check)
                {
                    check = false;
                    MultiMuteIsDifferent = true;
                }
            }
            Signal.Mute = check;
            OnPropertyChanged("Mute");
        }
        /// <summary>
        /// Pushes this object's mute to every selected object with confirmation suppressed for
        /// each. It is skipped while writeBlock is set or the selection is mixed, and readBackBlock
        /// stops vm_PropertyChanged from recomputing the combined state meanwhile.
        /// </summary>
        public virtual void MultiSelectionChange()
        {
            if (writeBlock)
            {
                return;
            }
            if (MultiMuteIsDifferent)
            {
                return;
            }
            readBackBlock = true;
            foreach (SynopticObjectViewModel sovm in Selection)
            {
                sovm.IgnoreMuteConfirm = true;
                sovm.Mute = Mute;
                sovm.IgnoreMuteConfirm = false;
            }
            readBackBlock = false;
        }
        public bool readBackBlock = false;
        public bool writeBlock = false;
        /// <summary>
        /// Hooked to a MultiManagerViewModel by ListenTo; a Mute change there recomputes the
        /// combined selection mute unless this object is the one writing.
        /// </summary>
        protected virtual void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mute")
            {
                if (readBackBlock == false)
                {
                    MultiSelectionUpdate();
                }
            }
        }

        /// <summary>
        /// Re-raises the equalizer's phase change so bindings on this object see it.
        /// </summary>
        void eq_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InvertedPhase")
            {
                OnPropertyChanged("InvertedPhase");
            }
        }
        void ceq_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public virtual int MinFreq
        {
            get
            {
                return 0;
            }
        }
        public virtual int MaxFreq
        {
            get
            {
                return 0;
            }
        }

        #region Algo Apply


        public double Height { get { return this.ObjectModel.Height; } }

        /// <summary>
        /// Compares the device revision with the newest known one; e.g. 12 against 10 gives New and
        /// 9 gives Old. The unknown revision 255 compares as New against any lower reference.
        /// </summary>
        public virtual FirmwareVersionModel.ERevisionState CompareFirmwareTo(uint lastRev)
        {
            if (synopticObject.Identity.Revision > lastRev)
            {
                return FirmwareVersionModel.ERevisionState.New;
            }
            else if (synopticObject.Identity.Revision < lastRev)
            {
                return FirmwareVersionModel.ERevisionState.Old;
            }
            return FirmwareVersionModel.ERevisionState.UpToDate;
        }

        /// <summary>
        /// Looks up the newest known firmware for this brand and type; with no entry the device
        /// counts as UpToDate. TriggerIsFirmwareUpdated refreshes bindings.
        /// </summary>
        public FirmwareVersionModel.ERevisionState IsFirmwareUpdated
        {
            get
            {
                FirmwareVersionModel fw = TypeDataSource.FwVersionList.FirstOrDefault(x => x.Brand == synopticObject.Identity.Brand 
                                                                                                && x.TypeID == synopticObject.Identity.TypeID);
                if (fw != null)
                {
                    return CompareFirmwareTo(fw.Revision);
                }
                return FirmwareVersionModel.ERevisionState.UpToDate;
            }
        }

        public virtual double AddObjectLayoutScale
        {
            get
            {
                return 1.0;
            }
        }
        #endregion


        public System.Nullable<bool> SaveMute { get; set; }

        public bool SaveSolo { get; set; }

        /// <summary>
        /// Prefers the container's controller lookup and falls back to the main synoptic view model
        /// for an object with no container.
        /// </summary>
        public ControllerViewModel GetController()
        {
            if (ContainerViewModel != null)
            {
                return ContainerViewModel.GetController(ControllerID);
            }
            else
            {
                return ((App)App.Current).svm.GetController(ControllerID);
            }
        }

        /// <summary>
        /// Devices without multicast support and the address 255 are skipped entirely.
        /// </summary>
        internal void SetMulticastAddress(byte address)
        {
            if (!synopticObject.Identity.Multicast)
            {
                return;
            }
            if (address == 255)
            {
                return;
            }
            Byte[] mask = new byte[25];
            Int32 b;
            Int32 c;

            // One bit per address, counted from 33: byte (address - 33) / 8, bit (address - 33) %
            // 8; e.g. 33 sets bit 0 of byte 0 and 42 sets bit 1 of byte 1. The 25 bytes give 200
            // bits.
            if (address != 0)
            {
                b = (address - 33) / 8;
                c = (address - 33) % 8;
                mask[b] |= (byte)(1 << c);
            }
            // The mask carries only the new address, not the whole list; address 0 sends a mask
            // with no bit set and clears the list.
            if (address == 0)
            {
                multicastAddressList.Clear();
            }
            else
            {
                if (multicastAddressList.Contains(address) == false)
                {
                    multicastAddressList.Add(address);
                }
            }
            String msg = "mcast set address " + address.ToString() + " to " + synopticObject.GetByProjectCoordinate();
            ((App)App.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
            CommandModel cm = new CommandModel(Line, ID, 25, ApplicationModel.CMD_SET_MULTICAST_ADDR, mask, 4, 0, 3, 1000, true, "set multicast addr", null, this.ObjectModel.Identity.Description);
            cm.IsGeneric = true;
            GetController().CommandQueue.Enqueue(cm);
            if (this.GetController().CommandQueue.Success)
            {

            }
        }

        /// <summary>
        /// Local bookkeeping only; no command is queued.
        /// </summary>
        internal void RemoveMulticastAddress(byte address)
        {
            if (!synopticObject.Identity.Multicast)
            {
                return;
            }
            if (address == 255)
            {
                return;
            }
            if (multicastAddressList.Contains(address))
            {
                multicastAddressList.Remove(address);
            }
        }

        internal void MulticastAddMask()
        {
            GetController().MulticastAdd(Line, ID);
        }

        /// <summary>
        /// After a match, writes the group's multicast address, or clears it for an ungrouped
        /// object, then the current mute.
        /// </summary>
        public virtual void MatchWrite(SynopticObjectModel src)
        {
            if (Group == 0)
            {
                SetMulticastAddress(0);
            }
            else
            {
                bool tempIsEqCopied;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, synopticObject.Equalizer, out tempIsEqCopied);
                SetMulticastAddress(gvm.MulticastAddress);
            }
            WriteMute();
        }

        /// <summary>
        /// Records the physical address of the matched model on this object's model.
        /// </summary>
        internal void AddMatchedPhysicalAddress(SynopticObjectModel mdl)
        {
            ObjectModel.physicalControllerID = mdl.SlaveControllerID;
            ObjectModel.physicalID = mdl.SlaveID;
            ObjectModel.physicalLine = mdl.SlaveLine;
        }

        /// <summary>
        /// Startup reply handler: a non-OK reply throws. Slave is byte 0 and line byte 1, the CRC
        /// is big-endian at 5 and 6, and it is stored on the models found with the flag true and
        /// false.
        /// </summary>
        private void StartupCustomEqCrc(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }
            Byte subnetid = receive.data[1];
            Byte slaveid = receive.data[0];
            Int16 crc = (Int16)((receive.data[0 + 5] << 8) | (receive.data[1 + 5]));
            App app_current = ((App)App.Current);
            app_current.Log.Log(subnetid.ToString() + "." + (slaveid + 1).ToString() + "." + subnetid.ToString() + " custom get crc:0x" + crc.ToString("x"), KindStringPair.EKind.DEBUG);

            SynopticObjectModel m = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, true);
            m.CustomEqCrc = crc;
            SynopticObjectModel n = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, false);
            n.CustomEqCrc = crc;
            // Clears the pending startup feature bit, matching StartupAddFeature in Startup.
            n.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC);
        }

        /// <summary>
        /// Decodes the custom-eq descriptor reply into the model found with the flag true,
        /// replacing an invalid curve with a flat one, then clears the feature bit on the model
        /// found with false.
        /// </summary>
        private void StartupCustomEqDesc(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }
            Byte subnetid = receive.data[1];
            Byte slaveid = receive.data[0];
            SynopticObjectModel m = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, true);
            m.CustomEqualizer = new CustomEqualizerModel(8, 8);
            m.CustomEqualizer.FromBuffer(receive.data, m.SamplingFreq);
            string msg = "";
            if (!m.CustomEqualizer.Validate(ref msg))
            {
                m.CustomEqualizer = new CustomEqualizerModel(8, 8);
                string str = "Object " + m.GetByProjectCoordinate() + ": error reading custom equalizer from device, reverting to flat";
                App app_current = ((App)App.Current);
                app_current.Log.Log(str, KindStringPair.EKind.DEBUG);
            }
            SynopticObjectModel n = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, false);
            n.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_EQDESC);
        }
        /// <summary>
        /// Same as StartupCustomEqCrc for the user CRC, but the CRC goes to the target model
        /// directly rather than to a looked-up one.
        /// </summary>
        private void StartupUserEqCrc(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }
            Byte subnetid = receive.data[1];
            Byte slaveid = receive.data[0];
            Int16 crc = (Int16)((receive.data[0 + 5] << 8) | (receive.data[1 + 5]));
            App app_current = ((App)App.Current);
            app_current.Log.Log(subnetid.ToString() + "." + (slaveid + 1).ToString() + "." + subnetid.ToString() + " get crc:0x" + crc.ToString("x"), KindStringPair.EKind.DEBUG);
            SynopticObjectModel som = target;
            som.UserEqCrc = crc;
            SynopticObjectModel soms = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, false);
            soms.UserEqCrc = crc;
            soms.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
        }

        /// <summary>
        /// Decodes into the target model and falls back to flat on failure; validation text is
        /// logged as a warning whether or not the curve was kept.
        /// </summary>
        private void StartupEqDesc(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }
            Byte subnetid = receive.data[1];
            Byte slaveid = receive.data[0];
            SynopticObjectModel som = target;
            som.Equalizer = new EqualizerModel(8, 8);
            som.Equalizer.FromBuffer(receive.data, som.SamplingFreq);
            string msg = "";
            if (!som.Equalizer.Validate(ref msg))
            {
                som.Equalizer = new EqualizerModel(8, 8);
                string str = "Object " + som.GetByProjectCoordinate() + ": error reading equalizer from device, reverting to flat";
                App app_current = ((App)App.Current);
                app_current.Log.Log(str, KindStringPair.EKind.DEBUG);
            }
            if (msg.Length > 0)
            {
                string str = "Object " + som.GetByProjectCoordinate() + ":" + msg;
                App app_current = ((App)App.Current);
                app_current.Log.Log(str, KindStringPair.EKind.WARNING);
            }
            SynopticObjectModel soms = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, false);
            soms.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
        }
        /// <summary>
        /// Completion handler for the verbose-status request; only the reply kind is checked.
        /// </summary>
        private void StartupSetVerbose(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }
            Byte subnetid = receive.data[1];
            Byte slaveid = receive.data[0];
        }

        /// <summary>
        /// Copies 250 bytes from offset 5 into a 255-byte buffer and runs SetStatus on a view model
        /// built from the target model. It clears the feature bit, then asks for verbose status
        /// unless that view model is expanded and visible.
        /// </summary>
        private void StartupExtendedStatus(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                throw new Exception("Startup problem");
            }

            if (i == ApplicationModel.EApplicationReply.OK)
            {
                SynopticObjectViewModel svmodel = null;
                Byte[] newData = new Byte[255];
                Array.Copy(receive.data, 5, newData, 0, 250);
                Byte subnetid = receive.data[1];
                Byte slaveid = receive.data[0];
                SynopticObjectModel som = target;
                svmodel = som.ViewModelCreate(null);
                svmodel.SetStatus(newData);
                SynopticObjectModel soms = SynopticDataSource.GetModel(subnetid, slaveid, ControllerID, false);
                soms.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
                if (svmodel.detailMode != SynopticObjectViewModel.EDetailMode.ModeExpand ||
                    (svmodel.ExpansionVisibility != Visibility.Visible))
                {
                    CommandModel cm = new CommandModel(slaveid, subnetid, 1, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[1], 4, 0, 3, 1000, true, "set verbose status", null, this.ObjectModel.Identity.Description);
                    cm.UserFunc = StartupSetVerbose;
                    GetController().CommandQueue.Enqueue(cm);
                }
            }
        }

        /// <summary>
        /// Refills the list in place with every algorithm view model that references this object's
        /// UniqueId.
        /// </summary>
        private void ManageAlgoViewModelList()
        {
            AlgoViewModelList.Clear();
            foreach (AlgorithmViewModel model in AlgorithmDataSource.AlgoViewModelList)
            {
                ObjRefViewModel objRef = model.ObjList.FirstOrDefault(x => x.UniqueId == this.UniqueId);
                if (objRef != null)
                {
                    algoViewModelList.Add(model);
                }
            }
        }

        /// <summary>
        /// Queues the startup reads and marks each expected reply as a pending feature on the
        /// model: user CRC, eq descriptors if supported, and custom CRC and descriptors through
        /// RequireSpecificCrc if supported. Verbose status and a status read follow. Each reply
        /// handler clears its feature bit, the extended-state one in StartupExtendedStatus.
        /// </summary>
        internal void Startup()
        {
            CommandModel cm = new CommandModel();
            ObjectModel.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
            cm.Embed(this.Line, this.ID, 1, ApplicationModel.CMD_GET_CRC_USER_EQ, new byte[1], 20, 0, 3, 1600, true, "get user eq crc", null, ObjectModel.Identity.Description);
            cm.UserFunc = StartupUserEqCrc;
            GetController().CommandQueue.Enqueue(cm);
            if (ObjectModel.Identity.EqDescr)
            {
                ObjectModel.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
                cm = new CommandModel();
                cm.Embed(this.Line, this.ID, 1, ApplicationModel.CMD_GET_EQ_FILTER_DATA_DESCR, new byte[1], 20, 0, 3, 1600, true, "get eq filter", null, ObjectModel.Identity.Description);
                cm.UserFunc = StartupEqDesc;
                GetController().CommandQueue.Enqueue(cm);
            }
            if (ObjectModel.Identity.CustomEq)
            {
                byte[] customEqPayload = { 0x00, 0x00, 0x00, 0x01 };
                GetController().RequireSpecificCrc(ObjectModel, this.Line, this.ID, (byte)customEqPayload.Length, customEqPayload, ObjectModel.Identity.CustomEqDescr, SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC, SynopticObjectModel.STARTUP_FEATURE_CUSTOM_EQDESC, ApplicationModel.CMD_GET_CRC_CUSTOM_EQ, ApplicationModel.CMD_GET_CUSTOM_EQ_FILTER_DATA_DESCR, StartupCustomEqCrc, StartupCustomEqDesc);
            }
            ObjectModel.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
            cm = new CommandModel(Line, ID, 1, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 1 }, 4, 0, 3, 1000, true, "set verbose status", null, this.ObjectModel.Identity.Description);
            cm.UserFunc = StartupSetVerbose;
            GetController().CommandQueue.Enqueue(cm);
            cm = new CommandModel(Line, ID, 0, ApplicationModel.CMD_GET_STATUS, null, 4, 0, 3, 1000, true, "get status", null, this.ObjectModel.Identity.Description);
            cm.UserFunc = StartupExtendedStatus;
            GetController().CommandQueue.Enqueue(cm);
        }

        /// <summary>
        /// Sends the chosen verbose level; the base and SetStatusBase use level 1.
        /// </summary>
        public virtual void GetVerboseStatus(byte level = 1)
        {
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 1, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { level }, 4, 0, 3, 1000, true, "set verbose status", null, this.ObjectModel.Identity.Description));
        }

        public ushort UniqueId
        {
            get
            {
                return ObjectModel.UniqueId;
            }
        }

        public virtual void InitDetailView()
        {
        }

        /// <summary>
        /// Base copies only the bypass-override flag from the matched model.
        /// </summary>
        public virtual void MatchReadOnlyStuff(SynopticObjectModel mdl)
        {
            OverrideStatus = mdl.OverrideStatus;
        }

        /// <summary>
        /// apre una finestra grafica con l'elenco degli oggetti 
        /// basata su this.GroupList e su this.GroupList
        /// strutturalmente aperta su this.Group
        /// </summary>
        public void GroupDetailViewOpen()
        {
            // An open GroupView for this group is activated and restored instead of opening a
            // second one.
            bool skip = false;
            foreach (Window gw in System.Windows.Application.Current.Windows)
            {
                if (gw.GetType() == typeof(GroupView))
                {
                    GroupViewModel gvmm = gw.DataContext as GroupViewModel;
                    if (gvmm != null)
                    {
                        if (gvmm.GroupID == Group)
                        {
                            gw.Activate();
                            gw.WindowState = WindowState.Normal;
                            skip = true;
                            break;
                        }
                    }
                }
            }
            // Otherwise a window is built around the group view model, with this object set as its
            // SOVM and the title bound to the group name's Title. An EqualizerView3 goes into cell
            // (1,1) of the root Grid with column 1 at 800 pixels. Sizing switches to manual after
            // Show, so the window keeps its first size. Without a Grid root nothing is shown.
            if (skip != true)
            {
                bool isEqCopied;
                GroupViewModel gvm = GroupDataSource.GetGroup(Group, null, out isEqCopied);
                gvm.CheckEnabledFilterNum();
                gvm.SOVM = this;
                GroupView gw = new GroupView();
                gw.DataContext = gvm;
                gw.Owner = ((App)App.Current).MainWindow;
                Binding wb = new Binding();
                wb.Source = GroupNameManager.GetGroupName(gvm.GroupID);
                wb.Path = new PropertyPath("Title");
                gw.SetBinding(Window.TitleProperty, wb);
                Grid g = gw.Content as Grid;
                if (g != null)
                {
                    EqualizerView3 eqw = new EqualizerView3(gvm);
                    Grid.SetColumn(eqw, 1);
                    Grid.SetRow(eqw, 1);
                    g.Children.Add(eqw);
                    g.ColumnDefinitions[1].Width = new GridLength(800, GridUnitType.Pixel);
                    gw.FirstResize = true;
                    gw.Show();
                    gw.SizeToContent = SizeToContent.Manual;
                }
            }
        }

        public virtual bool AddMatchIconToImagesPanel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds icon panels to the object's ObjCanvas once: managers already present are found by
        /// name and reused, so a second call on the same control adds nothing. The bindings carry
        /// only a Path, so they resolve against the inherited DataContext.
        /// </summary>
        public virtual void UserControlCreated(UserControl obj)
        {
            IconManagerView rightMng = null;
            IconManagerView leftMng = null;

            DependencyObject cnvs = FindObjCanvas(obj);
            if (cnvs != null)
            {
                rightMng = FindRightIconManager(cnvs) as IconManagerView;
                leftMng = FindLeftIconManager(cnvs) as IconManagerView;
            }

            if (rightMng == null)
            {
                rightMng = new IconManagerView() { Name = "RightIconManager" };

                object panel = rightMng.FindName("IconsPanel");
                StackPanel iconsPanel = panel as StackPanel;
                if (iconsPanel != null)
                {
                    iconsPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                    Binding binding = new Binding();
                    Binding ignoreBinding = new Binding();

                    ContentControl assocIconMatch = new ContentControl();
                    ContentControl assocIconControl = new ContentControl();

                    // The right panel stacks the match icon (optional), the algorithm, ignore and
                    // bypass icons; a full-size ignore overlay goes on the canvas itself.
                    if (AddMatchIconToImagesPanel)
                    {
                        binding.Path = new PropertyPath("Matched");
                        binding.Converter = new MatchIconConverter();
                        assocIconMatch.SetBinding(ContentControl.ContentProperty, binding);
                        binding = new Binding();
                        binding.Path = new PropertyPath("MatchedTooltipString");
                        assocIconMatch.SetBinding(ContentControl.ToolTipProperty, binding);
                        iconsPanel.Children.Add(assocIconMatch);
                    }
                    binding = new Binding();
                    binding.Path = new PropertyPath("AlgorithmStatus");
                    binding.Converter = new AlgoIconConverter();
                    assocIconControl.SetBinding(ContentControl.ContentProperty, binding);
                    Thickness th = new Thickness(0, 2, 0, 0);
                    assocIconControl.Margin = th;
                    assocIconControl.ToolTip = "One or more functions applied to this object";
                    iconsPanel.Children.Add(assocIconControl);

                    assocIconControl = new ContentControl();
                    binding = new Binding();
                    binding.Path = new PropertyPath("Ignore");
                    binding.Converter = new IgnoreIcon2Converter();
                    assocIconControl.SetBinding(ContentControl.ContentProperty, binding);
                    assocIconControl.ToolTip = "Ignored";
                    // The negative top margin pulls the ignore icon up by 24 over the icon before
                    // it.
                    th = new Thickness(0, -24, 0, 0);
                    assocIconControl.Margin = th;
                    iconsPanel.Children.Add(assocIconControl);

                    ContentControl assocIconFirmware = new ContentControl();
                    ignoreBinding = new Binding();
                    ignoreBinding.Path = new PropertyPath("Ignore");
                    ignoreBinding.Converter = new IgnoreIconConverter();
                    assocIconFirmware.SetBinding(ContentControl.ContentProperty, ignoreBinding);
                    assocIconFirmware.ToolTip = "Ignored";
                    // The overlay takes the control's size, and its negative margins extend it
                    // beyond the edges.
                    assocIconFirmware.Width = obj.Width;
                    assocIconFirmware.Height = obj.Height;
                    th = new Thickness(-4, -4, -20, -4);
                    assocIconFirmware.Margin = th;

                    assocIconControl = new ContentControl();
                    binding = new Binding();
                    binding.Path = new PropertyPath("OverrideStatus");
                    binding.Converter = new OverrideIconConverter();
                    binding.ConverterParameter = "icon";
                    assocIconControl.SetBinding(ContentControl.ContentProperty, binding);
                    assocIconControl.ToolTip = "Object In Bypass Override";
                    th = new Thickness(0, 2, 0, 0);
                    assocIconControl.Margin = th;
                    iconsPanel.Children.Add(assocIconControl);

                    if (cnvs != null)
                    {
                        ((cnvs as Canvas).Children).Add(assocIconFirmware);
                        ((cnvs as Canvas).Children).Add(rightMng);
                        // Aligns the right manager to the control's right edge; e.g. a width of
                        // 120 and a manager of 20 give left 100.
                        Canvas.SetLeft(rightMng, obj.Width - rightMng.Width);
                    }
                }
            }
            if (leftMng == null)
            {
                leftMng = new IconManagerView() { Name = "LeftIconManager" };

                object panel = leftMng.FindName("IconsPanel");
                StackPanel iconsPanel = panel as StackPanel;
                iconsPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                Binding binding = new Binding();
                ContentControl assocIconControl = new ContentControl();
                ContentControl assocIconFirmware = new ContentControl();
                
                binding.Path = new PropertyPath("IsFirmwareUpdated");
                binding.Converter = new FirmwareUpgradeIconConverter();

                assocIconFirmware.SetBinding(ContentControl.ContentProperty, binding);
                Thickness th = new Thickness(0, 0, 0, 2);
                assocIconFirmware.Margin = th;

                binding = new Binding();
                binding.Path = new PropertyPath("IsFirmwareUpdated");
                binding.Converter = new FirmwareTooltipConverter();
                assocIconFirmware.SetBinding(ContentControl.ToolTipProperty, binding);

                iconsPanel.Children.Add(assocIconFirmware);
                // Only objects without a ViewType show the synchronization icon.
                if (ViewType == null)
                {
                    binding = new Binding();
                    binding.Path = new PropertyPath("IsEqualizerSynchronized");
                    binding.Converter = new SynchronizedIconConverter();
                    assocIconControl.SetBinding(ContentControl.ContentProperty, binding);
                    assocIconControl.ToolTip = "To Be Synchronized";
                    iconsPanel.Children.Add(assocIconControl);
                }

                if (cnvs != null)
                {
                    ((cnvs as Canvas).Children).Add(leftMng);
                    // Centres the left manager on the left edge and shifts it 4 more; e.g. a width
                    // of 20 gives -14.
                    Canvas.SetLeft(leftMng, (-leftMng.Width / 2) -4);
                }
            }


        }

        /// <summary>
        /// Depth-first search of the visual tree for a Canvas named ObjCanvas, starting at a
        /// UserControl's Content; the first match in child order is returned. The visual tree
        /// exists only once templates are applied, so an earlier call returns null.
        /// </summary>
        protected DependencyObject FindObjCanvas(DependencyObject parent)
        {
            UserControl uCtrl = parent as UserControl;
            if (uCtrl != null)
            {
                parent = (DependencyObject)(uCtrl.Content);
            }
            for (int jj = 0; jj < VisualTreeHelper.GetChildrenCount(parent); jj++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, jj);
                if (child != null)
                {
                    Canvas f = child as Canvas;
                    if (f != null)
                    {
                        if (f.Name == "ObjCanvas")
                        {
                            return child;
                        }
                    }
                    DependencyObject found = FindObjCanvas(child);
                    if (found != null)
                    {
                        return found;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Same depth-first search, for an IconManagerView named LeftIconManager.
        /// </summary>
        protected DependencyObject FindLeftIconManager(DependencyObject parent)
        {
            UserControl uCtrl = parent as UserControl;
            if (uCtrl != null)
            {
                parent = (DependencyObject)(uCtrl.Content);
            }
            for (int jj = 0; jj < VisualTreeHelper.GetChildrenCount(parent); jj++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, jj);
                if (child != null)
                {
                    IconManagerView f = child as IconManagerView;
                    if (f != null && f.Name == "LeftIconManager")
                    {
                            return child;
                    }
                    DependencyObject found = FindLeftIconManager(child);
                    if (found != null)
                    {
                        return found;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Same depth-first search, for an IconManagerView named RightIconManager.
        /// </summary>
        protected DependencyObject FindRightIconManager(DependencyObject parent)
        {
            UserControl uCtrl = parent as UserControl;
            if (uCtrl != null)
            {
                parent = (DependencyObject)(uCtrl.Content);
            }
            for (int jj = 0; jj < VisualTreeHelper.GetChildrenCount(parent); jj++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, jj);
                if (child != null)
                {
                    IconManagerView f = child as IconManagerView;
                    if (f != null)
                    {
                        if (f.Name == "RightIconManager")
                        {
                            return child;
                        }
                    }
                    DependencyObject found = FindRightIconManager(child);
                    if (found != null)
                    {
                        return found;
                    }
                }

            }
            return null;
        }

        public SynopticUserControlView ContainerView
        {
            get { return containerView; }
            set
            {
                if (containerView != value)
                {
                    containerView = value;
                    OnPropertyChanged("ContainerView");
                }
            }
        }

        SynopticUserControlView containerView;

        /// <summary>
        /// apre la finestra di dialogo per l'oggetto specifico
        /// ovviamente sposta questa chiamata sulla finestra generale
        /// in generale le funzionalità di questa finestra sono trasferite su quella padre che nel caso dello studio è
        /// la synoptic user control view
        /// 17/03/2020: addio dialog, ora la synoptic user control view nello studio si aggiorna dinamicamente al variare del currentobject del synoptic view model
        /// che a sua volta viene ricevuto dalla finestra che inquadra la user control e che inoltre può contenere, come l'instoShow, un pannello di selezione del device e 
        /// molti altri campi di status, la toolbar e il syncbar main synoptic view
        /// </summary>
        public void DetailViewOpen(UserControl uc)
        {
            // Forwards to the container view; without one nothing is opened.
            if (ContainerView != null)
            {
                this.ContainerView.DetailViewOpen(uc);
            }
        }

        /// <summary>
        /// This and the following window settings are base defaults that derived devices override.
        /// </summary>
        public virtual bool OpenDetailOnDoubleClickDisabled
        {
            get
            {
                return false;
            }
        }

        public virtual SizeToContent DetailWindowSizeToContent
        {
            get
            {
                return System.Windows.SizeToContent.Manual;
            }
        }

        public virtual WindowStyle DetailWindowStyle
        {
            get
            {
                return WindowStyle.SingleBorderWindow;
            }
        }

        public virtual ResizeMode DetailWindowResizeMode
        {
            get
            {
                return ResizeMode.CanResize;
            }
        }

        public virtual WindowStartupLocation DetailWindowStartupLocation
        {
            get
            {
                return WindowStartupLocation.Manual;
            }
        }

        public virtual String DetailWindowTitle
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Refused for read-only objects. Otherwise it queues a one-byte preset command and returns
        /// the queue's Success read right after the enqueue.
        /// </summary>
        public bool SendPreset(Byte _preset, byte timeout=4)
        {
            if (RWflag == false)
            {
                return false;
            }
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 1, ApplicationModel.CMD_SET_PRESET, new Byte[] { _preset }, timeout, 0, 3, 1600, true, "set preset", null, this.ObjectModel.Identity.Description);
            this.GetController().CommandQueue.Enqueue(cm);
            if (this.GetController().CommandQueue.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null marks communication as unknown, which also clears ForceError; the signal is then
        /// reinitialized.
        /// </summary>
        public virtual void Offline()
        {
            CommStatusFault = null;
            Signal.Init();
        }

        /// <summary>
        /// Queued through AddCommand; during an upgrade SetBridge handles the acknowledgement.
        /// </summary>
        public void SystemResetSend()
        {
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 0, ApplicationModel.CMD_RAW_SYSTEM_RESET, null, 20, 0, 3, 1600, true, "raw system reset", null, this.ObjectModel.Identity.Description);
            GetController().AddCommand(cm);
        }

        /// <summary>
        /// The base reset only leaves the group, which resynchronizes the equalizer and sends a
        /// flat curve.
        /// </summary>
        public virtual void ObjectResetSend()
        {
            Group = 0;
        }

        /// <summary>
        /// Delegate equality compares method and target, so removing a new delegate for the same
        /// handler unhooks the one ListenTo added.
        /// </summary>
        internal void StopListeningTo(MultiManagerViewModel multiManager)
        {
            multiManager.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
        }

        internal void ListenTo(MultiManagerViewModel multiManager)
        {
            multiManager.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
        }

        /// <summary>
        /// Asks the user CRC; the reply lands in SetBridge.
        /// </summary>
        internal void UpdateCrc()
        {
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 1, ApplicationModel.CMD_GET_CRC_USER_EQ, new byte[1], 20, 0, 3, 1600, true, "get user eq crc", null, this.ObjectModel.Identity.Description);
            GetController().CommandQueue.Enqueue(cm);
        }

        internal void UpdateCustomCrc()
        {
            if (!ObjectModel.Identity.CustomEq)
            {
                return;
            }
            CommandModel cm = new CommandModel();
            cm.Embed(this.Line, this.ID, 1, ApplicationModel.CMD_GET_CRC_CUSTOM_EQ, new byte[1], 20, 0, 3, 1600, true, "get custom eq crc", null, this.ObjectModel.Identity.Description);
            GetController().CommandQueue.Enqueue(cm);
        }

        /// <summary>
        /// Builds both equalizer view models if needed before refreshing them.
        /// </summary>
        internal void RefreshModeRelatedStuff()
        {
            Equalizer.RefreshModeRelatedStuff();
            CustomEqualizer.RefreshModeRelatedStuff();
        }

        /// <summary>
        /// Same physical address: line, slave ID and controller must all match.
        /// </summary>
        internal bool IsSameOf(SynopticObjectViewModel sovm2)
        {
            if (sovm2.Line != Line)
            {
                return false;
            }
            if (sovm2.ID != ID)
            {
                return false;
            }
            if (sovm2.ControllerID != ControllerID)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a flat model on first access so callers never see null.
        /// </summary>
        public EqualizerModel EqualizerModel
        {
            get
            {
                if (synopticObject.Equalizer == null)
                {
                    synopticObject.Equalizer = new EqualizerModel(8, 8);
                }
                return synopticObject.Equalizer;
            }
        }
        public CustomEqualizerModel CustomEqualizerModel
        {
            get
            {
                if (synopticObject.CustomEqualizer == null)
                {
                    synopticObject.CustomEqualizer = new CustomEqualizerModel(8, 8);
                }
                return synopticObject.CustomEqualizer;
            }
        }

        public void TriggerIsFirmwareUpdated()
        {
            OnPropertyChanged("IsFirmwareUpdated");
        }

        /// <summary>
        /// Switches between object and group wording; the Group setter raises it.
        /// </summary>
        public string MuteText
        {
            get
            {
                if (NotGrouped)
                {
                    return "MUTE";
                }
                return "GMTE";
            }
        }

        public string MuteTooltip
        {
            get
            {
                if (NotGrouped)
                {
                    return "obj mute status";
                }
                return "group mute status";
            }
        }

        public SynopticObjectModel MatchedDifferent { get; set; }

        public virtual void StartTestLog()
        {
        }

        public virtual void StopTestLog()
        {
        }

        private bool logActive = false;
        public bool LogActive
        {
            get
            {
                return logActive;
            }
            set
            {
                if (logActive != value)
                {
                    logActive = value;
                }
            }
        }

        NorroVia.Utils.FirmwareUpgradeManager mng;
        /// <summary>
        /// The manager is stored on the first call so SetBridgeError can call again without one.
        /// Packets from the checkpoint to the end are queued, each re-addressed to this object;
        /// e.g. 50 packets with a checkpoint of 20 queue packets 20 to 49.
        /// </summary>
        internal void FirmwareUpgradePrepare(NorroVia.Utils.FirmwareUpgradeManager _mng = null)
        {
            if (_mng != null)
            {
                mng = _mng;
            }
            FirmwareUpgradeViewVisible = true;
            FirmwareUpgradeSentPackets = fu_sentPacketSave;
            FirmwareUpgradeTotal = (uint)mng.PacketList.Count;
            for (uint i = FirmwareUpgradeSentPackets; i < FirmwareUpgradeTotal; i++)
            {
                CommandModel provPackage = new CommandModel(mng.PacketList[(int)i]);
                provPackage.EmbedTo(Line, ID);
                GetController().CommandQueue.Enqueue(provPackage, false, false);
            }
        }
        /// <summary>
        /// Removes every queued command addressed to this line and slave; the next node is taken
        /// before removal so the walk continues.
        /// </summary>
        internal void RemovePackets()
        {
            LimitedQueue<CommandModel> queue = GetController().CommandQueue;
            {
                LinkedListNode<CommandModel> node = queue.First;
                while (node != null)
                {
                    LinkedListNode<CommandModel> next = node.Next;
                    if ((node.Value.EmbeddedSlave == this.ID) && (node.Value.EmbeddedSubnet == this.Line))
                    {
                        queue.Remove(node);
                    }
                    node = next;
                }
            }
        }

        /// <summary>
        /// Resets the checkpoint so the next FirmwareUpgradePrepare starts from packet 0.
        /// </summary>
        internal void FirmwareUpgradeInit()
        {
            fu_sentPacketSave = 0;
        }

        /// <summary>
        /// Builds both view models if needed, then recounts enabled filters and recalculates them.
        /// </summary>
        public void CalcAllFilters()
        {
            EqualizerViewModel eqvm = Equalizer;
            eqvm.CheckEnabledFilterNum();
            eqvm.RecalcAllFilters();
            CustomEqualizerViewModel ceqvm = CustomEqualizer;
            ceqvm.CheckEnabledFilterNum();
            ceqvm.RecalcAllFilters();
        }

        /// <summary>
        /// Forces both curves to this object alone, sharing one confirmation answer; safe is a
        /// by-value parameter, so the caller never sees the answer.
        /// </summary>
        public void SendAllEq(EConfirm safe = EConfirm.UNK)
        {
            ScreenEqualizerChanged(forceOne: true);
            SendEq(true, ref safe);
            ScreenCustomEqualizerChanged(forceOne: true);
            SendCustomEq(true, ref safe);
        }

        public virtual bool SummaryMeterVisible
        {
            get
            {
                return true;
            }
        }

        public virtual bool SummarySyncButtonVisible
        {
            get
            {
                return true;
            }
        }

        public virtual bool MuteIsVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Sends muteMask when muting and 0 when unmuting, in machine byte order; e.g. mask 0x3
        /// with _mute true sends 0x3. Blocked while writeBlock is set.
        /// </summary>
        protected void SendMute(uint muteMask, bool _mute)
        {
            if (writeBlock)
            {
                return;
            }
            uint mask = 0;
            if (_mute)
            {
                mask = muteMask;
            }
            Byte[] userData = BitConverter.GetBytes(mask);
            GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, userData, 4, 0, 3, 1000, true, "set mute", null, this.ObjectModel.Identity.Description));
        }

        public void Fire(string p)
        {
            OnPropertyChanged(p);
        }

        public void FireMute()
        {
            OnPropertyChanged("Mute");
            OnPropertyChanged("MuteEx");
        }

        /// <summary>
        /// Derived devices must override it; the base throws.
        /// </summary>
        public virtual uint GetMuteMask()
        {
            throw new NotSupportedException();
        }

        public virtual void BeforeMatch()
        {
        }

        /// <summary>
        /// Packs a FIR block: 2-byte block id, 4-byte float gain, then 4 bytes per coefficient, all
        /// in machine byte order. More than 61 coefficients is refused with a message; 61 gives 61
        /// * 4 + 6 = 250 bytes, which fits the byte length passed to Embed.
        /// </summary>
        internal void FirSend(List<float> coef, float gain, ushort idblock)
        {
            CommandModel cm = new CommandModel();
            float[] coeff = coef.ToArray();
            int coefLen = coeff.Length;
            if (coefLen > 61)
            {
                MessageBox.Show("fir too long (" + coefLen.ToString() + " coefs.)");
                return;
            }
            Byte[] userData = new Byte[coefLen * 4 + 2 + 4];
            var id = BitConverter.GetBytes(idblock);
            int userDataIndex = 0;
            userData[userDataIndex++] = id[0];
            userData[userDataIndex++] = id[1];
            var myGain = BitConverter.GetBytes(gain);
            userData[userDataIndex++] = myGain[0];
            userData[userDataIndex++] = myGain[1];
            userData[userDataIndex++] = myGain[2];
            userData[userDataIndex++] = myGain[3];
            for (int myIndex = 0; myIndex < coefLen; myIndex++)
            {
                var c = BitConverter.GetBytes(coeff[myIndex]);
                userData[userDataIndex++] = c[0];
                userData[userDataIndex++] = c[1];
                userData[userDataIndex++] = c[2];
                userData[userDataIndex++] = c[3];
            }
            cm.Embed(this.Line, this.ID, (Byte)userData.Length, ApplicationModel.CMD_SET_FIR1, userData, 20, 0, 3, 1600, true);
            GetController().AddCommand(cm);
        }
    }
}
