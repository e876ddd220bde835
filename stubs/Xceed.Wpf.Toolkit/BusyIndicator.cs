// Stand-in for the WPF toolkit's BusyIndicator (xmlns http://schemas.xceed.com/wpf/xaml/toolkit):
// a content control that shows its content and, while IsBusy, its busy content over it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator));
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        public BusyIndicator()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var busy = new FrameworkElementFactory(typeof(ContentPresenter));
            busy.SetBinding(ContentPresenter.ContentProperty, new Binding("BusyContent") { RelativeSource = RelativeSource.TemplatedParent });
            // The busy content shows the moment IsBusy turns true, with no overlay or progress
            // bar, whereas the toolkit's control waits DisplayAfter before it shows its overlay,
            // busy content and progress bar.
            busy.SetBinding(VisibilityProperty, new Binding("IsBusy") { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            busy.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busy.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            grid.AppendChild(content);
            grid.AppendChild(busy);
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
    }
}
