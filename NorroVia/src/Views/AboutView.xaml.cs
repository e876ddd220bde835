/*
 * Shows the About window with a slideshow that cross-fades two stacked images. A DispatcherTimer
 * started on load ticks every 100 ms into ChangePhoto. After a five-second hold, each tick moves
 * 0.01 opacity from one image to the other, about ten seconds per fade, then loads the next .jpg
 * into the image that just became invisible. The parity of cur decides which image fades out, and
 * a mouse click skips the hold and completes the current fade at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Reflection;
using System.IO;
using System.Windows.Threading;

namespace NorroVia.Views
{
    public partial class AboutView : Window
    {
        /// <summary>
        /// Counts finished fades: its parity picks the fading direction, and cur modulo the photo
        /// count picks the next file.
        /// </summary>
        int cur = 0;
        DispatcherTimer dispatcherTimer; 
        /// <summary>
        /// End of the current hold; ChangePhoto does nothing until this time passes.
        /// </summary>
        DateTime start;
        public AboutView()
        {
            InitializeComponent();

            this.Icon = (Application.Current as App).svm.AppIconByVersion();
        }
        string[] photos = null;
        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void ChangePhoto(object sender, EventArgs e)
        {
            if (DateTime.Now > start)
            {
                if (cur % 2 == 0)
                {
                    if (m_image.Opacity > 0.01)
                    {
                        m_image.Opacity -= 0.01;
                        m_image1.Opacity += 0.01;
                    }
                    else
                    {
                        m_image.Opacity = 0;
                        m_image1.Opacity = 1;
                        start = DateTime.Now.AddSeconds(5);
                        if (photos != null && photos.Count() > 0)
                        {
                            // Trace with three photos: cur 0 loads photos[0] into m_image while
                            // m_image1 is shown, cur 1 loads photos[1] into m_image1, and cur 3
                            // wraps back to photos[0].
                            int si = (cur) % photos.Count();
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.UriSource = new Uri(photos[si]);
                            bi.EndInit();

                            m_image.Stretch = Stretch.Uniform;
                            m_image.Source = bi;

                        }

                        cur++;
                    }
                }
                else
                {
                    if (m_image1.Opacity > 0.01)
                    {
                        m_image1.Opacity -= 0.01;
                        m_image.Opacity += 0.01;
                    }
                    else
                    {
                        m_image1.Opacity = 0;
                        m_image.Opacity = 1;
                        start = DateTime.Now.AddSeconds(5);
                        if (photos != null && photos.Count() > 0)
                        {
                            int si = (cur) % photos.Count();
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.UriSource = new Uri(photos[si]);
                            bi.EndInit();

                            m_image1.Stretch = Stretch.Uniform;
                            m_image1.Source = bi;
                        }
                        cur++;
                    }
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            // Owner is dereferenced here, so the window has to be shown with an owner set.
            Owner.Activate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\SlideShow";
            if (Directory.Exists(sDir))
            {
                // Only .jpg files in a SlideShow folder next to the executable. Without the
                // folder, photos stays null and the two images keep fading with no new photos.
                photos = System.IO.Directory.GetFiles(sDir, "*.jpg");
            }
            cur = 0;
            start = DateTime.Now.AddSeconds(5);
            // Stops a timer left from an earlier Loaded event so it does not keep ticking
            // alongside the new one.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(ChangePhoto);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Start();
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // MinValue ends the hold. Zeroing the image now fading out lets ChangePhoto take its
            // completion branch at once, which shows the other image fully, loads the next photo
            // and starts a new five-second hold.
            start = DateTime.MinValue;
            if (cur % 2 == 0)
                m_image.Opacity = 0;
            else
                m_image1.Opacity = 0;
            ChangePhoto(null, null);
        }
    }
}
