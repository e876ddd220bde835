/*
 * Builds one camera preset tile: after InitializeComponent creates the recall, save and edit
 * buttons, the constructor styles, sizes and labels them in code and places save and edit into
 * single grid cells.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for CameraPresetItemView.xaml
    /// </summary>
    public partial class CameraPresetItemView : UserControl
    {
        public CameraPresetItemView()
        {
            InitializeComponent();
            // SetResourceReference looks the style up by key at run time, so it resolves from
            // whatever resources are in scope and follows later changes to them.
            recallButton.SetResourceReference(FrameworkElement.StyleProperty, "StyleButtonCommand");
            recallButton.Width = 68;
            recallButton.Height = 48;
            recallButton.ToolTip = "Recalls preset";
            saveButton.SetValue(Grid.RowSpanProperty, 1);
            saveButton.Margin = new System.Windows.Thickness(1);
            saveButton.SetResourceReference(FrameworkElement.StyleProperty, "StyleButtonCommand");
            saveButton.Width = 68;
            saveButton.Height = 24;
            saveButton.ToolTip = "Saves preset";

            // Edit goes in row 1, column 1; the 48-high recall button is as tall as two of these
            // 24-high buttons.
            editButton.SetValue(Grid.RowProperty, 1);
            editButton.SetValue(Grid.RowSpanProperty, 1);
            editButton.SetValue(Grid.ColumnProperty, 1);
            editButton.Margin = new System.Windows.Thickness(1);
            editButton.Width = 68;
            editButton.Height = 24;
            editButton.Content = "Edit...";
            editButton.SetResourceReference(FrameworkElement.StyleProperty, "StyleButtonCommand");
            editButton.ToolTip = "Edits preset name";
        }
    }
}
