/*
 * Validates a bandwidth typed into a bound control: the text must parse as a double and lie
 * between 0.05 and 10.0.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace NorroVia.Utils
{
    class BwValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double bw;

            // is a number?
            try
            {
                // Parsing uses the current culture, not the cultureInfo argument, so the decimal
                // separator follows the user's settings.
                bw = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid address");
            }

            // is on a valid range?
            if (bw < 0.05 || bw > 10.0)
            {
                return new ValidationResult(false, "Value out of bounds");
            }

            return ValidationResult.ValidResult;
        }
    }
}
