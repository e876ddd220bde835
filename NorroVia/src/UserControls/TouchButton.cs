/*
 * Makes a button fire its click on touch release. Touch-down captures the touch device, and
 * touch-up invokes the button through its automation peer only when the finger lifts inside the
 * button's bounds, then releases the capture. Stylus system gestures are marked handled.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;

namespace NorroVia.UserControls
{
    public class TouchButton : Button
    {

        public TouchButton()
        {
            this.TouchDown += new EventHandler<TouchEventArgs>(TouchButton_TouchDown);
            this.TouchUp += new EventHandler<TouchEventArgs>(TouchButton_TouchUp);
            this.StylusSystemGesture += new StylusSystemGestureEventHandler(TouchButton_StylusSystemGesture);
            this.IsManipulationEnabled = true;
        }

        void TouchButton_StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            e.Handled = true;
        }

        void TouchButton_TouchUp(object sender, TouchEventArgs e)
        {
            FrameworkElement fwe = sender as FrameworkElement;
            if (fwe == null)
                return;

            TouchPoint tp = e.GetTouchPoint(fwe);
            Rect buttonBounds = new Rect(new Point(0, 0), fwe.RenderSize);
            // The position is in the element's own coordinates, so the bounds start at the origin;
            // with a RenderSize of 100x40, a lift at (120, 10) lies outside and nothing is
            // invoked.
            if (buttonBounds.Contains(tp.Position))
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(this);
                IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                provider.Invoke();
            }

            fwe.ReleaseTouchCapture(e.TouchDevice);
            e.Handled = false;
        }

        void TouchButton_TouchDown(object sender, TouchEventArgs e)
        {
            FrameworkElement fwe = sender as FrameworkElement;
            if (fwe == null)
                return;

            // Capturing makes the matching TouchUp come back here even if the finger slides off
            // the button.
            fwe.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }
    }
}
