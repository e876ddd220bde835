using System;
using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// Small window shown while the main window waits for an operation to end.
    /// </summary>
    public partial class WaitView : Window
    {
        public WaitView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window; callable from any thread (reply handlers run on the controller's).
        /// </summary>
        public void MainClose()
        {
            if (Dispatcher.CheckAccess())
                Close();
            else
                Dispatcher.Invoke(new Action(Close));
        }
    }
}
