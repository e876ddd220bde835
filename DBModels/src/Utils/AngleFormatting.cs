/*
 * Converts a boxed short holding tenths into a float snapped to a step. Formatting rounds to the
 * nearest half: 123 → 12.5, 128 → 13, −123 → −12.5, 122 → 12. Formatting01 only snaps fractions up
 * to 0.1; larger ones pass through unchanged, e.g. 125 → 12.5. The argument must be a boxed short,
 * and zero returns 0.
 */
namespace DBModels.Utils {
	using System;
	using System.Windows.Controls;
	using System.IO.Ports;

	static class AngleFormatting {

		public static float Formatting (object value) {
			float degVal = 0;
			float temp = 0;
			if ((short)value != 0) {
				degVal = (float)((short)value) / 10f;
				// Integer division truncates toward zero, so temp is the fractional part with the
				// input's sign. Abs lets one set of bands serve both signs.
				temp = degVal - ((short)value) / 10;
				temp = Math.Abs (temp);
				if (temp >= 0f && temp <= 0.25f)
					degVal = (short)degVal;
				else if (temp > 0.25f && temp <= 0.75f) {
					if (degVal >= 0f) 
						degVal = (short)degVal + 0.5f;
					else 
						degVal = (short)degVal - 0.5f;
				}
				else if (temp > 0.75f && temp <= 1.0f) {
					if (degVal >= 0f) 
						degVal = (short)degVal + 1.0f;
					else  
						degVal = (short)degVal - 1.0f;
				}
			}
			return degVal;
		}

		public static float Formatting01 (object value) {
			float degVal = 0;
			float temp = 0;
			if ((short)value != 0) {
				degVal = (float)((short)value) / 10f;
				temp = degVal - ((short)value) / 10;
				temp = Math.Abs (temp);
				if (temp >= 0f && temp <= 0.025f)
					degVal = (short)degVal;
				else if (temp > 0.025f && temp <= 0.075f) {
					if (degVal >= 0f)
						degVal = (short)degVal + 0.1f;
					else
						degVal = (short)degVal - 0.1f;
				}
				else if (temp > 0.075f && temp <= 0.1f) {
					if (degVal >= 0f)
						degVal = (short)degVal + 0.1f;
					else
						degVal = (short)degVal - 0.1f;
				}
			}
			return degVal;
		}
	}
}
