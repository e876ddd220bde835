using System.Windows;
using NorroVia.Models;

namespace NorroVia.Views
{
    /// <summary>
    /// Debug window showing the counters of a network (SubnetModel).
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        public SubnetModel Network
        {
            get { return DataContext as SubnetModel; }
            set { DataContext = value; }
        }
    }
}
