/*
 * View models for saved camera views of the synoptic display. Each item can recall, save, delete
 * or rename one preset, and the list view model adds and removes presets. Both work on the shared
 * ViewPresetManager.cameraList, so changes made through either appear in the other. Recall writes
 * the stored position and zoom into the SynopticViewModel and then fires a zoom. Save reads the
 * current ViewPoint and Zoom back into the model.
 */
using System.Windows;
using System.Security;
using NorroVia.Models;
using NorroVia.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NorroVia.Utils;
using NorroVia.Commands;

namespace NorroVia.ViewModels
{
    class CameraPresetItemViewModel : ViewModelBase
    {
        NorroVia.Commands.DelegateCommand presetRecallCommand;
        /// <summary>
        /// Each command is created on its first read and then reused.
        /// </summary>
        public ICommand PresetRecallCommand
        {
            get
            {
                if (presetRecallCommand == null)
                    presetRecallCommand = new DelegateCommand(PresetRecall);
                return presetRecallCommand;
            }
        }
        NorroVia.Commands.DelegateCommand presetSaveCommand;
        public ICommand PresetSaveCommand
        {
            get
            {
                if (presetSaveCommand == null)
                    presetSaveCommand = new DelegateCommand(PresetSave);
                return presetSaveCommand;
            }
        }
        NorroVia.Commands.DelegateCommand presetDeleteCommand;
        public ICommand PresetDeleteCommand
        {
            get
            {
                if (presetDeleteCommand == null)
                    presetDeleteCommand = new DelegateCommand(PresetDelete);
                return presetDeleteCommand;
            }
        }
        NorroVia.Commands.DelegateCommand presetNameEditCommand;
        public ICommand PresetNameEditCommand
        {
            get
            {
                if (presetNameEditCommand == null)
                    presetNameEditCommand = new DelegateCommand(PresetNameEdit);
                return presetNameEditCommand;
            }
        }
        internal CameraPresetItemModel mdl;
        public CameraPresetItemViewModel(CameraPresetItemModel _mdl)
        {
            this.mdl = _mdl;
        }
        public string PresetName
        {
            get
            {
                return mdl.PresetName;
            }
            set
            {
                if (value != this.PresetName)
                {
                    mdl.PresetName = value;
                    OnPropertyChanged("PresetName");
                }
            }
        }
        /// <summary>
        /// DontUseMouseToMoveView is set before FireZoom, so the zoom is raised with the view
        /// already placed from the preset rather than from the mouse.
        /// </summary>
        void PresetRecall()
        {
            SynopticViewModel svm = (Application.Current as App).svm;
            svm.viewPoint = mdl.TopLeft;
            svm.scx = mdl.Zoom;
            svm.DontUseMouseToMoveView = true;
            svm.FireZoom();
        }
        void PresetSave()
        {
            // Any exception while reading the view or writing the model is reported in an error
            // box instead of being passed on.
            try
            {
                SynopticViewModel svm = (Application.Current as App).svm;
                this.mdl.TopLeft = svm.ViewPoint;
                this.mdl.Zoom = svm.Zoom;
                MessageBox.Show("Camera preset saved correctly", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch
            {
                MessageBox.Show("Error during the Camera preset save process", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        void PresetDelete()
        {
            // Removes by model reference from the shared collection, which is the one
            // CameraPresetViewModel exposes.
            ViewPresetManager.cameraList.Remove(mdl);
        }
        void PresetNameEdit()
        {
            // Modal dialog bound to this item; name edits pass through PresetName and so reach the
            // model.
            CameraPresetNameEditView cpnedt = new CameraPresetNameEditView();
            cpnedt.DataContext = this;
            cpnedt.ShowDialog();
        }
        public string TooltipString
        {
            get;
            set;
        }
    }
    class CameraPresetViewModel : ViewModelBase
    {
        NorroVia.Commands.DelegateCommand presetAddCommand;
        public ICommand PresetAddCommand
        {
            get
            {
                if (presetAddCommand == null)
                    presetAddCommand = new DelegateCommand(PresetAdd);
                return presetAddCommand;
            }
        }
        NorroVia.Commands.DelegateCommand presetRemoveCommand;
        public ICommand PresetRemoveCommand
        {
            get
            {
                if (presetRemoveCommand == null)
                    presetRemoveCommand = new DelegateCommand(PresetRemove, canExecutePresetRemoveCommand);
                return presetRemoveCommand;
            }
        }
        /// <summary>
        /// Enables removal only while at least one preset exists.
        /// </summary>
        bool canExecutePresetRemoveCommand()
        {
            return (cameraList.Count > 0);
        }

        internal ObservableCollection<CameraPresetItemModel> cameraList
        {
            get
            {
                return ViewPresetManager.cameraList;
            }
        }

        void PresetAdd()
        {
            // Names the new preset from the count plus one. For example, three presets give "4".
            // After a deletion the name can repeat: deleting "2" of three leaves two, so the next
            // one is "3" again.
            cameraList.Add(new CameraPresetItemModel((cameraList.Count + 1).ToString()));
        }
        void PresetRemove()
        {
            // Always removes the last preset; the count check makes an empty list a no-op.
            int count = cameraList.Count;
            if (count > 0)
                cameraList.RemoveAt(count - 1);
        }
    }
}
