/*
 * Window showing frame-rate figures: its button tells the SynopticViewModel data context to reset
 * the count, and it exposes the WPF rendering tier.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorroVia.ViewModels;


namespace NorroVia.Views
{
    /// <summary>
    /// Interaktionslogik für FPSView.xaml
    /// </summary>
    public partial class FPSView : Window
    {
        public FPSView()
        {
            this.InitializeComponent();
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SynopticViewModel).FPSReset();
        }

        /// <summary>
        /// Tier keeps the level in its high word, so a value of 0x00020000 shifted right by 16
        /// gives tier 2.
        /// </summary>
        public int RenderingTier { get { return (RenderCapability.Tier >> 16); } }

    }
}
