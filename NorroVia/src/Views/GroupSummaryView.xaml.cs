/*
 * Summary panel for a group: its name text box commits its binding when Return is pressed, and the
 * color selection handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for GroupSummaryView.xaml
	/// </summary>
	public partial class GroupSummaryView : UserControl
	{
		public GroupSummaryView()
		{
			this.InitializeComponent();
		}

		private void SelectColorEvent(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Other keys leave the binding on its normal update trigger, so only Return pushes the
		/// typed name to the source right away.
		/// </summary>
		private void TextBoxNameEntered(object sender, KeyEventArgs e)
		{
			TextBox tb = sender as TextBox;
			System.Windows.Data.BindingExpression be = null;
			if (e.Key == Key.Return)
			{
				if (tb != null)
					be = tb.GetBindingExpression(TextBox.TextProperty);
				if (be != null)
					be.UpdateSource();
			}
		}
	}
}
