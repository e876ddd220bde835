/*
 * Grid that declares a bubbling routed event carrying an integer z-index. RaiseZindexEvent wraps
 * the number in RoutedEventArgsGrid and raises it from this grid, and child elements such as
 * MyBorder can raise the same event so it bubbles up to this grid's ZindexChange handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.UserControls
{
    public class MyGrid : Grid
    {

        /// <summary>
        /// Handler type given at registration; WPF invokes handlers through it, so they receive the
        /// typed arguments and can read zindex without casting.
        /// </summary>
        public delegate void ZindexChangedEventHandler(object sender, RoutedEventArgsGrid e);
        public static readonly RoutedEvent ZindexEvent =
    EventManager.RegisterRoutedEvent("ZindexEvent", RoutingStrategy.Bubble, typeof(ZindexChangedEventHandler), typeof(MyGrid));

        public event ZindexChangedEventHandler ZindexChange
        {
            add { AddHandler(ZindexEvent, value); }
            remove { RemoveHandler(ZindexEvent, value); }
        }
        public void RaiseZindexEvent(int zindex)
        {
            RoutedEventArgsGrid args = new RoutedEventArgsGrid(ZindexEvent, zindex);
            RaiseEvent(args);
        }

        /// <summary>
        /// Routed-event arguments with a settable integer z-index.
        /// </summary>
        public class RoutedEventArgsGrid : RoutedEventArgs
        {
            private int _zindex;

            public int zindex
            {
                get
                {
                    return _zindex;
                }
                set
                {
                    _zindex = value;
                }
            }

            /// <summary>
            /// Setting RoutedEvent here tells RaiseEvent which event to route; without it, raising
            /// these arguments throws.
            /// </summary>
            public RoutedEventArgsGrid(RoutedEvent routedEvent, int index)
            {
                RoutedEvent = routedEvent;
                zindex = index;
            }
        }
    }
}
