/*
 * Slider that adds bindable dependency properties: a unit string, an infinity flag, a sign flag, a
 * tick masking value and a thumb brush. No code in this class reads them. They hold values for
 * styles, templates or bindings, each with its own default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace NorroVia.UserControls
{
    public class MySlider : Slider
    {
        /// <summary>
        /// The registered name must match the CLR property name for XAML and bindings to find it;
        /// the default is an empty string.
        /// </summary>
        public static readonly DependencyProperty UMAProperty = DependencyProperty.Register("UMA", typeof(string), typeof(MySlider),
            new UIPropertyMetadata(""));

        public string UMA
        {
            get { return (string)GetValue(UMAProperty); }
            set { SetValue(UMAProperty, value); }
        }

        /// <summary>
        /// A flag stored for templates or bindings to read; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty InfinityProperty = DependencyProperty.Register("Infinity", typeof(bool), typeof(MySlider),
            new UIPropertyMetadata(false));

        public bool Infinity
        {
            get { return (bool)GetValue(InfinityProperty); }
            set { SetValue(InfinityProperty, value); }
        }

        /// <summary>
        /// Defaults to true, unlike the other flags here.
        /// </summary>
        public static readonly DependencyProperty ShowSignProperty = DependencyProperty.Register("ShowSign", typeof(bool), typeof(MySlider),new UIPropertyMetadata(true));

        public bool ShowSign
        {
            get { return (bool)GetValue(ShowSignProperty); }
            set { SetValue(ShowSignProperty, value); }
        }

        /// <summary>
        /// The default is written 0.0 because metadata for a double property must get a double; an
        /// integer 0 would throw at registration.
        /// </summary>
        public static readonly DependencyProperty TickMaskingValueProperty = DependencyProperty.Register("TickMaskingValue", typeof(double), typeof(MySlider),
            new UIPropertyMetadata(0.0));

        public double TickMaskingValue
        {
            get { return (double)GetValue(TickMaskingValueProperty); }
            set { SetValue(TickMaskingValueProperty, value); }
        }

        /// <summary>
        /// The default is the shared DarkGray brush from Brushes, used until a style or caller sets
        /// another.
        /// </summary>
        public static readonly DependencyProperty ThumbBackgroundProperty = DependencyProperty.Register("ThumbBackground", typeof(Brush), typeof(MySlider), new PropertyMetadata(Brushes.DarkGray));

        public Brush ThumbBackground
        {
            get { return (Brush)GetValue(ThumbBackgroundProperty); }
            set { SetValue(ThumbBackgroundProperty, value); }
        }
    }
}
