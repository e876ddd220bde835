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
        /// The common crossover, delay and phase presets of a selection of subs.
        /// </summary>
        public DBSubSynopticObjectMultiView()
        {
            InitializeComponent();
        }
    }
}
