/*
 * Exposes the global rendering, grid, device, visibility and ordering options held in an
 * Options2Model as bindable properties, and most of them read and write the model directly. A
 * setter acts only when the new value differs from the current one. It then writes the model,
 * calls the App's GlobalOptionsSave, and usually raises PropertyChanged, so a binding that writes
 * back the same value causes no extra save or notification. A few setters also reach into the
 * running application: the main window's synoptic bitmap cache and edge mode, svm's UnlinkAll, or
 * a restart prompt. AntiAlias lives only in this object, while WizardHiddenAtStartup and
 * DBModeFlag go to the App's svm instead of the model.
 */
using System;
using NorroVia.Models;
using System.Windows;
using DSP2;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Setters reach the application through Application.Current cast with as. If
    /// Application.Current is not an App, the cast yields null and the call throws
    /// NullReferenceException after the model has already been written, so these setters need a
    /// running App instance.
    /// </summary>
    public class Options2ViewModel : ViewModelBase
    {
        /// <summary>
        /// Stores the given model with no null check, so a null model fails at the first property
        /// read rather than here.
        /// </summary>
        public Options2ViewModel( Options2Model _mdl )
        {
            mdl = _mdl;
        }

        #region [ Mdl Settings ]
        /// <summary>
        /// This setter raises PropertyChanged but does not call GlobalOptionsSave, so a new factor
        /// is only written to the model here.
        /// </summary>
        public Double RenderCacheFactor
        {
            get { return mdl.RenderCacheFactor; }
            set
            {
                // Doubles are compared exactly, so 1.0 and 1.0000001 count as different and
                // trigger a write and a notification.
                if ( value != RenderCacheFactor )
                {
                    mdl.RenderCacheFactor = value;
                    OnPropertyChanged( "RenderCacheFactor" );
                }
            }
        }
        /// <summary>
        /// After notifying, it saves, then switches the main window's synoptic control between
        /// BitmapCacheEnable and BitmapCacheDisable to match, then saves again. The main window
        /// must be a DBMainView, otherwise the as cast gives null and the call throws after the
        /// model has changed and been saved once.
        /// </summary>
        public Boolean RenderCacheEnabled
        {
            get { return mdl.RenderCacheEnabled; }
            set
            {
                if ( value != RenderCacheEnabled )
                {
                    mdl.RenderCacheEnabled = value;
                    OnPropertyChanged( "RenderCacheEnabled" );
                    (Application.Current as App).GlobalOptionsSave();
                    // Reads the property back, which now returns the value just written to the
                    // model.
                    if( RenderCacheEnabled )
                    {
                        (Application.Current.MainWindow as NorroVia.Views.DBMainView).uc_synoptic.BitmapCacheEnable();
                    }
                    else
                    {
                        (Application.Current.MainWindow as NorroVia.Views.DBMainView).uc_synoptic.BitmapCacheDisable();
                    }
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean RenderOptimize
        {
            get { return mdl.RenderOptimize; }
            set
            {
                if ( value != RenderOptimize )
                {
                    mdl.RenderOptimize = value;
                    // In this first group notification comes before the save, so handlers of
                    // PropertyChanged run before GlobalOptionsSave is called.
                    OnPropertyChanged( "RenderOptimize" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean LowResKeepOrgSize
        {
            get { return mdl.LowResKeepOrgSize; }
            set
            {
                if ( value != LowResKeepOrgSize )
                {
                    mdl.LowResKeepOrgSize = value;
                    OnPropertyChanged( "LowResKeepOrgSize" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean AutoIgnore
        {
            get { return mdl.AutoIgnore; }
            set
            {
                if ( value != AutoIgnore )
                {
                    mdl.AutoIgnore = value;
                    OnPropertyChanged( "AutoIgnore" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean CreateGroupsFlag
        {
            get { return mdl.CreateGroupsFlag; }
            set
            {
                if ( value != mdl.CreateGroupsFlag )
                {
                    mdl.CreateGroupsFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                    // From here on most setters save first and notify afterwards, so a handler
                    // reacting to the notification runs after the save call has returned.
                    OnPropertyChanged( "CreateGroupsFlag" );
                }
            }
        }
        /// <summary>
        /// Reads and writes the same model field as the read-only LeftRightSymmetryFlag further
        /// down. The notification it raises carries that read-only property's name, so bindings to
        /// it refresh when this setter changes the value.
        /// </summary>
        public Boolean LeftRightSymmetryFLag
        {
            get { return mdl.LeftRightSymmetryFlag; }
            set
            {
                if ( value != mdl.LeftRightSymmetryFlag )
                {
                    mdl.LeftRightSymmetryFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "LeftRightSymmetryFlag" );
                }
            }
        }
        /// <summary>
        /// UInt16 limits the value to 0 through 65535, and no further range check is made here, so
        /// 0 is stored as given.
        /// </summary>
        public UInt16 SoundSpeed
        {
            get{return mdl.SoundSpeed;}
            set 
            {
                if( value != mdl.SoundSpeed)
                {
                    mdl.SoundSpeed = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "SoundSpeed" );
                }
                
            }
        } 
        /// <summary>
        /// The change check runs before clamping. With GridX at 5, setting 0 passes the check, is
        /// raised to 1, and 1 is written, saved and announced. With GridX already at 1, setting 0
        /// also passes the check and rewrites 1, saving and notifying again.
        /// </summary>
        public UInt16 GridX
        {
            get { return mdl.GridX; }
            set
            {
                if ( GridX != value )
                {
                    // UInt16 cannot be negative, so this catches only zero, and a grid step of 0
                    // is stored as 1.
                    if ( value <= 0 )
                        value = 1;
                    mdl.GridX = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GridX" );
                }
            }
        }
        /// <summary>
        /// Same clamp as GridX: a requested 0 becomes 1, so this setter never stores a step of 0.
        /// </summary>
        public UInt16 GridY
        {
            get { return mdl.GridY; }
            set
            {
                if ( GridY != value )
                {
                    if ( value <= 0 )
                        value = 1;
                    mdl.GridY= value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GridY" );
                }
            }
        }
        public Boolean SnapToGrid
        {
            get { return mdl.SnapToGrid; }
            set
            {
                if ( value != SnapToGrid )
                {
                    mdl.SnapToGrid = value;
                    OnPropertyChanged( "SnapToGrid" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        /// <summary>
        /// Turning hierarchy off makes the App's svm run UnlinkAll after the model is written and
        /// before the save. Turning it on does no linking here.
        /// </summary>
        public Boolean Hierarchy
        {
            get { return mdl.Hierarchy; }
            set
            {
                if ( value != Hierarchy )
                {
                    mdl.Hierarchy = value;
                    // Reads the property back, so this tests the value just stored, not the old
                    // one.
                    if ( !Hierarchy )
                        (Application.Current as App).svm.UnlinkAll();
                    (Application.Current as App).GlobalOptionsSave();
                    // Raised last, after UnlinkAll and the save have both run.
                    OnPropertyChanged( "Hierarchy" );
                }
            }
        }
        /// <summary>
        /// Read-only view of the model field that LeftRightSymmetryFLag writes. It has no setter,
        /// so changes must go through that property.
        /// </summary>
        public Boolean LeftRightSymmetryFlag
        {
            get { return mdl.LeftRightSymmetryFlag; }
        }
        public Boolean ReadFromDevices
        {
            get { return mdl.ReadFromDevices; }
            set
            {
                if ( value != mdl.ReadFromDevices )
                {
                    mdl.ReadFromDevices = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "ReadFromDevices" );
                }
            }
        }
        public Boolean AutoSynchOnMatchGo
        {
            get { return true; }
            set
            {
                if ( value != mdl.AutoSynchOnMatchGo )
                {
                    mdl.AutoSynchOnMatchGo = value;
                    OnPropertyChanged( "AutoSynchOnMatchGo" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean RegisterBeforeScan
        {
            get { return mdl.RegisterBeforeScan; }
            set
            {
                if ( value != mdl.RegisterBeforeScan )
                {
                    mdl.RegisterBeforeScan = value;
                    OnPropertyChanged( "RegisterBeforeScan" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean RegisterBeforeOnline
        {
            get { return mdl.RegisterBeforeOnline; }
            set
            {
                if ( value != mdl.RegisterBeforeOnline )
                {
                    mdl.RegisterBeforeOnline = value;
                    OnPropertyChanged( "RegisterBeforeOnline" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean EvacMenuVisible
        {
            get { return mdl.EvacMenuVisible; }
            set
            {
                if ( value != mdl.EvacMenuVisible )
                {
                    mdl.EvacMenuVisible = value;
                    OnPropertyChanged( "EvacMenuVisible" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        /// <summary>
        /// Presents the model's DisableSerialPortAutoConnect inverted. The test value == Disable
        /// means the requested state differs from the getter's. For example, with Disable true the
        /// getter reads false, and setting true matches Disable, so Disable becomes false. Setting
        /// false in that state leaves everything untouched.
        /// </summary>
        public Boolean SerialPortAutoConnect
        {
            get { return !mdl.DisableSerialPortAutoConnect; }
            set
            {
                if ( value == mdl.DisableSerialPortAutoConnect )
                {
                    mdl.DisableSerialPortAutoConnect = !value;
                    OnPropertyChanged( "SerialPortAutoConnect" );
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        /// <summary>
        /// Backed by the private antiAlias field rather than the model and never saved, so it
        /// starts at true for each new view model. A change sets RenderOptions.EdgeMode on the main
        /// window: Unspecified when true, Aliased when false. Since the setter acts only on change,
        /// nothing here applies Unspecified until the value has first been set to false.
        /// </summary>
        public Boolean AntiAlias
        {
            get { return antiAlias; }
            set
            {
                if ( value != antiAlias )
                {
                    antiAlias = value;
                    OnPropertyChanged( "AntiAlias" );

                    if ( AntiAlias )
                        System.Windows.Media.RenderOptions.SetEdgeMode( Application.Current.MainWindow
                            , System.Windows.Media.EdgeMode.Unspecified );
                    else
                        System.Windows.Media.RenderOptions.SetEdgeMode( Application.Current.MainWindow
                            , System.Windows.Media.EdgeMode.Aliased );
                }
            }
        }
        /// <summary>
        /// CntrVisible through CardioidVisible share one pattern: compare with the model field,
        /// write it, call GlobalOptionsSave, then raise PropertyChanged under the property's own
        /// name. None of them validates its value or touches the UI directly; the effect comes only
        /// through what binds to them.
        /// </summary>
        public Boolean CntrVisible
        {
            get { return mdl.CntrVisible; }
            set
            {
                if ( value != mdl.CntrVisible )
                {
                    mdl.CntrVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "CntrVisible" );
                }
            }
        }
        public Boolean LineVisible
        {
            get { return mdl.LineVisible; }
            set
            {
                if ( value != mdl.LineVisible )
                {
                    mdl.LineVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "LineVisible" );
                }
            }
        }
        public Boolean IDVisible
        {
            get { return mdl.IDVisible; }
            set
            {
                if ( value != mdl.IDVisible )
                {
                    mdl.IDVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "IDVisible" );
                }
            }
        }
        public Boolean GroupVisible
        {
            get { return mdl.GroupVisible; }
            set
            {
                if ( value != mdl.GroupVisible )
                {
                    mdl.GroupVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GroupVisible" );
                }
            }
        }
        public Boolean DelayVisible
        {
            get { return mdl.DelayVisible; }
            set
            {
                if ( value != mdl.DelayVisible )
                {
                    mdl.DelayVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "DelayVisible" );
                }
            }
        }
        public Boolean GainVisible
        {
            get { return mdl.GainVisible; }
            set
            {
                if ( value != mdl.GainVisible )
                {
                    mdl.GainVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GainVisible" );
                }
            }
        }
        public Boolean PhaseVisible
        {
            get { return mdl.PhaseVisible; }
            set 
            {
                if ( value != mdl.PhaseVisible )
                {
                    mdl.PhaseVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "PhaseVisible" );
                }
            }
        }
        public Boolean SynchVisible
        {
            get { return mdl.SynchVisible; }
            set
            {
                if ( value != mdl.SynchVisible )
                {
                    mdl.SynchVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "SynchVisible" );
                }
            }
        }
        public Boolean FwVisible
        {
            get { return mdl.FwVisible; }
            set
            {
                if ( value != mdl.FwVisible )
                {
                    mdl.FwVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "FwVisible" );
                }
            }
        }
        public Boolean MatchVisible
        {
            get { return mdl.MatchVisible; }
            set
            {
                if ( value != mdl.MatchVisible )
                {
                    mdl.MatchVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "MatchVisible" );
                }
            }
        }
        public Boolean IgnoreVisible
        {
            get { return mdl.IgnoreVisible; }
            set
            {
                if ( value != mdl.IgnoreVisible )
                {
                    mdl.IgnoreVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "IgnoreVisible" );
                }
            }
        }
        public Boolean OverrideVisible
        {
            get { return mdl.OverrideVisible; }
            set
            {
                if ( value != mdl.OverrideVisible )
                {
                    mdl.OverrideVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "OverrideVisible" );
                }
            }
        }
        public Boolean MuteVisible
        {
            get { return mdl.MuteVisible; }
            set
            {
                if ( value != mdl.MuteVisible )
                {
                    mdl.MuteVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "MuteVisible" );
                }
            }
        }
        public Boolean SoloVisible
        {
            get { return mdl.SoloVisible; }
            set
            {
                if ( value != mdl.SoloVisible )
                {
                    mdl.SoloVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "SoloVisible" );
                }
            }
        }
        public Boolean GroupMuteVisible
        {
            get { return mdl.GroupMuteVisible; }
            set
            {
                if ( value != mdl.GroupMuteVisible )
                {
                    mdl.GroupMuteVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GroupMuteVisible" );
                }
            }
        }
        public Boolean GroupSoloVisible
        {
            get { return mdl.GroupSoloVisible; }
            set
            {
                if ( value != mdl.GroupSoloVisible )
                {
                    mdl.GroupSoloVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "GroupSoloVisible" );
                }
            }
        }
        public Boolean FaultVisible
        {
            get { return mdl.FaultVisible; }
            set
            {
                if ( value != mdl.FaultVisible )
                {
                    mdl.FaultVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "FaultVisible" );
                }
            }
        }
        public Boolean MeterVisible
        {
            get { return mdl.MeterVisible; }
            set
            {
                if ( value != mdl.MeterVisible )
                {
                    mdl.MeterVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "MeterVisible" );
                }
            }
        }
        public Boolean EqVisible
        {
            get { return mdl.EqVisible; }
            set
            {
                if ( value != mdl.EqVisible )
                {
                    mdl.EqVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "EqVisible" );
                }
            }
        }
        public Boolean ClusterSizeVisible
        {
            get { return mdl.ClusterSizeVisible; }
            set
            {
                if ( value != mdl.ClusterSizeVisible )
                {
                    mdl.ClusterSizeVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "ClusterSizeVisible" );
                }
            }
        }
        public Boolean HFCorrVisible
        {
            get { return mdl.HFCorrVisible; }
            set
            {
                if ( value != mdl.HFCorrVisible )
                {
                    mdl.HFCorrVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "HFCorrVisible" );
                }
            }
        }
        public Boolean PresetVisible
        {
            get { return mdl.PresetVisible; }
            set
            {
                if ( value != mdl.PresetVisible )
                {
                    mdl.PresetVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "PresetVisible" );
                }
            }
        }
        public Boolean BandLimitVisible
        {
            get { return mdl.BandLimitVisible; }
            set
            {
                if ( value != mdl.BandLimitVisible )
                {
                    mdl.BandLimitVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "BandLimitVisible" );
                }
            }
        }
        public Boolean EvacErrorVisible
        {
            get { return mdl.EvacErrorVisible; }
            set
            {
                if ( value != mdl.EvacErrorVisible )
                {
                    mdl.EvacErrorVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "EvacErrorVisible" );
                }
            }
        }
        public Boolean CardioidVisible
        {
            get { return mdl.CardioidVisible; }
            set
            {
                if ( value != mdl.CardioidVisible )
                {
                    mdl.CardioidVisible = value;
                    (Application.Current as App).GlobalOptionsSave();
                    OnPropertyChanged( "CardioidVisible" );
                }
            }
        }
        /// <summary>
        /// OrderFlagsMask and the Boolean flags after it, up to TcpReconnect, write the model and
        /// save but raise no PropertyChanged. A view bound to them does not refresh when another
        /// caller changes the value through these setters. The mask is a plain Int32 and any value
        /// is stored without a range check.
        /// </summary>
        public Int32 OrderFlagsMask
        {
            get { return mdl.OrderFlagsMask; }
            set
            {
                if ( mdl.OrderFlagsMask != value )
                {
                    mdl.OrderFlagsMask = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean ControllerFlag
        {
            get { return mdl.ControllerFlag; }
            set
            {
                if ( mdl.ControllerFlag != value )
                {
                    mdl.ControllerFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean LineFlag
        {
            get { return mdl.LineFlag; }
            set
            {
                if ( mdl.LineFlag != value )
                {
                    mdl.LineFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean GroupFlag
        {
            get { return mdl.GroupFlag; }
            set
            {
                if ( mdl.GroupFlag != value )
                {
                    mdl.GroupFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean MatchedFlag
        {
            get { return mdl.MatchedFlag; }
            set
            {
                if ( mdl.MatchedFlag != value )
                {
                    mdl.MatchedFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean IgnoreFlag
        {
            get { return mdl.IgnoreFlag; }
            set
            {
                if ( mdl.IgnoreFlag != value )
                {
                    mdl.IgnoreFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean BypOverrideFlag
        {
            get { return mdl.BypOverrideFlag; }
            set
            {
                if ( mdl.BypOverrideFlag != value )
                {
                    mdl.BypOverrideFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean CluseterSizeFlag
        {
            get { return mdl.CluseterSizeFlag; }
            set
            {
                if ( mdl.CluseterSizeFlag != value )
                {
                    mdl.CluseterSizeFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean HFCorrFlag
        {
            get { return mdl.HFCorrFlag; }
            set
            {
                if ( mdl.HFCorrFlag != value )
                {
                    mdl.HFCorrFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean PresetFlag
        {
            get { return mdl.PresetFlag; }
            set
            {
                if ( mdl.PresetFlag != value )
                {
                    mdl.PresetFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean BandLimitFlag
        {
            get { return mdl.BandLimitFlag; }
            set
            {
                if ( mdl.BandLimitFlag != value )
                {
                    mdl.BandLimitFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean EVACErrorFlag
        {
            get { return mdl.EVACErrorFlag; }
            set
            {
                if ( mdl.EVACErrorFlag != value )
                {
                    mdl.EVACErrorFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean CardioidFlag
        {
            get { return mdl.CardioidFlag; }
            set
            {
                if ( mdl.CardioidFlag != value )
                {
                    mdl.CardioidFlag = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        public Boolean TcpReconnect
        {
            get { return mdl.TcpReconnect; }
            set
            {
                if ( mdl.TcpReconnect != value )
                {
                    mdl.TcpReconnect = value;
                    (Application.Current as App).GlobalOptionsSave();
                }
            }
        }
        /// <summary>
        /// Constant true, with no setter and no field behind it.
        /// </summary>
        public Boolean InterlockRefresh
        {
            get { return true; }
        }
        /// <summary>
        /// Stored on the App's svm rather than the model. This setter neither calls
        /// GlobalOptionsSave nor raises PropertyChanged, so nothing here saves the value or
        /// refreshes bindings.
        /// </summary>
        public Boolean WizardHiddenAtStartup
        {
            get { return (Application.Current as App).svm.WizardHiddenAtStartup; }
            set 
            {
                if( value != (Application.Current as App).svm.WizardHiddenAtStartup )
                {
                    (Application.Current as App).svm.WizardHiddenAtStartup = value;
                }
            }
        }
        /// <summary>
        /// Read-only pass-through to svm. This class raises no notification for it, so a binding
        /// sees only the value read when it last updated.
        /// </summary>
        public Boolean DBModeFlag
        {
            get { return (Application.Current as App).svm.DBModeFlag; }
        }
        /// <summary>
        /// A change saves the options and shows a modal OK box, titled with svm's AppNameByVersion,
        /// asking for a restart. Nothing is reconfigured here and no PropertyChanged is raised.
        /// </summary>
        public Boolean TouchInterfaceEnabled
        {
            get
            {
                return mdl.TouchInterfaceEnabled;
            }
            set
            {
                if ( mdl.TouchInterfaceEnabled != value )
                {
                    mdl.TouchInterfaceEnabled = value;
                    (Application.Current as App).GlobalOptionsSave();
                    MessageBox.Show( "Restart the program to apply", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }
        #endregion

        #region [ Private data ]
        /// <summary>
        /// Model passed to the constructor; every model-backed property reads and writes it
        /// directly.
        /// </summary>
        NorroVia.Models.Options2Model mdl;
        /// <summary>
        /// Starts true, which corresponds to EdgeMode.Unspecified in the AntiAlias setter, WPF's
        /// default edge mode.
        /// </summary>
        private Boolean antiAlias = true;
        #endregion

    }
}
