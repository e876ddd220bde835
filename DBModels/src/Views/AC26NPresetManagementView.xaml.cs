/*
 * Window for listing, loading, saving and deleting presets through an AC26NViewModel. On load it
 * hands its preset text box and grid to the view model and asks it to fill the list. Selection
 * changes in the grid read back from the view model whether the name box is enabled and what it
 * shows. Unloading clears the view model's PresetWnd reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using DBModels.ViewModels;
using NorroVia;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NPresetManagementView.xaml
    /// </summary>
    public partial class AC26NPresetManagementView : Window
    {
        /// <summary>
        /// Win32 index for reading or writing a window's style bits through GetWindowLong and
        /// SetWindowLong.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit for the title-bar system menu, which also carries the close button.
        /// </summary>
        private const int WS_SYSMENU = 0x00080000; //WS_SYSMENU CONST

        #region Import User32.DLL

        // Get Window
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        // Set Window
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion
        public AC26NPresetManagementView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(Window_DataContextChanged);
            // Takes the window icon from the application's svm object.
            this.Icon = ((App)Application.Current).svm.AppIconByVersion();
            
        }

        private void Window_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            AC26NViewModel vm = DataContext as AC26NViewModel;
            if (vm == null) { return; }

            // The preset border takes the view model's CommChnBackground brush.
            this.presetBorder.Background = vm.CommChnBackground;

        }

        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            AC26NViewModel vm = this.DataContext as AC26NViewModel;
            if (vm == null) { return; }

            // The controls are handed over before GetPresetsInfoList runs, so the view model
            // already holds them when the list is built.
            vm.PresetTextBox = tbPreset;
            vm.PresetsDataGrid = dgPresets;
            vm.GetPresetsInfoList();

            tbPresetName.Text = "Preset Name:";
            tbPresetsListTitle.Text = "Preset List:";
            cancelButton.Content = "Delete";
            openButton.Content = "Load";
            saveButton.Content = "Save";
        }

        private void dgPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AC26NViewModel vm = this.DataContext as AC26NViewModel;
            if (vm == null) { return; }

            // Enabling and text both come from the view model after the selection changes.
            tbPreset.IsEnabled = vm.IsPresetSelected2;
            tbPreset.Text = vm.FilterPresetName2();
        }

        /// <summary>
        /// Selecting all the text means typing replaces the whole preset name.
        /// </summary>
        private void presetTextBox_GotFocus(object sender, RoutedEventArgs e)
        {

            (sender as TextBox).SelectAll();

        }

        private void openButton_Unloaded(object sender, RoutedEventArgs e)
        {
            AC26NViewModel vm = this.DataContext as AC26NViewModel;
            if (vm != null)
            {
                // Clearing PresetWnd drops the view model's link to this window once the window is
                // unloaded.
                vm.PresetWnd = null;
            }
        }
    }
}
