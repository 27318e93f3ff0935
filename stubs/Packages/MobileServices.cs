// Stands in for Microsoft.WindowsAzure.MobileServices (Azure Mobile Apps client): its exception and two JSON converters.
using System;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; private set; }

        public HttpResponseMessage Response { get; private set; }
    }

    // Dates are written as ISO 8601 in UTC and read back as local time.
    public class MobileServiceIsoDateTimeConverter : IsoDateTimeConverter
    {
        public MobileServiceIsoDateTimeConverter()
        {
            Culture = CultureInfo.InvariantCulture;
            DateTimeStyles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = base.ReadJson(reader, objectType, existingValue, serializer);
            return value is DateTime d ? d.ToLocalTime() : value;
        }
    }

    // Refuses integers past 2^53 on write: a JSON reader holding numbers as doubles would not carry them exactly.
    public class MobileServicePrecisionCheckConverter : JsonConverter
    {
        private const long MaxExact = 0x20000000000000;

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) =>
            objectType == typeof(long) || objectType == typeof(ulong) || objectType == typeof(long?) || objectType == typeof(ulong?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var d = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if (d > MaxExact || d < -MaxExact)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "The value {0} is outside the range a JSON number carries exactly.", value));
            writer.WriteValue(value);
        }
    }
}
