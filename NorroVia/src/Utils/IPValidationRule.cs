/*
 * WPF validation rule: text passes when IPAddress.Parse accepts it, and the FormatException thrown
 * for bad text becomes a failed result with a message.
 */
using System;
using System.Net;
using System.Globalization;
using System.Windows.Controls;

namespace NorroVia.Utils
{
    class IPValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                IPAddress.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid address");
            }
            return ValidationResult.ValidResult;
        }
    }
}
