/*
 * Wraps an OptionsModel so that its Eq*Live, confirmation, FastStart, filter-edit and read-only
 * options can be bound. Each change is written into the model and saved through the App's
 * OptionsSave. Setters act only when the value differs, so writing the same value causes no save
 * or notification. ReadOnly ties the others together: switching it on forces the three Eq*Live
 * flags and IsFilterEditable off through their own setters, and CanWrite is derived from it.
 * IsNotModeConcert reads the App's svm instead of the model.
 */
using System;
using NorroVia.Models;
using System.Windows;

namespace NorroVia.ViewModels
{
    public class OptionsViewModel : ViewModelBase
    {
        public OptionsViewModel( OptionsModel _mdl )
        {
            mdl = _mdl;
        }

        #region [ Mdl Settings ]
        /// <summary>
        /// Saves through OptionsSave, not the GlobalOptionsSave used by Options2ViewModel.
        /// </summary>
        public Boolean EqGainLive
        {
            get { return mdl.EqGainLive; }
            set
            {
                if ( value != mdl.EqGainLive )
                {
                    mdl.EqGainLive = value;
                    (Application.Current as App).OptionsSave(); 
                    OnPropertyChanged( "EqGainLive" );
                }
            }
        }
        public Boolean EqFilterLive
        {
            get { return mdl.EqFilterLive; }
            set
            {
                if ( value != mdl.EqFilterLive )
                {
                    mdl.EqFilterLive = value;
                    (Application.Current as App).OptionsSave(); 
                    OnPropertyChanged( "EqFilterLive" );
                }
            }
        }
        public Boolean EqDelayLive
        {
            get { return mdl.EqDelayLive; }
            set
            {
                if ( value != mdl.EqDelayLive )
                {
                    mdl.EqDelayLive = value;
                    (Application.Current as App).OptionsSave(); 
                    OnPropertyChanged( "EqDelayLive" );
                }
            }
        }
        public Boolean EqSendConfirm
        {
            get { return mdl.EqSendConfirm; }
            set
            {
                if ( value != mdl.EqSendConfirm )
                {
                    mdl.EqSendConfirm = value;
                    (Application.Current as App).OptionsSave(); 
                    OnPropertyChanged( "EqSendConfirm" );
                }
            }
        }
        public Boolean SoloSendConfirm
        {
            get { return mdl.SoloSendConfirm; }
            set
            {
                if ( value != mdl.SoloSendConfirm )
                {
                    mdl.SoloSendConfirm = value;
                    (Application.Current as App).OptionsSave();
                    OnPropertyChanged( "SoloSendConfirm" );
                }
            }
        }
        public Boolean FastStart
        {
            get { return mdl.FastStart; }
            set
            {
                if ( value != mdl.FastStart )
                {
                    mdl.FastStart = value;
                    (Application.Current as App).OptionsSave();
                    OnPropertyChanged( "FastStart" );
                }
            }
        }
        public Boolean PresetSendConfirm
        {
            get { return mdl.PresetSendConfirm; }
            set
            {
                if ( value != mdl.PresetSendConfirm )
                {
                    mdl.PresetSendConfirm = value;
                    (Application.Current as App).OptionsSave();
                    OnPropertyChanged( "PresetSendConfirm" );
                }
            }
        }
        public Boolean MuteSendConfirm
        {
            get { return mdl.MuteSendConfirm; }
            set
            {
                if ( mdl.MuteSendConfirm != value )
                {
                    mdl.MuteSendConfirm = value;
                    (Application.Current as App).OptionsSave();
                    OnPropertyChanged( "MuteSendConfirm" );
                }
            }
        }
        /// <summary>
        /// Besides its own name it raises EqDelayLive, so bindings on EqDelayLive re-read their
        /// value whenever filter editing is toggled.
        /// </summary>
        public Boolean IsFilterEditable
        {
            get { return mdl.IsFilterEditable; }
            set
            {
                if ( value != mdl.IsFilterEditable )
                {
                    mdl.IsFilterEditable = value;
                    OnPropertyChanged( "IsFilterEditable" );
                    (Application.Current as App).OptionsSave();
                    OnPropertyChanged( "EqDelayLive" );
                }
            }
        }
        /// <summary>
        /// The model is written before the notifications, so CanWrite, which reads ReadOnly back,
        /// reports the new state. This setter calls no OptionsSave itself. When ReadOnly turns on,
        /// saves come only from the four setters below, each of which saves and notifies only if
        /// its value was true. Turning ReadOnly off restores none of them.
        /// </summary>
        public Boolean ReadOnly
        {
            get { return mdl.ReadOnly; }
            set
            {
                if ( ReadOnly != value )
                {
                    mdl.ReadOnly = value;
                    OnPropertyChanged( "ReadOnly" );
                    OnPropertyChanged( "CanWrite" );
                    if ( ReadOnly )
                    {
                        EqGainLive = false;
                        EqFilterLive = false;
                        EqDelayLive = false;
                        IsFilterEditable = false;
                    }
                }
            }
        }
        /// <summary>
        /// Derived inverse of ReadOnly with no field of its own; its change notice is raised by the
        /// ReadOnly setter.
        /// </summary>
        public Boolean CanWrite
        {
            get { return !ReadOnly; }
        }
        /// <summary>
        /// Read from the App's svm on each get. No notification is raised here, so bindings keep
        /// the value they last read.
        /// </summary>
        public Boolean IsNotModeConcert
        {
            get { return !(Application.Current as App).svm.IsModeConcert; }
        }
        #endregion

        #region [ Private data ]
        NorroVia.Models.OptionsModel mdl;
        #endregion

    }
}
