/*
 * Code-behind for a WPF user control that routes drag events from the thumbs inside EqualizerGain
 * to the equalizer view model of the current AudioChannelViewModel data context, moving them
 * whenever the context changes. It also commits text edits on Return and selects all text on
 * double-click.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using NorroVia.UserControls;
using DBModels.Interfaces;
using DBModels.ViewModels;

namespace DBModels.Views
{
	/// <summary>
	/// Interaction logic for AC26NExtChn.xaml
	/// </summary>
	public partial class AC26NExtChn : UserControl
	{
		#region public methods
		public AC26NExtChn( )
		{
			InitializeComponent();

			DataContextChanged += AC26NExtChn_DataContextChanged;
		}

		#endregion

		#region private methods

		void AC26NExtChn_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Unhook the previous view model first so a replaced context stops getting drag
			// events; removal works with new delegates because delegates compare by target and
			// method.
			var oldAvm = e.OldValue as AudioChannelViewModel;
			if( oldAvm != null )
			{
				this.EqualizerGain.RemoveHandler( Thumb.DragStartedEvent, new DragStartedEventHandler( oldAvm.EqVm.Thumb_DragStarted ) );
				this.EqualizerGain.RemoveHandler( Thumb.DragDeltaEvent, new DragDeltaEventHandler( oldAvm.EqVm.Thumb_DragDelta ) );
				this.EqualizerGain.RemoveHandler( Thumb.DragCompletedEvent, new DragCompletedEventHandler( oldAvm.EqVm.Thumb_DragCompleted ) );
			}

			var avm = DataContext as AudioChannelViewModel;

			// A context of any other type leaves no drag handlers attached.
			if( avm == null )
				return;

			this.EqualizerGain.AddHandler( Thumb.DragStartedEvent, new DragStartedEventHandler( avm.EqVm.Thumb_DragStarted ) );
			this.EqualizerGain.AddHandler( Thumb.DragDeltaEvent, new DragDeltaEventHandler( avm.EqVm.Thumb_DragDelta ) );
			this.EqualizerGain.AddHandler( Thumb.DragCompletedEvent, new DragCompletedEventHandler( avm.EqVm.Thumb_DragCompleted ) );
		}
		
		private void TextBox_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			UpDown ud = sender as UpDown;
			TextBox txb = sender as TextBox;
			BindingExpression be = null;
			// Return pushes the typed text to the source at once instead of waiting for the
			// binding's usual update trigger.
			if( e.Key == Key.Return )
			{
				// For an UpDown, the binding sits on its inner TextBox.
				if( ud != null )
					be = ud.TextBox.GetBindingExpression( TextBox.TextProperty );
				if( txb != null )
					be = txb.GetBindingExpression( TextBox.TextProperty );

				if( be != null )
					be.UpdateSource();
			}
		}

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{

		}

		private void TextBox_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			( sender as TextBox ).SelectAll();
		}

		#endregion
	}
}
