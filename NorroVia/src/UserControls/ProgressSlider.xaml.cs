/*
 * Slider that adds bindable dependency properties for a second progress value, a threshold, a flag
 * and two brushes. The brushes default to green and red. No code in this class compares the
 * progress with the threshold or picks a brush. Any such choice is left to a template or binding
 * that reads these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace NorroVia.UserControls
{
    public class ProgressSlider : Slider
    {
        /// <summary>
        /// Stored apart from the slider's own Value, so the thumb position and the progress can
        /// differ.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(ProgressSlider), new UIPropertyMetadata(0.0));

        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }


        /// <summary>
        /// Like ProgressValue, its default is the double 0.0 because metadata for a double property
        /// needs a double; an integer literal would fail at registration.
        /// </summary>
        public static readonly DependencyProperty ProgressThresholdProperty = DependencyProperty.Register("ProgressThreshold", typeof(double), typeof(ProgressSlider), new UIPropertyMetadata(0.0));

        public double ProgressThreshold
        {
            get { return (double)GetValue(ProgressThresholdProperty); }
            set { SetValue(ProgressThresholdProperty, value); }
        }


        /// <summary>
        /// Only a stored flag; nothing here switches colors when it changes.
        /// </summary>
        public static readonly DependencyProperty ToneColorFlagProperty = DependencyProperty.Register("ToneColorFlag", typeof(bool), typeof(ProgressSlider), new PropertyMetadata(false));

        public bool ToneColorFlag
        {
            get { return (bool)GetValue(ToneColorFlagProperty); }
            set { SetValue(ToneColorFlagProperty, value); }
        }


        /// <summary>
        /// Default brush Green; ToneKOColor defaults to Red. Both are shared brushes from Brushes.
        /// </summary>
        public static readonly DependencyProperty ToneOkColorProperty = DependencyProperty.Register("ToneOkColor", typeof(Brush), typeof(ProgressSlider), new UIPropertyMetadata(Brushes.Green));

        public Brush ToneOkColor
        {
            get { return (Brush)GetValue(ToneOkColorProperty); }
            set { SetValue(ToneOkColorProperty, value); }
        }

        public static readonly DependencyProperty ToneKOColorProperty = DependencyProperty.Register("ToneKOColor", typeof(Brush), typeof(ProgressSlider), new UIPropertyMetadata(Brushes.Red));

        public Brush ToneKOColor
        {
            get { return (Brush)GetValue(ToneKOColorProperty); }
            set { SetValue(ToneKOColorProperty, value); }
        }
    }
}
