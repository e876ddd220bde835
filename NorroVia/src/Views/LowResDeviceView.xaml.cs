/*
 * Compact view of a synoptic object bound to a SynopticObjectViewModel; a double-click can open a
 * debug window, and a button sets where the object's context menu appears.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP2;
using NorroVia.ViewModels;
using System.Windows.Shell;
using System.Windows.Media.Effects;
using NorroVia.UserControls;
using System.Windows.Threading;


namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for LowResDeviceView.xaml
	/// </summary>
	public partial class LowResDeviceView : UserControl
	{
		public LowResDeviceView()
		{
			this.InitializeComponent();
		}

		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The debug window opens only when the application's Cheat flag is set, and it shares
			// this view's data context.
			if((System.Windows.Application.Current as App).Cheat)
			{
				SynopticObjectDebugView sodv = new SynopticObjectDebugView() { DataContext = this.DataContext };
				sodv.Show();
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			SynopticObjectViewModel sovm = (SynopticObjectViewModel)this.DataContext;
			if(sovm != null)
			{
                // Setting PlacementTarget makes the context menu position itself relative to this
                // view when it opens.
                sovm.ObjectContextMenu.PlacementTarget = this; 
			}
		}
	}
}
