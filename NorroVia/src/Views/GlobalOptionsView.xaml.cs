using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
	/// <summary>
	/// Logica di interazione per GlobalOptionsView.xaml
	/// </summary>
	public partial class GlobalOptionsView : UserControl
	{
        /// <summary>
        /// Only loads the XAML layout; no handlers are defined here.
        /// </summary>
        public GlobalOptionsView()
		{
			this.InitializeComponent();
		}
    }
}
