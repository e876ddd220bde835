/*
 * Window listing groups that cleans up its GroupListViewModel when unloaded and hands focus back
 * to its owner while closing.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;
using System.ComponentModel;

namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for GroupListView.xaml
	/// </summary>
	public partial class GroupListView : Window
	{
		public GroupListView()
		{
			this.InitializeComponent();
			this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			(this.DataContext as GroupListViewModel).Cleanup();
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Brings the owner window to the foreground as this one closes; Owner has to be set
            // for this call to work.
            Owner.Activate();
        }       
	}
}
