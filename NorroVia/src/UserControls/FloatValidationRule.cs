using System.Globalization;
using System.Windows.Controls;

namespace NorroVia.UserControls
{
    /// <summary>
    /// The text of an UpDown must be a number; a comma is read as the decimal point, as
    /// FormatNumberConverter does. The range is the control's MinValue and MaxValue.
    /// </summary>
    public class FloatValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double d;
            string str = ((string)value).Replace(',', '.');
            if (!double.TryParse(str, NumberStyles.Float, new CultureInfo("en-GB", false).NumberFormat, out d))
                return new ValidationResult(false, "Value is not a valid number");
            return ValidationResult.ValidResult;
        }
    }
}
