/*
 * Accepts text of exactly three colon-separated hexadecimal groups, each within 00–FF: "0A:1b:FF"
 * passes, while "0A:1B" fails the count and "0A::FF" fails parsing the empty group.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace NorroVia.Utils
{
    class MacValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            byte cv = 0;
            string[] s;
            int res = 0;


            try
            {
                s = value.ToString().Split(':');
                foreach (string c in s)
                {
                    res = int.Parse(c, System.Globalization.NumberStyles.HexNumber);
                    if (res < 0x00 || res > 0xff) return new ValidationResult(false, "Value is not a valid address");
                    cv++;
                }
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid address");
            }

            // cv counts the groups that parsed, so more than three also fail, e.g. "01:02:03:04".
            if (cv != 3) return new ValidationResult(false, "Value is not a valid address");

            return ValidationResult.ValidResult;
        }
    }
}
