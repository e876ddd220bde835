/*
 * Subclass of WorkspaceObjectView that only points the default style key at its own type, so the
 * theme can give it a separate template.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
    public class DefaultSynopticObjectView : WorkspaceObjectView
    {
        static DefaultSynopticObjectView ()
        {
            DefaultStyleKeyProperty.OverrideMetadata (typeof (DefaultSynopticObjectView), new
                FrameworkPropertyMetadata (typeof (DefaultSynopticObjectView)));
        }
    }
}
