/*
 * Overrides the Ticks-collection case of CustomTickBar. Labels are placed by their order in the
 * collection at an even spacing, not by their values. The spacing is one TickFrequency step in
 * pixels, and labels are clamped at the bottom edge. Once the bottom is reached with Infinity set,
 * the remaining labels read "-inf". When Ticks is null or empty, this override draws nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NorroVia.UserControls
{
    public class CustomTickBar2 : CustomTickBar
	{
		protected override void OnRender(DrawingContext dc)
		{
			Boolean reachedBottom = false;
			double range = Maximum - Minimum;
			// For example, height 100, range 10 and frequency 2 give a spacing of 20 pixels
			// between consecutive labels.
			double spaceing = (this.ActualHeight / range) * TickFrequency;
			if (Ticks != null && Ticks.Count > 0)
			{
				FormattedText formattedText = null;

				double loc = -5 + Offset;
				foreach (double d in Ticks)
				{
					String preText = "";
                    if (ShowSign)
                    {
                        if (d + TickMaskingValue > 0)
                            preText = "+";
                        else
                            preText = "";
                    }

					// reachedBottom is set after a label is drawn, so the first "-inf" is the
					// label after the clamp. With spacing 40 and height 100, labels fall at -5, 35
					// and 75, then at 95 as "-inf".
					if (Infinity && reachedBottom)
					{
						// The "-inf" text ignores ShowSign and UMA.
						formattedText = new FormattedText("-inf",
							 System.Globalization.CultureInfo.CurrentUICulture,
							 FlowDirection.LeftToRight,
							 new Typeface("Verdana"),
							 8.0,
							 this.Fill);
					}
					else
					{
						formattedText = new FormattedText(preText +(d + TickMaskingValue).ToString() + UMA,
							 System.Globalization.CultureInfo.CurrentUICulture,
							 FlowDirection.LeftToRight,
							 new Typeface("Verdana"),
							 8.0,
							 this.Fill);
					}
					dc.DrawText(formattedText, new Point(0, loc));
					loc += spaceing;
					// Clamping keeps every later label at the bottom edge, so they all overlap
					// there.
					if (loc > this.ActualHeight - 5 + Offset)
					{
						loc = this.ActualHeight - 5 + Offset;
						reachedBottom = true;
					}
				}
			}
		}
	}
}
