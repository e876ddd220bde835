/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
namespace DBModels.Views {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// AC26NMultiView
    /// </summary>
    public partial class AC26NMultiView : UserControl {
        
        public AC26NMultiView() {
            InitializeComponent();
        }
    }
}
