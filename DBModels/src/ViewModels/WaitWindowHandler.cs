/*
 * Shows a WaitWindow on its own STA thread with its own dispatcher loop, so the window stays
 * responsive while the caller is busy. Start creates the thread and the window, and Stop asks the
 * window's dispatcher to close it. The Closed handler then shuts that dispatcher down, which ends
 * Dispatcher.Run so the thread exits, and it clears both fields.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media;

namespace DBModels.ViewModels
{
    public class WaitWindowHandler
    {
        Thread StatusThread;
        Views.WaitWindow popup;
		string wndTitle = "";
		string wndContent = "";
		Color wndBackground = Colors.Transparent;

		public WaitWindowHandler (string wndTitle, string wndContent, Color wndBackground) { 
			this.wndTitle = wndTitle;
			this.wndContent = wndContent;
			this.wndBackground = wndBackground;
		}

        // Call from other thread to start statusWindow.
        public void Start()
        {
            StatusThread = new Thread (
				() => {
		            try {
		                popup = new Views.WaitWindow();
		                popup.Title = wndTitle;
		                popup.Background = new SolidColorBrush(this.wndBackground);
						popup.lblContent.Content = wndContent;
		                popup.Show();
		                popup.Closed += (lsender, le) => {
		                    popup.Dispatcher.InvokeShutdown();
		                    popup = null;
		                    StatusThread = null;
		                };
		                // Blocks this thread, pumping the window's messages until InvokeShutdown
		                // runs from the Closed handler.
		                System.Windows.Threading.Dispatcher.Run();
		            }
		            catch (Exception e) {
		                System.Windows.MessageBox.Show (e.Message + "\r\n" + e.StackTrace);
		            }
        		}
			);
            // WPF windows need a single-threaded apartment.
            StatusThread.SetApartmentState(ApartmentState.STA);
            StatusThread.Priority = ThreadPriority.Normal;
            StatusThread.Start();
        }

        // Call from other thread to stop statusWindow.
        public void Stop()
        {
			// popup is assigned on the new thread. A Stop issued before that thread has created
			// the window finds null and does nothing.
			if (this.popup != null) {
				this.popup.Dispatcher.BeginInvoke(new Action(() => { this.popup.Close(); }));
			}
        }
    }
}
