/*
 * Defines a serializable base class with one data member, and a window whose code-behind sets the
 * window icon from the running App and exposes one command. The command is created on first read
 * of TestCommand and kept for later reads. The mouse and click handlers are wired from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorroVia.Commands;
using System.Runtime.Serialization;

namespace NorroVia
{
    [DataContract]
	public class TestBaseClass
    {
		/// <summary>
		/// DataMember puts this property into the data serialized for the DataContract type.
		/// </summary>
		[DataMember]
		public int BaseField { get; set; }

    }
	/// <summary>
	/// Interaktionslogik für TestWindow.xaml
	/// </summary>
	public partial class TestWindow : Window
	{
		DelegateCommand testCommand;
		/// <summary>
		/// The first get creates the DelegateCommand bound to TestExecuted and stores it in
		/// testCommand, so every binding that reads the property shares that one instance.
		/// </summary>
		public ICommand TestCommand {
			get
            {
				if(testCommand == null)
                {
					testCommand = new DelegateCommand(TestExecuted);
                }
				return testCommand;
            }
        }
		public TestWindow()
		{
			// InitializeComponent loads the XAML tree and connects the handlers below before the
			// icon is assigned.
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
		}

        void TestExecuted()
        {
        }

		private void TouchButton_Click(object sender, RoutedEventArgs e)
		{

		}

		private void TouchButton_MouseUp(object sender, MouseButtonEventArgs e)
		{

		}

		private void TouchButton_MouseDown(object sender, MouseButtonEventArgs e)
		{

		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Leaving Handled false lets the routed Click event keep bubbling to ancestor
			// elements.
			e.Handled = false;
		}

		private void Button_MouseDown(object sender, MouseButtonEventArgs e)
		{
            
		}

		private void Button_MouseUp(object sender, MouseButtonEventArgs e)
		{

		}

		private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{

		}

		private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{

		}
	}
}
