/*
 * Replaces TickBar's default tick marks with text labels that run down the control's height, from
 * Maximum at the top to Minimum at the bottom. When the Ticks collection has entries, each value
 * inside the range is placed in proportion to its position between Maximum and Minimum. Otherwise
 * it steps down from Maximum by TickFrequency, adding one fixed spacing per step. If the last step
 * falls clearly short of Minimum, it adds a bottom label. Each label shows the value plus
 * TickMaskingValue, an optional "+" sign and the UMA suffix. With Infinity set, the Minimum label
 * becomes an infinity sign.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NorroVia.UserControls
{
	/// <summary>
	/// Based on a published tick bar sample and modified
	/// </summary>
	public class CustomTickBar : TickBar
	{
        /// <summary>
        /// unit of measure
        /// </summary>
		public string UMA {
			get {
				return (string)this.GetValue(UMAProperty);
			}
			set {
				this.SetValue(UMAProperty, value);
			}
		}
        /// <summary>
        /// infinity boolean
        /// </summary>
        public bool Infinity
        {
            get
            {
                return (bool)this.GetValue(InfProperty);
            }
            set
            {
                this.SetValue(InfProperty, value);
            }
        }
        /// <summary>
        /// boolean to toggle plus sign
        /// </summary>
        public bool ShowSign {
			get {
				return (bool)this.GetValue(ShowSignProperty);
			}
			set {
				this.SetValue(ShowSignProperty, value);
			}
		}
        /// <summary>
        /// Value to transpose/maks the tick
        /// </summary>
        public double TickMaskingValue
        {
            get
            {
                return (double)this.GetValue(TickMaskingValueProperty);
            }
            set
            {
                this.SetValue(TickMaskingValueProperty, value);
            }
        }

		/// <summary>
		/// Offset is a plain property rather than a dependency property. It shifts the top label,
		/// and the proportional labels, down by this many pixels.
		/// </summary>
		public int Offset { get; set; }

        /// <summary>
        /// overrides the Renderactions for Ticks
        /// </summary>
        /// <param name="dc"></param>
		protected override void OnRender(DrawingContext dc)
		{
			// range is used only by the stepping branch, to get the pixel spacing per
			// TickFrequency step.
			double range = Maximum - Minimum;

			if (Ticks != null && Ticks.Count > 0)
			{
				FormattedText formattedText = null;

				foreach (double d in Ticks)
				{
					// Ticks outside Minimum..Maximum are skipped, so they are never drawn off the
					// bar.
					if (d >= Minimum && d <= Maximum)
					{
						//Value of point
						double val = d - Maximum;

                        string preText = "";

                        if (ShowSign)//if boolean, then use plus sign
                        {
                            // Only a positive shown value gets "+". Zero gets no sign, and
                            // negative values keep the minus sign from ToString.
                            if (d + TickMaskingValue > 0)
                                preText = "+";
                            else
                                preText = "";
                        }

						double loc = -5 + Offset;
						// The fraction is 0 at Maximum and 1 at Minimum. For example, with Min 0,
						// Max 10, height 100 and d 4: val is -6, -6/-10 is 0.6, and loc is
						// -5+Offset+60.
						loc += val / (Minimum - Maximum) * this.ActualHeight;

						formattedText = new FormattedText(preText + (d + TickMaskingValue).ToString() + UMA,
							 System.Globalization.CultureInfo.CurrentUICulture,
							 FlowDirection.LeftToRight,
							 new Typeface("Verdana"),
							 8.0,
							 this.Fill);
						dc.DrawText(formattedText, new Point(0, loc));
					}
				}
                
			}
			else
			{

				FormattedText formattedText = null;
                string preText = "";

				double loc = 0;
				double lastTick = Maximum;

				// Values are produced top-down. For example, Max 10, Min 0 and frequency 2.5 give
				// 10, 7.5, 5, 2.5 and 0.
				for(double d = Maximum; d >= Minimum; d -= this.TickFrequency)
				{
                    // The infinity label replaces the Minimum label only when repeated subtraction
                    // lands exactly on Minimum.
                    if (d == Minimum && Infinity)
                    {
                        preText = "";
                        if (ShowSign)
                        {
                            preText = "-";
                        }
                        formattedText = new FormattedText(preText +"∞",
                            System.Globalization.CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Verdana"),
                            10.0,
                            this.Fill);
                        // Each step moves down by ActualHeight divided by the number of intervals.
                        // For example, height 100, range 10 and frequency 2.5 give 25 pixels.
                        loc += this.ActualHeight / (range / TickFrequency);
                    }
                    else
                    {
                        preText = "";
                        if (ShowSign)
                        {
                            if (d + TickMaskingValue > 0)
                                preText = "+";
                            else
                                preText = "";
                        }
                        formattedText = new FormattedText(preText +(d + TickMaskingValue).ToString() + UMA,
                             System.Globalization.CultureInfo.CurrentUICulture,
                             FlowDirection.LeftToRight,
                             new Typeface("Verdana"),
                             8.0,
                             this.Fill);
                        // The first label, at Maximum, is anchored at -5+Offset. Later labels are
                        // positioned relative to it.
                        if (Maximum == d)
                        {
                            loc = -5 + Offset;//First tick: increased
                        }
                        else
                        {
                            loc += this.ActualHeight / (range / TickFrequency);
                        }
                    }

					dc.DrawText(formattedText, new Point(0, loc));
					// lastTick records the lowest value drawn, for the remainder check below.
					lastTick = d;
				}

				// This adds a bottom label when the loop stopped more than a quarter step above
				// Minimum. For example, Max 10, Min 0 and frequency 3 stop at 1; since 1 is
				// greater than 0.75, a label for 0 is drawn.
				if (Math.Abs(lastTick - Minimum) > TickFrequency / 4)
				{
					double d = Minimum ;
                    preText = "";
                    if (ShowSign)
                    {
                        if (d + TickMaskingValue > 0)
                            preText = "+";
                        else
                            preText = "";
                    }
                    // The bottom label is pinned to ActualHeight-5 regardless of Offset.
                    loc = this.ActualHeight - 5;

                    if (Infinity)
                    {
                        preText = "";
                        if (ShowSign)
                        {
                            preText = "-";
                        }
                        formattedText = new FormattedText(preText + "∞",
                            System.Globalization.CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Verdana"),
                            10.0,
                            this.Fill);
                        dc.DrawText(formattedText, new Point(0, loc));
                    }
                    else
                    {
                        formattedText = new FormattedText(preText + (d + TickMaskingValue).ToString() + UMA,
                         System.Globalization.CultureInfo.CurrentUICulture,
                         FlowDirection.LeftToRight,
                         new Typeface("Verdana"),
                         8.0,
                         this.Fill);
                    }

					dc.DrawText(formattedText, new Point(0, loc));
				}
			}
		}

		/// <summary>
		/// UMA defaults to an empty string, so by default labels carry no unit suffix.
		/// </summary>
		public static readonly DependencyProperty UMAProperty =
			DependencyProperty.Register("UMA", typeof(string), typeof(CustomTickBar),
				new UIPropertyMetadata(""));

		public static readonly DependencyProperty InfProperty =
			DependencyProperty.Register("Infinity", typeof(bool), typeof(CustomTickBar),
				new UIPropertyMetadata(false));

		/// <summary>
		/// ShowSign defaults to true, so positive labels show "+" unless it is turned off.
		/// </summary>
		public static readonly DependencyProperty ShowSignProperty =
			DependencyProperty.Register("ShowSign", typeof(bool), typeof(CustomTickBar),
				new UIPropertyMetadata(true));

        /// <summary>
        /// TickMaskingValue defaults to 0, so by default labels show the raw tick values.
        /// </summary>
        public static readonly DependencyProperty TickMaskingValueProperty =
            DependencyProperty.Register("TickMaskingValue", typeof(double), typeof(CustomTickBar),
                new UIPropertyMetadata(0.0d));
	}
}
