/*
 * A vertical mouse drag on a border sets the Up flag, and the element named block moves to grid
 * row 0 when Up is true and row 1 when it is false. SelectionRow reports the same row. Mouse
 * capture marks a drag in progress: it starts on mouse down and is released on mouse up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorroVia.UserControls
{
	public partial class FilterBlockView : UserControl
	{
		public bool Up
		{
			set { SetValue(UpProperty, value); }
			get { return (bool)GetValue(UpProperty); }
		}

		public static readonly DependencyProperty UpProperty =
			DependencyProperty.Register("Up", typeof(bool), typeof(FilterBlockView), 
						new UIPropertyMetadata(false, OnUpPropertyChanged));

		private static void OnUpPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			FilterBlockView fbw = source as FilterBlockView;
			if (fbw.Up)
				Grid.SetRow(fbw.block, 0);
			else
				Grid.SetRow(fbw.block, 1);
		}

		public int SelectionRow
		{
			get
			{
				if (Up)
					return 0;
				else
					return 1;
			}
		}

		/// <summary>
		/// Press position in this control's coordinates, recorded on mouse down and used as the
		/// reference for the whole drag.
		/// </summary>
		Point startPoint;
		private const double THRESHOLD = 5.0;

		public FilterBlockView()
		{
			this.InitializeComponent();
		}

		private void Border_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.startPoint = e.GetPosition(this);
			Border border = sender as Border;
			Mouse.Capture(border);
		}

		private void Border_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves only count while the border holds the capture taken on mouse down.
			if ((sender as Border).IsMouseCaptured)
			{
				Point movedPoint = e.GetPosition(this);
				var yDiff = movedPoint.Y - startPoint.Y;
				// Example: a press at Y=20 and a move to Y=27 give 7, so Up becomes false and
				// block moves to row 1. A move to Y=14 gives -6, so Up becomes true. Moves within
				// 5 units of the press change nothing.
				if (yDiff > THRESHOLD)
					Up = false;
				else if (yDiff < -THRESHOLD)
					Up = true;
			}
		}

		private void Border_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the capture ends the drag, so later moves are ignored.
			Mouse.Capture(null);
		}
	}
}
