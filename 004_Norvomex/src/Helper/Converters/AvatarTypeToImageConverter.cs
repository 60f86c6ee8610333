using System;
using System.Globalization;
using System.Windows.Data;
using Norvomex.Common.Type;

namespace Norvomex.Helper.Converters
{
    /// <summary>
    /// Turns an avatar into the pack URI of its image in this assembly
    /// (Assets/Images/Avatars/&lt;AVATAR&gt;.png).
    /// </summary>
    public class AvatarTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is AvatarType
                ? string.Format("pack://application:,,,/Norvomex;component/Assets/Images/Avatars/{0}.png", value)
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
