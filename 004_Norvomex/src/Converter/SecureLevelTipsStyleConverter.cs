using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norvomex.Foundation.Helper;

namespace Norvomex.Converter
{
    /// <summary>
    /// 安全等级提示 => 样式          转换器
    /// </summary>
    public class SecureLevelTipsStyleConverter : IMultiValueConverter
    {
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The default style, returned whenever the inputs are missing, malformed or an unknown
            // level.
            var result =
                Application.Current.Resources["CommonDetailTextBlockStyle"] as
                Style;
            // Expects exactly two values: an invalid flag (bool) and a PasswordStrengthLevel.
            if ((values == null) ||
                (values.Length != 2) ||
                !(values[0] is bool) ||
                !(values[1] is PasswordStrengthLevel))
            {
                return result;
            }
            // When the first value is true, the invalid style is used and the strength level is
            // ignored.
            if ((bool)values[0])
            {
                result =
                    Application.Current.Resources["InvalidPasswordLevelTipsTextBlockStyle"] as
                    Style;
            }
            else
            {
                switch ((PasswordStrengthLevel)values[1])
                {
                    case PasswordStrengthLevel.Weak:
                        result =
                            Application.Current.Resources["WeakPasswordLevelTipsTextBlockStyle"] as
                            Style;
                        break;
                    case PasswordStrengthLevel.Medium:
                        result =
                            Application.Current.Resources["MediumPasswordLevelTipsTextBlockStyle"] as
                            Style;
                        break;
                    case PasswordStrengthLevel.Strong:
                        result =
                            Application.Current.Resources["StrongPasswordLevelTipsTextBlockStyle"] as
                            Style;
                        break;
                    // Levels not listed here fall back to the default style.
                    default:
                        result =
                            Application.Current.Resources["CommonDetailTextBlockStyle"] as
                            Style;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetTypes">
        /// The target types.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
