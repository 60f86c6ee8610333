using System.Linq;

namespace Norvomex.Foundation.Helper
{
    /// <summary>
    /// How hard a pairing password is to guess.
    /// </summary>
    public enum PasswordStrengthLevel
    {
        Weak,
        Medium,
        Strong
    }

    /// <summary>
    /// Checks the secure-pairing password the client asks for: 8 to 16 letters and digits.
    /// </summary>
    public static class PasswordValidition
    {
        public static bool IsValid(string password)
        {
            return password != null && CheckPasswordHelper.IsValidPassword(password);
        }

        /// <summary>
        /// By the kinds of characters used (digits, lower case, upper case): one kind is weak,
        /// two are medium, all three are strong.
        /// </summary>
        public static PasswordStrengthLevel GetStrengthLevel(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordStrengthLevel.Weak;
            }
            int kinds = (password.Any(char.IsDigit) ? 1 : 0)
                + (password.Any(char.IsLower) ? 1 : 0)
                + (password.Any(char.IsUpper) ? 1 : 0);
            return kinds >= 3 ? PasswordStrengthLevel.Strong : kinds == 2 ? PasswordStrengthLevel.Medium : PasswordStrengthLevel.Weak;
        }
    }
}
