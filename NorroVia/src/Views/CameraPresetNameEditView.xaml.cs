/*
 * Small fixed-size dialog for editing a camera preset name: on load it focuses the first input and
 * puts the caret after the existing text, and pressing Return closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorroVia.Views
{
    public partial class CameraPresetNameEditView : Window
    {
        public CameraPresetNameEditView()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(CameraPresetNameEditView_Loaded);
            Icon = (Application.Current as App).svm.AppIconByVersion();
            Title = "Camera Preset Name";
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 210;
            presetName.KeyDown += new KeyEventHandler(presetName_KeyDown);
        }

        void CameraPresetNameEditView_Loaded(object sender, RoutedEventArgs e)
        {
            // Moving focus Next from the window lands on its first focusable element, so typing
            // can start without a click.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            presetName.SelectionStart = presetName.Text.Length;
        }

        void presetName_KeyDown(object sender, KeyEventArgs e)
        {
            // Return only closes the window; no DialogResult is set.
            if (e.Key == Key.Return)
                Close();
        }
    }
}
