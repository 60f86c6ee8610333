/*
 * Builds the status text for the phone page from binding status, device status and phone name. A
 * bound phone shows a connected or offline message that includes its name. Any other binding
 * status shows the invitation to connect. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norvomex.Foundation.Core;

namespace Norvomex.Converter
{
    public sealed class MyPhoneShowSatusStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset or unexpected values yield no value so the binding falls back; values must hold binding status,
            // device status and name in that order.
            if (!(values[0] is CoreMyPhoneBindingStatus) || !(values[1] is CoreDeviceStatus))
            {
                return DependencyProperty.UnsetValue;
            }
            var status = (CoreMyPhoneBindingStatus)values[0];
            var isOnline = (CoreDeviceStatus)values[1];
            // If the third value is not a string, name is null and the formatted text shows no
            // name.
            var name = values[2] as string;
            // This default is kept for every status other than Binded, whatever the device status.
            var showText = Resource.Text.MyPhonePage.ConnectToMyPhone;

            if (status == CoreMyPhoneBindingStatus.Binded)
            {
                // For example, Binded with Connected uses the MyPhone format, and Binded with any
                // other device status uses the MyPhoneOffline format.
                if (isOnline == CoreDeviceStatus.Connected)
                {
                    showText = string.Format(Resource.Text.MyPhonePage.MyPhone, name);
                }
                else
                {
                    showText = string.Format(Resource.Text.MyPhonePage.MyPhoneOffline, name);
                }
            }

            return showText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
