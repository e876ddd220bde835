using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NorroVia.Commands;
using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    /// <summary>
    /// View-model of the DB modules firmware upgrade window. It lists the modules of the synoptic;
    /// Upgrade selects every module of the chosen one's brand and type and runs the synoptic's
    /// firmware upgrade on that selection, which asks for the .rdu file, checks its brand and type
    /// and sends the 0x84-0x89 packets and then the resets.
    /// </summary>
    public class DBModulesFirmwareUpgrade : ViewModelBase
    {
        private DelegateCommand upgradeCommand;
        private SynopticObjectViewModel selectedModule;

        public ObservableCollection<SynopticObjectViewModel> Modules
        {
            get { return ((App)Application.Current).svm.SynopticObjects; }
        }

        public SynopticObjectViewModel SelectedModule
        {
            get { return selectedModule; }
            set
            {
                if (value != selectedModule)
                {
                    selectedModule = value;
                    OnPropertyChanged("SelectedModule");
                }
            }
        }

        public ICommand UpgradeCommand
        {
            get
            {
                if (upgradeCommand == null)
                    upgradeCommand = new DelegateCommand(Upgrade, () => SelectedModule != null);
                return upgradeCommand;
            }
        }

        private void Upgrade()
        {
            SynopticViewModel svm = ((App)Application.Current).svm;
            byte brand = SelectedModule.ObjectModel.Identity.Brand;
            ushort typeId = SelectedModule.ObjectModel.Identity.TypeID;
            svm.SelectionClear();
            foreach (SynopticObjectViewModel module in svm.SynopticObjects.Where(x => x.ObjectModel.Identity.Brand == brand && x.ObjectModel.Identity.TypeID == typeId))
                module.Selected = true;
            svm.FirmwareUpgrade();
        }
    }
}
