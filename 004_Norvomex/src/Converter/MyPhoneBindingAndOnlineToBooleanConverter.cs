/*
 * Combines phone binding status and device connection status into one flag that is true only when
 * the phone is bound and currently connected. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Norvomex.Foundation.Core;

namespace Norvomex.Converter
{
    public sealed class MyPhoneBindingAndOnlineToBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects at least two values; a value of the wrong type, including null or an unset
            // binding value, yields false instead of throwing.
            if (!(values[0] is CoreMyPhoneBindingStatus) || values[0] == null)
            {
                return false;
            }
            if (!(values[1] is CoreDeviceStatus) || values[1] == null)
            {
                return false;
            }
            var bindingStatus = (CoreMyPhoneBindingStatus)values[0];
            var isOnline = (CoreDeviceStatus)values[1];
            var retVal = false;
            // For example, Binded with Connected gives true, while Binded with any other device
            // status gives false.
            if (bindingStatus == CoreMyPhoneBindingStatus.Binded && isOnline == CoreDeviceStatus.Connected)
            {
                retVal = true;
            }
            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
