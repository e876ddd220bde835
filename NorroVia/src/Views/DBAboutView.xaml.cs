/*
 * Runs a slide show in the about box. On load, it collects the .jpg files from a SlideShow folder
 * next to the executable and starts a 100 ms timer. Each tick of that timer changes the picture
 * once its five-second wait has passed, and closing the window stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System.IO;
using System.Windows.Threading;
using System.Reflection;
using NorroVia.Models;
using static NorroVia.Models.GroupModel;
using System.ComponentModel;
using System.Windows.Interop;

namespace NorroVia.Views
{
    public partial class DBAboutView : Window
    {
        /// <summary>
        /// Index of the current picture in photos; Window_Loaded resets it to zero each time the box
        /// is loaded.
        /// </summary>
        int cur = 0;
        DispatcherTimer dispatcherTimer;
        DateTime start;
        /// <summary>
        /// Full paths of the pictures; stays null when the SlideShow folder is missing, which the
        /// tick treats as nothing to show.
        /// </summary>
        string[] photos;

        public DBAboutView()
        {
            InitializeComponent();
            this.Icon = ((App)Application.Current).svm.AppIconByVersion();

        }



        private void Window_Activated(object sender, EventArgs e)
        {
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ToString();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // dispatcherTimer is still null if the window closes before Window_Loaded has run.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\SlideShow";
            if (Directory.Exists(path))
            {
                photos = Directory.GetFiles(path, "*.jpg");
            }

            cur = 0;
            // The first picture appears five seconds after loading, not at once.
            start = DateTime.Now.AddSeconds(5);
            // Stopping any earlier timer keeps a second load from leaving two timers that both
            // advance cur.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            dispatcherTimer = new DispatcherTimer();
            // The short interval only polls start, so a picture changes at most about 100 ms after
            // its deadline.
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Start();

        }

        /// <summary>
        /// Once start has passed, shows the next picture and waits five seconds more; after the
        /// last picture the first comes again.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (photos == null || photos.Length == 0 || DateTime.Now < start)
                return;
            m_image.Background = new ImageBrush(new BitmapImage(new Uri(photos[cur])));
            // Wraps around: with three pictures, cur 2 becomes (2 + 1) % 3 = 0.
            cur = (cur + 1) % photos.Length;
            start = DateTime.Now.AddSeconds(5);
        }

    }
}
