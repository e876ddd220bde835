using System;
using System.Windows.Input;
using NorroVia.Commands;
using NorroVia.Models;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Visual view model for ObjRef
    /// </summary>
    public class ObjRefViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Command to select the ObjRef synopticobject
        /// </summary>
        DelegateCommand objRefSelectCommand;

        private ObjRefModel mdl;

        private UInt32 totalDelay;
        private Boolean totalPhase;
        private Double totalDelayMeters;
        private Double localDelayMeters;

        #endregion

        #region Constructors

        /// <summary>
        /// Local and total delay are shown by default and the description is hidden.
        /// </summary>
        public ObjRefViewModel(ObjRefModel _m)
        {
            mdl = _m;
            IsLocalDelayVisible = true;
            IsTotalDelayVisible = true;
            IsDescriptionVisible = false;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Set in a objref command the select objref
        /// </summary>
        public ICommand ObjRefSelectCommand
        {
            get
            {
                if (objRefSelectCommand == null)
                    objRefSelectCommand = new DelegateCommand(ObjRefSelect);
                return objRefSelectCommand;
            }
        }
        
        #endregion

        /// <summary>
        /// Selects the ObjRef object in the Primary Routing
        /// </summary>
        private void ObjRefSelect()
        {
            var app = (((App)System.Windows.Application.Current));
            // The selection is cleared first, so the routing object ends up as the only selected
            // object, or nothing is selected when it is not found.
            app.svm.SelectionClear();
            var target = app.svm.GetObjectByUniqueId(UniqueId);
            if (target != null)
                app.svm.Select(target, true, true);
        }

        #region Properties

        /// <summary>
        /// Primary Routing UniqueId
        /// </summary>
        public UInt16 UniqueId
        {
            get { return mdl.UniqueId; }
        }      

        /// <summary>
        /// Primary Routing SlaveID
        /// </summary>
        public Byte ID
        {
            // ID, Description, ControllerID and Line look the object up by UniqueId on every read
            // and throw when no such object exists.
            get { return SynopticDataSource.GetObjectByUniqueId(UniqueId).SlaveID; }
        }

        /// <summary>
        /// Primary Routing Description
        /// </summary>
        public String Description
        {
            get { return SynopticDataSource.GetObjectByUniqueId(UniqueId).Identity.Description; }
        }

        /// <summary>
        /// Primary Routing SlaveControllerID
        /// </summary>
        public Byte ControllerID
        {
            get { return SynopticDataSource.GetObjectByUniqueId(UniqueId).SlaveControllerID; }
        }

        /// <summary>
        /// Primary Routing SlaveLine
        /// </summary>
        public Byte Line
        {
            get { return SynopticDataSource.GetObjectByUniqueId(UniqueId).SlaveLine; }
        }

        /// <summary>
        /// TotalDelay, TotalPhase and the delay in metres are set from outside; this model only
        /// holds them and raises change notifications.
        /// </summary>
        public UInt32 TotalDelay 
        {
            get { return totalDelay; }
            set
            {
                if (value != totalDelay)
                {
                    totalDelay = value;
                    OnPropertyChanged("TotalDelay");
                }
            }
        }
        public Boolean TotalPhase 
        {
            get { return totalPhase; }
            set
            {
                if (totalPhase != value)
                {
                    totalPhase = value;
                    OnPropertyChanged("TotalPhase");
                }
            }
        }
        public Double TotalDelayMeters
        {
            get { return totalDelayMeters; }
            set
            {
                if (totalDelayMeters != value)
                {
                    totalDelayMeters = value;
                    OnPropertyChanged("TotalDelayMeters");
                }
            }
        }
        public Double LocalDelayMeters
        {
            get { return localDelayMeters; }
            set
            {
                if (localDelayMeters != value)
                {
                    localDelayMeters = value;
                    OnPropertyChanged("LocalDelayMeters");
                }
            }
        }
        /// <summary>
        /// Shows or hides the primary routing local delay
        /// </summary>
        public Boolean IsLocalDelayVisible { get; set; }
        /// <summary>
        /// Shows or hides the primary routing total delay
        /// </summary>
        public Boolean IsTotalDelayVisible { get; set; }
        /// <summary>
        /// Shows or hides the primary routing description
        /// </summary>
        public Boolean IsDescriptionVisible { get; set; }

        #endregion
    }
}
