/*
 * An indicator ellipse that takes its fill from a short Value. The value picks one of four brushes
 * looked up from resources in the constructor. Any value outside that list falls back to the first
 * brush. The colour is applied in the constructor and again whenever Value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorroVia.UserControls
{
    /// <summary>
    /// Logique d'interaction pour GenericLedView.xaml
    /// </summary>
    public partial class GenericLedView : UserControl
    {
        public GenericLedView()
        {
            InitializeComponent();
            // Insertion order fixes the index mapping: 0 LedRed, 1 LedOff, 2 LedYellow, 3
            // LedGreen. TryFindResource returns null for a missing key, and that null is stored at
            // its index.
            this.brushes.Add(this.TryFindResource("LedRed") as Brush);
            this.brushes.Add(this.TryFindResource("LedOff") as Brush);
            this.brushes.Add(this.TryFindResource("LedYellow") as Brush);
            this.brushes.Add(this.TryFindResource("LedGreen") as Brush);
            // Needed because the default value 0 never triggers the change callback, so without
            // this call the ellipse would have no fill at start.
            this.UpdateColor();
        }

        public static readonly DependencyProperty TextProperty =
                                                    DependencyProperty.Register("Text",
                                                    typeof(string),
                                                    typeof(GenericLedView),
                                                    new UIPropertyMetadata(null));

        /// <summary>
        /// A field initializer runs before the constructor body, so the list exists when the
        /// brushes are added.
        /// </summary>
        private List<Brush> brushes = new List<Brush>();

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public void UpdateColor()
        {
            // Example: Value 2 selects LedYellow, while Value 7 or -1 falls outside 0..3 and uses
            // brushes[0], LedRed.
            if (this.Value >= 0 && this.Value < this.brushes.Count)
                this.ellipse.Fill = this.brushes[this.Value];
            else
                this.ellipse.Fill = this.brushes[0];
        }

        public static readonly DependencyProperty ValueProperty =
                                            DependencyProperty.Register("Value",
                                            typeof(short),
                                            typeof(GenericLedView),
                                            new UIPropertyMetadata((short)0, OnValuePropertyChanged));

        public short Value
        {
            set { SetValue(ValueProperty, value);}
            get { return (short)GetValue(ValueProperty); }
        }

        /// <summary>
        /// Runs on every change of Value, including changes made by bindings that bypass the CLR
        /// setter.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject source,
                                                   DependencyPropertyChangedEventArgs e)
        {
            GenericLedView led = (GenericLedView)source;
            led.UpdateColor();
        }
    }
}
