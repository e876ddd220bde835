/*
 * Tracks a coarse connection status for the assistant hints. Changes to the application's
 * ConnectionKind move it to USBCONNECTED or ETHCONNECTED. Through the SynopticViewModel passed to
 * Register, it returns to IDLE when IsConnected turns false, and that transition resets the hint
 * with ShowHint(0).
 */
using System.ComponentModel;
using NorroVia.Models;
using System.Windows;

namespace NorroVia.ViewModels
{
    class AssistantViewModel : ViewModelBase
    {
        public enum EStatus
        {
            IDLE,
            USBCONNECTED,
            ETHCONNECTED,
            NOSLAVES,
            RUNNING,
        };
        EStatus status;
        public EStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                // The hint reset runs only on a transition into IDLE. The initial value is already
                // IDLE, so Register must have run before the first switch back, or svm is null.
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                    switch (status)
                    {
                        case EStatus.IDLE: // リセット
                            svm.ShowHint(0);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public AssistantViewModel()
        {
            App app = Application.Current as App;
            app.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(app_PropertyChanged);
        }
        void app_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionKind")
            {
                App app = sender as App;
                switch (app.ConnectionKind)
                {
                    // Connection kinds other than USB and TCP leave Status unchanged.
                    default:
                        break;
                    case SubnetModel.EConnectionKind.CON_USB:
                        Status = EStatus.USBCONNECTED;
                        break;
                    case SubnetModel.EConnectionKind.CON_TCP:
                        Status = EStatus.ETHCONNECTED;
                        break;
                }
            }
        }

        SynopticViewModel svm;
        public void Register(SynopticViewModel vm)
        {
            svm = vm;
            vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);
        }

        /// <summary>
        /// Only a loss of connection is handled here; becoming connected is left to the
        /// ConnectionKind handler.
        /// </summary>
        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected")
            {
                bool isConnected = (sender as SynopticViewModel).IsConnected;
                if (isConnected)
                {
                    return;
                }
                Status = EStatus.IDLE;
            }

        }

    }
}
