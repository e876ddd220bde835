/*
 * Dialog window that closes itself with a true dialog result once its SerialPortSetupViewModel
 * reports Done. It hooks the view model's PropertyChanged when the DataContext is assigned, and
 * unhooks both handlers before closing.
 */
using System;
using System.Windows;
using NorroVia.ViewModels;
using System.ComponentModel;
using System.Windows.Threading;

namespace NorroVia.Views
{
    public partial class SerialPortSetupView : Window
    {
        public SerialPortSetupView()
        {
            InitializeComponent();
            // The view model subscription waits until DataContext is set, and DataContext must
            // then be a SerialPortSetupViewModel.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SerialPortSetupView_DataContextChanged);
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }

        void SerialPortSetupView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((SerialPortSetupViewModel)this.DataContext).PropertyChanged += new PropertyChangedEventHandler(SerialPortSetupView_PropertyChanged);
        }

        private void SerialPortSetupView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Done")
            {
                if(((SerialPortSetupViewModel)DataContext).Done)
                {
                    Cleanup();
                    // PropertyChanged may be raised off the UI thread, but DialogResult must be
                    // set on the window's own thread.
                    if (this.Dispatcher.CheckAccess())
                        MyClose();
                    else
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            MyClose();
                        }));
                }
            }
        }

        private void MyClose()
        {
            // Setting DialogResult closes the window and makes ShowDialog return true, which
            // requires the window to have been opened with ShowDialog.
            this.DialogResult = true;
        }

        private void Cleanup()
        {
            ((SerialPortSetupViewModel)this.DataContext).PropertyChanged -= new PropertyChangedEventHandler(SerialPortSetupView_PropertyChanged);
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(SerialPortSetupView_DataContextChanged);
        }

    }
}
