using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
	/// <summary>
	/// Logica di interazione per FilterDiffView.xaml
	/// </summary>
	public partial class FilterDiffView : UserControl
	{
		/// <summary>
		/// Only loads the XAML layout; this view defines no handlers of its own.
		/// </summary>
		public FilterDiffView()
		{
			this.InitializeComponent();
		}

	}
}
