using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for AlgoObjListView.xaml
/// </summary>
public partial class AlgoObjListView : UserControl
{
    /// <summary>
    /// Only loads the XAML; this control adds no code-behind logic.
    /// </summary>
    public AlgoObjListView()
    {
        InitializeComponent();
    }
}
}
