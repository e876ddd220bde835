using System.Windows;
using System.Windows.Controls;
using DSP2;

namespace NorroVia.Views
{
	/// <summary>
	/// Logica di interazione per FirmwareUpgradeView.xaml
	/// </summary>
	public partial class FirmwareUpgradeView : UserControl
	{
		/// <summary>
		/// Only loads the XAML layout; no handlers are defined here.
		/// </summary>
		public FirmwareUpgradeView()
		{
			this.InitializeComponent();
		}
	}
};
