/*
 * Shows one CameraPresetItemView per entry of the view model's cameraList inside m_root, and keeps
 * that panel in step with the list's change notifications. Each child's DataContext is a
 * CameraPresetItemViewModel wrapping its model, which Remove and PresetRecall read back. Ctrl plus
 * a digit key from 1 to 9 in the main window recalls the preset at that position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorroVia.ViewModels;
using NorroVia.Models;
using System.Collections.Specialized;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for CameraPresetView.xaml
    /// </summary>
    public partial class CameraPresetView : UserControl
    {
        public CameraPresetView()
        {
            InitializeComponent();
            // The key handler hangs on the application's main window, so the shortcuts work
            // whatever has focus there; that window must already exist when this control is built.
            DataContextChanged += new DependencyPropertyChangedEventHandler(CameraPresetView_DataContextChanged);
            (Application.Current as App).MainWindow.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            addPresetButton.SetResourceReference(FrameworkElement.StyleProperty, "StyleButtonCommand");
            addPresetButton.Content = "Add";
            addPresetButton.Width = 100;
            remPresetButton.SetResourceReference(FrameworkElement.StyleProperty, "StyleButtonCommand");
            remPresetButton.Content = "Remove";
            remPresetButton.Width = 100;
        }

        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Position in kList is the zero-based preset index: Ctrl+3 gives Key.D3, index 2, the
            // third tile; any other key gives -1 and is ignored.
            int index = Array.IndexOf(kList, e.Key);
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                if (index >= 0)
                    PresetRecall(index);
        }

        static Key[] kList = new Key[]
        {
            Key.D1,
            Key.D2,
            Key.D3,
            Key.D4,
            Key.D5,
            Key.D6,
            Key.D7,
            Key.D8,
            Key.D9
        };

        void CameraPresetView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old list stops its changes from editing this panel once the context
            // has moved on.
            var oldvM = e.OldValue as CameraPresetViewModel;
            if (oldvM != null)
                oldvM.cameraList.CollectionChanged -= cameraList_CollectionChanged;

            // The panel is cleared before rebuilding, and stays empty when the new context is not
            // a CameraPresetViewModel.
            m_root.Children.Clear();

            var viewModel = DataContext as CameraPresetViewModel;
            if (viewModel == null)
                return;
            foreach (var mdl in viewModel.cameraList)
                Synch(mdl);
            viewModel.cameraList.CollectionChanged += cameraList_CollectionChanged;
        }

        void Synch(CameraPresetItemModel cpim)
        {
            // Numbering is one-based from the current child count, so the first tile shows ctrl+1
            // and the fourth ctrl+4, matching kList order.
            var i = m_root.Children.Count + 1;
            var str = "Preset Recall (ctrl+" + (i).ToString() + ")";
            CameraPresetItemViewModel cpivm = new CameraPresetItemViewModel(cpim);
            var cpiv = new CameraPresetItemView();
            cpivm.TooltipString = str;
            cpiv.DataContext = cpivm;
            m_root.Children.Add(cpiv);
        }

        void Remove(CameraPresetItemModel cpim)
        {
            for (int i = 0; i < m_root.Children.Count; i++)
            {
                // Every child is taken to be a FrameworkElement whose DataContext is a
                // CameraPresetItemViewModel; only the first one wrapping this model is removed.
                var cpvm = (CameraPresetItemViewModel)((FrameworkElement)m_root.Children[i]).DataContext;
                if (cpvm.mdl == cpim)
                {
                    m_root.Children.RemoveAt(i);
                    return;
                }
            }
        }

        void PresetRecall(int i)
        {
            // Only the upper bound is checked here because the caller already drops negative
            // indexes; a digit past the preset count does nothing.
            if (i < m_root.Children.Count)
            {
                var vm = (CameraPresetItemViewModel)((FrameworkElement)m_root.Children[i]).DataContext;
                if (vm != null)
                    vm.PresetRecallCommand.Execute(null);
            }
        }

        void cameraList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset clears every tile, Add appends tiles in arrival order, and Remove drops the
            // tile of each removed model.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    m_root.Children.Clear();
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (CameraPresetItemModel cpim in e.NewItems)
                        Synch(cpim);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CameraPresetItemModel cpim in e.OldItems)
                        Remove(cpim);
                    break;
            }
        }


    }
}
