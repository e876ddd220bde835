/*
 * Validates a Solo toggle. When it is switched on and the SoloSendConfirm option is set, the user
 * is asked to confirm; the answer is stored in App.Confirm, and a No makes the binding invalid.
 * Switching off, or having the option unset, passes with Confirm set to true.
 */
using System.Windows.Controls;
using System.Globalization;
using NorroVia.ViewModels;
using System.Windows;

namespace NorroVia.Utils
{
    public class SoloValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The cast throws unless the bound value is a boolean.
            bool val = (bool)value;
            if (val && (Application.Current as App).Option.SoloSendConfirm)
            {
                if ((MessageBox.Show("Confirm the sending of the Solo command?", (Application.Current as App).svm.AppNameByVersion(),MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No))
                {
                    (Application.Current as App).Confirm = false;
                    return new ValidationResult(false, "Solo not choosen");
                }
            }
            (Application.Current as App).Confirm = true;
            return ValidationResult.ValidResult;
        }
    }
}
