using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// The output pane: the log messages of the SynopticViewModel, filtered by kind.
    /// </summary>
    public partial class OutputWindowView : UserControl
    {
        public OutputWindowView()
        {
            InitializeComponent();
        }

        private void ClearCounters_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SynopticViewModel).ClearMessageCounters();
        }
    }
}
