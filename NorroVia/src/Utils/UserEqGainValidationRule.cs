/*
 * Accepts a user EQ gain only when its text parses as a number in the current culture and lies
 * between 0.05 and 10 inclusive. Values such as 0.04 or 10.5 are rejected as out of bounds, and
 * text such as "abc" fails the parse.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Windows;
using NorroVia.Converters;

namespace NorroVia.Utils
{
    class UserEqGainValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double val = 0;
            try
            {
                val = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid address");
            }

            if ((val < 0.05) || (val > 10))
            {
                return new ValidationResult(false, "Value out of bounds");
            }
            return ValidationResult.ValidResult;
        }
    }
}
