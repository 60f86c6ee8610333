using System;
using System.Globalization;
using System.Windows.Data;

namespace Norvomex.Converter
{
    /// <summary>
    /// 转换器
    /// </summary>
    public sealed class PlayToProcessConverter : IMultiValueConverter
    {
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="values">
        /// The values.
        ///  values[0]:progress;
        ///  values[1]:transferSpeed;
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
            //values[0]:progress; values[1]:transferSpeed;

            if (!(values[0] is Int32) || values[0] == null)
            {
                // Progress must come as a boxed Int32 and speed as a boxed Int64; any other type
                // gives an empty string.
                return "";
            }

            if (!(values[1] is Int64) || values[1] == null)
            {
                return "";
            }
            // Progress is a 0–100 integer shown as a whole percent, e.g. 45 becomes "45 %" in the
            // current culture's format.
            var progressStr = ((Int32) values[0]/100.0).ToString("P0");
            var speedStr = TransferSpeedConvert((Int64) values[1]);
            return progressStr + ", " + speedStr;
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

        private string TransferSpeedConvert(Int64 speed)
        {
            if (speed <= 0)
            {
                // A zero or negative speed is shown as "0KB/S".
                return "0KB/S";
            }
            Double tempresult = speed/1024d;
            // 2 << 9 is 1024, so each unit is used below 1024 of itself, e.g. 1,572,864 bytes/s
            // gives 1536 KB, then "1.5MB/S".
            if (tempresult < (2 << 9))
            {
                if (tempresult < 0.1)
                {
                    // Any speed above zero but below 0.1 KB is shown as "0.1KB/S", so a moving
                    // transfer never reads as zero.
                    return "0.1KB/S";
                }
                return tempresult.ToString("F1") + "KB/S";
            }
            tempresult = tempresult/1024;
            if (tempresult < (2 << 9))
            {
                return tempresult.ToString("F1") + "MB/S";
            }
            tempresult = tempresult/1024;
            // GB is the largest unit; larger values just grow as numbers.
            return tempresult.ToString("F1") + "GB/S";
        }
    }
}
