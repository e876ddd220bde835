/*
 * Code-behind for a user control backed by an AddObjectViewModel. A selection change in a list
 * asks the view model to refresh its preview. Enter in a text or UpDown box commits the typed text
 * to its binding, and a button collapses the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.Collections.Concurrent;
using NorroVia.UserControls;

namespace NorroVia.Views
{
    public partial class AddObjectsView : UserControl
    {
        public AddObjectsView()
        {
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AddObjectsView_DataContextChanged);
        }

        void AddObjectsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            usbPanel.ToolTip = "Device directly connetected to dvaNetwork by USB cable";
        }

        private void VisualizePreview(object sender, SelectionChangedEventArgs e)
        {
           // A cleared selection reports index -1 and is ignored; otherwise the DataContext must
           // be an AddObjectViewModel or the call throws.
           if((sender as System.Windows.Controls.ListBox).SelectedIndex.Equals(-1))
            return;
            (this.DataContext as ViewModels.AddObjectViewModel).VisualizePreview();
        }

        private void UserControlCollapse(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter pushes the text to the bound source at once instead of waiting for the
                // binding's normal update trigger; for an UpDown the binding sits on its inner
                // TextBox.
                UpDown ud = sender as UpDown;
                TextBox tb = sender as TextBox;
                BindingExpression bindingExpression=null;
                if(ud!=null)
                    bindingExpression = ud.TextBox.GetBindingExpression(TextBox.TextProperty);
                if(tb!=null)
                    bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();
            }
        }
    }
}
