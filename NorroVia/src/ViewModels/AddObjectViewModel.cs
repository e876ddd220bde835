using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorroVia.Commands;
using NorroVia.Interfaces;
using NorroVia.Models;
using NorroVia.Utils;
using System.IO;

namespace NorroVia.ViewModels
{
    ///<summary>
    ///Viewmodel utilizzato per la visualizzazione dell'oggetto da aggiungere al sinottico.
    ///Questo viewmodel è utilizzato per la visualizzazione di un oggetto da distinguere da quelli dinamici, cioè che possono cambiare.
    ///</summary>
    internal class AddObjectViewModel : ViewModelBase
    {
        /// <summary>
        /// Comando aggiunta oggetto al sinottico.
        /// </summary>
        private DelegateCommand addCommand;

        /// <summary>
        /// Linea di comunicazione utilizzata dal controllore per la connessione degli oggetti.
        /// </summary>
        private byte currentLine;

        /// <summary>
        /// Indirizzo del controllore utilizzato per controllare l'oggetto aggiungendolo al sinottico.
        /// </summary>
        private byte currentControllerID;

        /// <summary>
        /// Lista degli <see cref="TypeDataSource.TypeData"/> da cui costruire un oggetto.
        /// </summary>
        private List<TypeDataSource.TypeData> AddDataSource;

        /// <summary>
        /// Lista dei controlli che rappresentano gli oggetti, da inserire nel sinottico.
        /// </summary>
        private List<UserControl> ControlsList;

        /// <summary>
        /// Indica quante copie di un certo oggetto devono essere aggiunte.
        /// </summary>
        private int number;

        /// <summary>
        /// Indica se la modalità di aggiunta USB è attiva.
        /// </summary>
        public bool usbDevice;

        /// <summary>
        /// Comando specifico per l'aggiunta di un oggetto al sinottico.
        /// </summary>
        public ICommand AddCommand {
            get {
                if (addCommand == null) {
                    // CanExecute comes from the main window's SynopticViewModel, so adding is only
                    // enabled while that view model allows it. The command is built on first
                    // access and requires MainWindow.DataContext to be a SynopticViewModel by
                    // then, else the cast gives null and this line throws.
                    addCommand = new DelegateCommand(Add, (Application.Current.MainWindow.DataContext as SynopticViewModel).NotConnectedCanExecute);
                }

                return addCommand;
            }
        }

        /// <summary>
        /// Linea comunicazione corrente.
        /// </summary>
        public byte CurrentLine
        {
            get{ return currentLine;}
            set{
                if (currentLine != value)
                {
                    // The old line is saved before the field changes so the main window can move
                    // the next-device marker from the old line to the new one.
                    byte prevLine = currentLine;
                    currentLine = value;
                    OnPropertyChanged("CurrentLine");
                    UpdateNextDevicePos(CurrentControllerID, prevLine);
                }
            }
        }

        /// <summary>
        /// Indirizzo del controllore corrente.
        /// </summary>
        public byte CurrentControllerID {
            get { return currentControllerID; }
            set {
                if (value != currentControllerID) {
                    // The old controller ID is passed together with the unchanged current line, so
                    // only the controller part of the position moves.
                    byte prevControllerID = currentControllerID;
                    currentControllerID = value;
                    OnPropertyChanged("CurrentControllerID");
                    UpdateNextDevicePos(prevControllerID, CurrentLine);
                }
            }
        }

        /// <summary>
        /// Lista dei tipi di <see cref="SynopticObjectModel"/> da aggiungere al sinottico.
        /// </summary>
        public ObservableCollection<string> Kinds { get { return kinds; } }

        /// <summary>
        /// Numero di oggetti da aggiungere al sinottico.
        /// </summary>
        public int ObjNumber
        {
            get{ return number;}
            set
            {
                if (number != value)
                {
                    // Values are clamped to 1..32, so 0 becomes 1 and 50 becomes 32. The equality
                    // check happens before clamping, and no change is notified, so a bound control
                    // may keep showing the unclamped value.
                    if (value > 32)
                        value = 32;
                    if (value < 1)
                        value = 1;
                    number = value;
                }
            }
        }

        /// <summary>
        /// Indice dell'item selezionato.
        /// </summary>
        public int SelectedObject { get; set; }

        /// <summary>
        /// Indica se la visualizzazione USB è attiva.
        /// </summary>
        public bool UsbEnabled { get; set; }

        /// <summary>
        /// Lista di stringhe rappresentanti il nome della linea di comunicazione.
        /// </summary>
        public string[] Lines {get {return lines;}}

        /// <summary>
        /// Lista dei controllori e dei nomi da essi assunti.
        /// </summary>
        public ObservableCollection<string> Controllers { get { return ControllerNameManager.ControllerName; } }

        /// <summary>
        /// Lista dei tipi di sinottici.
        /// </summary>
        private ObservableCollection<string> kinds = new ObservableCollection<string>();

        /// <summary>
        /// Array di stringhe contenente i nomi delle linee di comunicazione.
        /// </summary>
        private string[] lines = new string[8];

        /// <summary>
        /// Array di stringhe contenente identità dei controllori.
        /// </summary>
        private string[] controllers = new string[20];

        /// <summary>
        /// Costruttore di default.
        /// </summary>
        public AddObjectViewModel()
        {
            number = 1;
            //inizializzo le liste temporanee per salvare i TypeData associati ai tipi di oggetti esistenti e per salvare i controlli associati ai tipi di oggetti esistenti
            AddDataSource = new List<TypeDataSource.TypeData>();
            ControlsList = new List<UserControl>();
            UserControl uc;
            //dichiaro le variabili per lo scorrimento della lista dei tipi di oggetti (TypeDataSource.DataSource)
            byte lastValue = TypeDataSource.DataSource[0].BrandID;
            for (int i = 0; i < TypeDataSource.DataSource.Count; i++)
            {
                byte newValue = TypeDataSource.DataSource[i].BrandID;
                if (newValue != lastValue)
                    lastValue = newValue;

                string assemblyName = TypeDataSource.GetAssemblyName(newValue, TypeDataSource.DataSource[i].TypeID);

                if (assemblyName != null)
                {
                    // These two checks skip brand 64 with types 256 and 512. Such types get no
                    // entry in AddDataSource, Kinds or the preview list.
                    if (TypeDataSource.DataSource[i].BrandID != 64 || TypeDataSource.DataSource[i].TypeID != 256)
                    {
                        if (TypeDataSource.DataSource[i].BrandID != 64 || TypeDataSource.DataSource[i].TypeID != 512)
                        {
                            // AddDataSource is appended here, before the view is known. A model
                            // with no view gets an empty preview, so the lists stay in step.
                            AddDataSource.Add(TypeDataSource.DataSource[i]);
                            string assemblyPath = Assembly.GetExecutingAssembly().Location;
                            string exePath = Path.GetDirectoryName(assemblyPath);
                            string assemblyFile = exePath + Path.DirectorySeparatorChar + assemblyName;
                            // Assemblies are loaded from the folder of the running executable, so
                            // every type's assembly has to be deployed next to it.
                            Assembly assembly = Assembly.LoadFile(assemblyFile);
                            string modelName = TypeDataSource.GetModelName(newValue, TypeDataSource.DataSource[i].TypeID);
                            Type objModelType = assembly.GetType(modelName);

                            // Removes the last five characters of the model type name. A name of
                            // "PumpModel" would show as "Pump"; names shorter than five characters
                            // would throw.
                            kinds.Add(objModelType.Name.Remove(objModelType.Name.Length - 5));
                            SynopticObjectModel objModel = (SynopticObjectModel)Activator.CreateInstance(objModelType);
                            objModel.Identity = TypeDataSource.DataSource[i].ToIdentityModel();
                            SynopticObjectViewModel viewModel = objModel.ViewModelCreate(null);
                            if (objModel.ViewType != null)
                            {
                                uc = (UserControl)Activator.CreateInstance(objModel.ViewType);
                                viewModel.ExpansionVisibility = Visibility.Collapsed;
                                // The preview content is disabled so the user cannot interact with
                                // the sample object.
                                UIElement ue = uc.Content as UIElement;
                                if (ue != null)
                                    ue.IsEnabled = false;
                                uc.DataContext = viewModel;

                                //forzo la sincronizzazione per visualizzare graficamente gli oggetti
                                viewModel.ID = 0;
                                // The sample gets ID 0 and is forced into the synchronized state
                                // so it draws as a live object. Its match status is then cleared
                                // so no match marking appears.
                                viewModel.ForceSynchronized();
                                viewModel.Matched = SynopticObjectModel.EMatchStatus.NONE;

                                uc.LayoutTransform = new ScaleTransform(viewModel.AddObjectLayoutScale, viewModel.AddObjectLayoutScale);
                                ControlsList.Add(uc);
                            }
                            else
                                ControlsList.Add(null);
                        }
                    }
                }
            }
            for (int i=0;i<8;++i)
            {
                lines[i] = "Line " + (i + 1);
            }
            // The field already holds 0, so this assignment changes nothing and fires no
            // notification.
            CurrentLine = (byte)0;

            // controllers is filled but not read in this class; the Controllers property exposes
            // ControllerNameManager's list instead.
            for (int i=0; i< controllers.Length; i++)
            {
                controllers[i] = "Controller " + (i + 1);
            }
        }

        /// <summary>
        /// Modifico la property preview per permettere la visualizzazione dell'oggetto da aggiungere, usando l'indice datsource.
        /// </summary>
        public UserControl Preview { get { return ControlsList[SelectedObject]; } }

        /// <summary>
        /// Metodo invocato nel caso di aggiunta normale di un oggetto. Utilizza il valore <see cref="number"/> per aggiungere più copie dello stesso oggetto.
        /// </summary>
        private void Add()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IdentityModel id;
                byte subnetID = 0xFF;
                TypeDataSource.TypeData typeData = AddDataSource[SelectedObject];
                id = typeData.ToIdentityModel();
                // In USB mode a single object is created through Add(id), with subnet 0, and
                // number is ignored. Otherwise number copies are created with subnet 0xFF.
                if (USBDevice)
                {
                    Add(id);
                }
                else
                {
                    for (int i = 0; i < number; i++)
                    {
                        SynopticDataSource.CreateObject(id, subnetID, CurrentLine, -1, -1, null, CurrentControllerID);
                    }
                }
            }
            catch(Exception e)
            {
                (Application.Current as App).Log.Log("errore nella funzione 'Add': " + e.Message, KindStringPair.EKind.DEBUG);
            }
            finally
            {
                // The wait cursor is always cleared, even on failure. Autosave is started
                // afterwards in both cases.
                Mouse.OverrideCursor = null; 
            }
            (Application.Current as App).svm.AutoSaveTimer.Start();
        }

        /// <summary>
        /// Metodo invocato nel caso di aggiunta rapida al sinottico. Non usa il valore <see cref="number"/>.
        /// </summary>
        /// <param name="id">Oggetto da aggiungere al sinottico.</param>
        public void Add(IdentityModel id)
        {
            byte subnetID = 0xFF;
            if (USBDevice)
            {
                // Subnet 0 marks a USB-attached device; every other addition uses 0xFF.
                subnetID = 0;
            }
            SynopticDataSource.CreateObject(id, subnetID, CurrentLine, -1, -1, null, CurrentControllerID);
        }

        /// <summary>
        /// Funzione utilizzata per notificare la ViewModel del Synoptic (auspicabilmente quella attiva, ma non detto) di rinfrescare la posizione della prossima aggiunta, in caso di cambio di indirizzo o linea seriale.
        /// </summary>
        /// <param name="prevCid">Vecchio indirizzo controllore.</param>
        /// <param name="prevLine">Vecchia linea seriale.</param>
        private void UpdateNextDevicePos(byte prevCid, byte prevLine)
        {
            var sw = Application.Current.MainWindow as IShowNextDevicePos;
            // Nothing happens unless the main window implements IShowNextDevicePos.
            if (sw != null)
                sw.UpdateNextDevicePos(prevCid, prevLine, CurrentControllerID, CurrentLine);
        } 

        /// <summary>
        /// Metodo utilizzato per la visualizzazione e aggiornamento dell'oggetto da visualizzare nella finestra AddObject.
        /// </summary>
        public void VisualizePreview()
        {
            // USB adding is only offered for types whose VID and PID are both non-zero.
            UsbEnabled = AddDataSource[SelectedObject].PID != 0u && AddDataSource[SelectedObject].VID != 0u ? true : false;
            //se nella finestra era stata messa la spunta su add by USB e faccio si che si aggiunga un altro oggetto (di quelli nella lista controlnList) che non abbia   
            //la modalità USB devo togliere la spunta dell'add by USB
            if (usbDevice == true && UsbEnabled == false)
            {
                // Reading the public field here instead of the property is equivalent; the
                // property setter fires the notification.
                USBDevice = false; // in questo modo è anche automaticamente notificata la proprietà che è stata modificata che è USBDevice. Non occorre notificarla nuovamente.
            }
            //avviso le camere del cambiamento di proprietà
            OnPropertyChanged("UsbEnabled");
            OnPropertyChanged("Preview");
        }

        ///<summary>
        ///Property relativa alla modalità di aggiunta, USB o normale.
        ///</summary>
        public bool USBDevice {
            get{ return usbDevice;}
            set
            {
                if (value != usbDevice)
                {
                    usbDevice = value;
                    OnPropertyChanged("USBDevice");
                    //resetto il valore di object number e di line in caso di modalità USB attiva
                    if (usbDevice)
                    {
                        // Entering USB mode forces one copy on line 0. number is written directly,
                        // so ObjNumber sends no change notification, while CurrentLine notifies
                        // and moves the next-device marker.
                        number = 1;
                        CurrentLine = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Lets other code refresh the Controllers binding after controller names change, since
        /// this class does not watch that collection.
        /// </summary>
        internal void FireControllerName() {
            OnPropertyChanged("Controllers");
        }
    }
}
