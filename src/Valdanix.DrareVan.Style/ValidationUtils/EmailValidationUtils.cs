namespace Valdanix.DrareVan.Style.ValidationUtils
{
    using System.Text.RegularExpressions;

    public static class EmailValidationUtils
    {
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && _emailRegex.IsMatch(email.Trim());
        }
    }
}
