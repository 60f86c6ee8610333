/*
 * WPF validation rules that pass or fail a bound password value, one by a fixed pattern and one by
 * a shared helper; neither returns error content, so the view gets only valid or invalid.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.View.Validation
{
    public class SoftAPPasswordValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Accepts only 8 to 16 ASCII letters or digits: "abc12345" passes, while "abc 1234" or
            // a 17-character string fails.
            var reg = new Regex(@"^[A-Za-z0-9]{8,16}$");
            return new ValidationResult(value != null && !string.IsNullOrEmpty(value.ToString()) &&
                                        reg.Match(value.ToString()).Success, null);
        }
    }

    public class TransferPasswordValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(value != null && Foundation.Helper.PasswordValidition.IsValid(value.ToString()), null);
        }
    }

}
