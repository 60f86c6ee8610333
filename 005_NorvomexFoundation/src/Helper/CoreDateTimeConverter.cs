/*
 * Json.NET converter that writes DateTime values as milliseconds since the Unix epoch and reads
 * back either that number or a compact text form.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace Norvomex.Foundation.Helper
{
    internal class CoreDateTimeConverter : DateTimeConverterBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Text form accepted by ReadJson, parsed with the invariant culture; the fraction must
        /// have exactly six digits.
        /// </summary>
        internal const string DateTimeFormat = "yyyyMMddTHHmmss.ffffff";

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                // Integer tokens are taken as epoch milliseconds and come back with UTC kind.
                case JsonToken.Integer:
                    return ((long)reader.Value).MillisecondsToDateTime();
                case JsonToken.String:
                    return DateTime.ParseExact(reader.Value as String, DateTimeFormat, CultureInfo.InvariantCulture);
                // Null, float and every other token are logged and rejected.
                default:
                    Logger.Error("Unhandled type: Type: {0}", objectType);
                    throw new JsonSerializationException();

            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // ToUniversalTime treats an Unspecified kind as local time, and a value parsed from
            // the text form has that kind. Values that are not DateTime write nothing.
            if (value is DateTime)
            {
                var milliseconds = ((DateTime)value).DateTimeToMilliseconds();
                writer.WriteValue(milliseconds);
            }
        }
    }
}
