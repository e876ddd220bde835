/*
 * Group window whose root Grid holds EqualizerView3 children; it passes filter-layer drawing and
 * removal to their view models, shows the color picker, commits the name on Return and resets
 * column widths on resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NorroVia.ViewModels;
using System.ComponentModel;

namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for GroupView.xaml
	/// </summary>
	public partial class GroupView : Window
	{
		public GroupView()
		{
			this.InitializeComponent();
			this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
		}

		public bool FirstResize = false;

		internal void DrawFilterLayer()
		{
			foreach (UIElement element in (Content as Grid).Children)
			{
				// The exact type comparison means elements of classes derived from EqualizerView3
				// are not matched.
				if (element.GetType() == typeof(EqualizerView3))
				{
					((element as EqualizerView3).DataContext as EqualizerViewModel).DrawFilterLayer((element as EqualizerView3).m_filter);
				}
			}
		}

		internal void RemoveFilterLayer()
		{
			foreach (UIElement element in (Content as Grid).Children)
			{
				if (element.GetType() == typeof(EqualizerView3))
				{
					((element as EqualizerView3).DataContext as EqualizerViewModel).RemoveFilterLayer();
				}
			}
		}

		private void SelectColorEvent(object sender, RoutedEventArgs e)
		{
			GroupColorSelect.Visibility = Visibility.Visible;
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Grid mainGrid = Content as Grid;
			// Layout is forced first so the grid's measurements are current before its column
			// changes.
			mainGrid.UpdateLayout();

			// Setting FirstResize to true skips the reset for one size change only; the flag is
			// cleared afterwards, so later resizes put column 1 back to one star.
			if (!this.FirstResize)
			{
				mainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
			}
			this.FirstResize = false;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Owner.Activate();
		}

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
