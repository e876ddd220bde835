/*
 * Log window over a SynopticViewModel, whose log control starts listening as soon as the window is
 * built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
	/// <summary>
	/// Interaction logic for FloatingObjectsLogView.xaml
	/// </summary>
	public partial class FloatingObjectsLogView : Window
	{
		public FloatingObjectsLogView(SynopticViewModel vm)
		{
			this.InitializeComponent();
			this.DataContext = vm;
			uc_log.AttachListener();
			this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
		}

		/// <summary>
		/// Closing clears the log and drops the data context, so the window no longer binds to the
		/// view model.
		/// </summary>
		private void summary_closed(object sender, EventArgs e)
		{
			uc_log.Clear();
			this.DataContext = null;
		}
	}
}
