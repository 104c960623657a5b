using System.Windows.Controls;

namespace MelbeZa.Helper
{
    public class NotEmptyValidationRule : ValidationRule
    {
        /// <summary>
        /// Null is treated as empty. Whitespace-only input fails, with an empty message, so only
        /// the invalid state shows.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace((value ?? "").ToString()))
            {
                return new ValidationResult(false, "");
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }
}
