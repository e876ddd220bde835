/*
 * Builds view models for a summary display of synoptic objects. SummaryViewModel copies a synoptic
 * view model's objects into its own list. Each SummaryLineElementViewModel wraps one object in a
 * SummaryObjectViewModel, and SummaryLineViewModel groups line elements under a line number.
 * SummaryObjectViewModel fills a model with the object's ID, group and the names of algorithms
 * referring to it, exposed read-only through SummaryAlgoListViewModel. Apart from GroupHeaderName,
 * the setters here change values without raising PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using NorroVia.Models;
using NorroVia.Commands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    class SummaryAlgoListViewModel : ViewModelBase
    {
        /// <summary>
        /// A read-only view over the caller's collection: items added to or removed from that
        /// collection show up here, while this class cannot change them.
        /// </summary>
        private readonly ReadOnlyObservableCollection<string> algoList;
        public ReadOnlyObservableCollection<string> AlgoList
        {
            get { return algoList; }
        }
        public SummaryAlgoListViewModel(ObservableCollection<string> arg)
        {
            this.algoList = new ReadOnlyObservableCollection<string>(arg);
        }
    }

    class SummaryLineElementViewModel : ViewModelBase
    {

        /// <summary>
        /// Starts with exactly one SummaryObjectViewModel for arg and takes its StringID; more can
        /// be added through DataObj.
        /// </summary>
        public SummaryLineElementViewModel(SynopticObjectViewModel arg)
        {
            this.dataObj = new ObservableCollection<SummaryObjectViewModel>();
            this.stringID = arg.StringID;
            this.dataObj.Add(new SummaryObjectViewModel(arg));
        }
        
        /// <summary>
        /// The way stringID works, it's an element useful for identify which line we're looking
        /// for when we use the Summary command ID = 8 as a reference.
        /// </summary>
        string stringID;
        public string StringID
        {
            get { return stringID; }
            // This setter and the DataObj setter raise no PropertyChanged, so bound views are not
            // told of replacements.
            set
            {
                if (stringID != value)
                {
                    stringID = value;
                }
            }
        }

        ObservableCollection<SummaryObjectViewModel> dataObj;
        public ObservableCollection<SummaryObjectViewModel> DataObj
        {
            get { return dataObj; }
            set
            {
                if (dataObj != value)
                {
                    dataObj = value;
                }
            }
        }
    }

    class SummaryLineViewModel : ViewModelBase
    {
        private readonly ReadOnlyCollection<SummaryLineElementViewModel> _ObjClc;
        public byte LineNumber { get; set; }

        public ReadOnlyCollection<SummaryLineElementViewModel> ObjClc
        {
            get { return _ObjClc; }
        }

        /// <summary>
        /// ToList copies arg at construction, so elements added to or removed from arg later do not
        /// appear in ObjClc.
        /// </summary>
        public SummaryLineViewModel(ObservableCollection<SummaryLineElementViewModel> arg, byte arg2)
        {
            this._ObjClc = new ReadOnlyCollection<SummaryLineElementViewModel>(
                 (from obj in arg
                                select obj).ToList());
            LineNumber = arg2;
        }
    }
    /// <summary>
    /// SummaryObjectViewModel contain the intermediary data object.
    /// It's written like a ViewModel and use initialization data, in this case SynopticObjects.
    /// </summary>
    class SummaryObjectViewModel : ViewModelBase
    {
        SummaryObjectModel mdl;

        /// <summary>
        /// Copies ID and Group from arg, starts both totals at zero, and gathers the names of
        /// algorithms that reference this object.
        /// </summary>
        public SummaryObjectViewModel(SynopticObjectViewModel arg)
        {
            mdl = new SummaryObjectModel();

            mdl.ID = arg.ID;
            mdl.Group = arg.Group;
            mdl.TotDelay = 0;
            mdl.TotGain = 0;
            /* Quite weird found the algolist was shared between all the synoptic object,
             * We must allocate a new object for each of them to maintain the consistency
             * when we create or remove a summary algo list object.
             */
            mdl.AlgoList = new ObservableCollection<string>();
            foreach (AlgorithmViewModel alg in AlgorithmDataSource.AlgoViewModelList)
            {
                foreach (ObjRefViewModel element in alg.ObjList)
                {
                    // An algorithm is listed when one of its object references has the same ID and
                    // line as arg. A name is added once per matching reference, so two matching
                    // references in one algorithm list it twice.
                    if (arg.ID == element.ID && element.Line == arg.Line)
                    {
                        mdl.AlgoList.Add(alg.Name.ToString());
                    }
                }
            }

            // ListObj holds a single wrapper around mdl.AlgoList, giving a live read-only view of
            // that list.
            this.listObj = new ObservableCollection<SummaryAlgoListViewModel>();
            this.listObj.Add(new SummaryAlgoListViewModel(mdl.AlgoList));
        }


        ObservableCollection<SummaryAlgoListViewModel> listObj;
        public ObservableCollection<SummaryAlgoListViewModel> ListObj
        {
            get { return listObj; }
            set
            {
                if (listObj != value)
                {
                    listObj = value;
                }
            }
        }

        /// <summary>
        /// ID, Group, TotGain and TotDelay read and write the model directly and raise no change
        /// notification.
        /// </summary>
        public byte ID
        {
            get{return mdl.ID;}
            set
            {
                if (mdl.ID != value) 
                { 
                    mdl.ID = value;
                }
            }
        }

        public int Group
        {
            get { return mdl.Group; }
            set
            {
                if (mdl.Group != value) 
                { 
                    mdl.Group = value; 
                }
            }
        }

        public double TotGain
        {
            get { return mdl.TotGain; }
            set
            {
                if (mdl.TotGain != value) { mdl.TotGain = value; 
                }
            }
        }
        public double TotDelay
        {
            get { return mdl.TotDelay; }
            set
            {
                if (mdl.TotDelay != value) { mdl.TotDelay = value;
                }
            }
        }
    }

    class SummaryViewModel : ViewModelBase
    {
        /// <summary>
        /// Surmaylist constitute the core of the summary it contain the synoptic object
        /// that create a line.
        /// </summary>
        ObservableCollection<SynopticObjectViewModel> _Summarylist;
        string groupHeaderName;

        /// <summary>
        /// The synoptic objects are copied into a new collection, so later additions or removals on
        /// arg.SynopticObjects are not reflected in Summarylist.
        /// </summary>
        public SummaryViewModel(SynopticViewModel arg)
        {
            this._Summarylist = new ObservableCollection<SynopticObjectViewModel>(
                                  (from obj in arg.SynopticObjects
                                    select obj).ToList());
        }

        public string GroupHeaderName
        {
            get { return groupHeaderName; }
            set
            {
                if (value != this.groupHeaderName)
                {
                    this.groupHeaderName = value;
                    OnPropertyChanged("GroupHeaderName");
                }
            }
        }

        public ObservableCollection<SynopticObjectViewModel> Summarylist
        {
            get { return this._Summarylist; }
        }
    }
}
