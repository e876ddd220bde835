/*
 * Hosts a custom equalizer editor. When the DataContext arrives, it builds an EqualizerView3 from
 * the view model's CustEq, places it in the root grid and fixes the first column at 800 pixels.
 * DrawFilterLayer and RemoveFilterLayer pass each call to the view model of every equalizer child.
 * The window also shows or hides a list panel and commits a text box's binding when Enter is
 * pressed.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NorroVia.ViewModels;

#endregion

namespace NorroVia.Views
{
    /// <summary>
    ///     Interaction logic for AlgoEqView.xaml
    /// </summary>
    public partial class AlgoEqView : Window
    {
        /// <summary>
        /// Starts false and becomes true only once the equalizer has been added to the grid.
        /// </summary>
        public bool FirstResize=false;
        public AlgoEqView()
        {
            InitializeComponent();

            Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataContext must be an AlgoEqViewModel, because the equalizer is built from its
            // CustEq.
            EqualizerView3 myFirstEqualizerView = new EqualizerView3((((NorroVia.ViewModels.AlgoEqViewModel)DataContext).CustEq));
            
            Grid.SetColumn(myFirstEqualizerView, 0);
            Grid.SetRow(myFirstEqualizerView, 1);
            (Content as Grid).Children.Add(myFirstEqualizerView);

            (Content as Grid).ColumnDefinitions[0].Width = new GridLength(800, GridUnitType.Pixel);
            FirstResize = true;
        }

        public void DrawFilterLayer()
        {
            // The exact type check skips subclasses of EqualizerView3, and each matching child's
            // DataContext must be a CustomEqualizerViewModel.
            foreach (UIElement element in (Content as Grid).Children)
                if (element.GetType() == typeof (EqualizerView3))
                    ((element as EqualizerView3).DataContext as CustomEqualizerViewModel).DrawFilterLayer(((element as EqualizerView3).m_filter));
        }

        internal void RemoveFilterLayer()
        {
            foreach (UIElement element in (Content as Grid).Children)
                if (element.GetType() == typeof (EqualizerView3))
                    ((element as EqualizerView3).DataContext as CustomEqualizerViewModel).RemoveFilterLayer();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Gives focus back to the owning window, so Owner must be set before this window
            // closes.
            Owner.Activate();
        }

        private void expandButton_Click(object sender, RoutedEventArgs e) {

            // Uses the row's rendered height to tell whether the panel is showing, so a row with
            // height above 0 is collapsed and the caption changes to point down.
            if (expandableRow.ActualHeight > 0) {
                uc_listView.Visibility = Visibility.Collapsed;
                expandButton.Content = "v v";
            } else {
                uc_listView.Visibility = Visibility.Visible;
                expandButton.Content = "^ ^";
            }

        }
        /// <summary>
        /// To refresh the binding when user presses enter in one of the custom eq textBoxes
        /// </summary>
        private void TextBoxNameEntered(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            BindingExpression be = null;
            // Only Return forces the source update, and other keys leave the binding to its normal
            // update timing.
            if (e.Key == Key.Return)
            {
                if (textBox != null)
                    be = textBox.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                    be.UpdateSource();
            }
        }
    }
}
