/*
 * Accepts text that parses as a number from −45 to 45 inclusive. For anything unparseable or out
 * of range it shows a message box and returns an invalid result.
 */
using System.Windows.Controls;
using System.Globalization;
using System;
using System.Windows;

namespace DBModels.Utils
{
    class FloatValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, 
           System.Globalization.CultureInfo cultureInfo)
        {
	
			double temp;
			string strErrorMessage = "";
			string strTitle = "Flybar Message";
			MessageBoxButton sbButton = MessageBoxButton.OK;

			try
			{
				string _value = (string)value;
				// Commas become points and parsing uses en-GB, so "12,5" and "12.5" both give 12.5
				// whatever the machine's culture.
				string str=_value.Replace(',','.');	
	
				CultureInfo cI = new CultureInfo("en-GB", false); // manual overriding
				temp = double.Parse(str, System.Globalization.NumberStyles.Float, cI.NumberFormat);
			}
			catch (FormatException)
			{
			    strErrorMessage = "Value is not a valid angle!";
                MessageBox.Show(strErrorMessage, strTitle, sbButton);
				return new ValidationResult(false, null);
			}

			// The bounds themselves, −45 and 45, still pass.
			if (temp > 45 || temp < -45)
            {
                strErrorMessage = "Invalid angle!" + "\n" + "The valid range is form -45° to 45°";
                MessageBox.Show(strErrorMessage, strTitle, sbButton);
                return new ValidationResult(false, null);
            }
            return new ValidationResult(true, null);
        }
    }
}
