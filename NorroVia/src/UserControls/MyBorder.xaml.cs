/*
 * Border that raises MyGrid's bubbling z-index routed event with an integer payload, so an
 * enclosing MyGrid's ZindexChange handlers receive the index.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.UserControls
{
    public class MyBorder : Border
    {
        public static readonly RoutedEvent ZindexEvent =
    EventManager.RegisterRoutedEvent("ZindexEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyBorder));

        public event RoutedEventHandler ZindexChange
        {
            add { AddHandler(ZindexEvent, value); }
            remove { RemoveHandler(ZindexEvent, value); }
        }
        /// <summary>
        /// Builds MyGrid's argument type around MyGrid.ZindexEvent, not this class's own
        /// ZindexEvent, and raises it from this border so it bubbles upward.
        /// </summary>
        public void RaiseZindexEvent(int index)
        {
            MyGrid.RoutedEventArgsGrid args = new MyGrid.RoutedEventArgsGrid(MyGrid.ZindexEvent, index);
            RaiseEvent(args);
        }
     }
}
