/*
 * Maps a CoreAvatar value bound from the UI to a pack URI of an avatar image in the resource
 * assembly; one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Norvomex.Foundation.Core;

namespace Norvomex.Converter
{
	public class AvatarTypeToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string result = "/Norvomex.Resource;component/Image/Avatar/DefaultID.png";

			// Values from Male1 up to but not including Outperson use an image named after the
			// enum member, so Male1 gives ".../Avatar/Male1.png"; non-CoreAvatar input and other
			// members keep the default image.
			if (value is CoreAvatar && (CoreAvatar)value < CoreAvatar.Outperson && (CoreAvatar)value >= CoreAvatar.Male1)
			{
				result = string.Format("/Norvomex.Resource;component/Image/Avatar/{0}.png", (CoreAvatar)value);
			}
			else if (value is CoreAvatar && (CoreAvatar)value == CoreAvatar.More)
			{
				result = string.Format("/Norvomex.Resource;component/Image/Avatar/More.png");
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
