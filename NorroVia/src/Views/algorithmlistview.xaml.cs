/*
 * Window listing algorithms: it sets the application icon, calls Cleanup on its AlgoListViewModel
 * once unloaded, and reactivates its owner while closing.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.Utils;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for AlgorithmListView.xaml
/// </summary>
public partial class AlgorithmListView : Window
{
    public AlgorithmListView()
    {
        InitializeComponent();
        Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
    }

    /// <summary>
    /// Assumes the DataContext is an AlgoListViewModel; any other value throws here.
    /// </summary>
    void Window_Unloaded(object sender, RoutedEventArgs e)
    {
        (DataContext as NorroVia.ViewModels.AlgoListViewModel).Cleanup();
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        this.Owner.Activate();
    }

}
}
