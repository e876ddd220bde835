/*
 * Dialog with a close button and a hyperlink whose address is opened by the shell's default
 * handler.
 */
using System.Windows;
using System.Windows.Navigation;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for BugReporting.xaml
/// </summary>
public partial class BugReporting : Window
{
    public BugReporting()
    {
        InitializeComponent();
    }
    private void button1_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute must be true for a URL to open in the default browser; without it
        // Process.Start treats the address as an executable.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });

    }
}
}
