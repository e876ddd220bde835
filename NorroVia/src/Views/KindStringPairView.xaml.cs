using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for KindStringPairView.xaml
	/// </summary>
	public partial class KindStringPairView : UserControl
	{
		/// <summary>
		/// Only loads the XAML layout; no handlers are defined here.
		/// </summary>
		public KindStringPairView()
		{
			this.InitializeComponent();
		}
	}
}
