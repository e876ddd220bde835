using System.Windows;
using System.Windows.Controls;

using DBModels.ViewModels;
using NorroVia;

using NorroVia.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DBSubSynopticObjectMultiView.xaml
    /// </summary>
    public partial class DBSubSynopticObjectMultiView : UserControl
    {
        /// <summary>
        /// The XAML holds only an empty grid, so this view draws nothing itself.
        /// </summary>
        public DBSubSynopticObjectMultiView()
        {
            InitializeComponent();
        }
    }
}
