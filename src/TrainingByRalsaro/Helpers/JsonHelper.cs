/*
 * Thin wrappers around Newtonsoft.Json's JsonSerializer that convert between objects and strings,
 * with an option to treat dates as UTC.
 */
using System.IO;
using Newtonsoft.Json;

namespace TrainingByRalsaro.Helpers
{


    public static class JsonHelper
    {
        /// <summary>
        /// With useUtc set, deserialized DateTime values are converted to UTC; otherwise the
        /// serializer's default handling applies.
        /// </summary>
        public static T JsonDeserialize<T>(string input, bool useUtc = false)
        {
            JsonSerializer serializer = new JsonSerializer();
            if (useUtc)
            {
                serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            }
            using (StringReader stringReader = new StringReader(input))
            {
                var res = (T)serializer.Deserialize(stringReader, typeof(T));
                return res;
            }
        }
        public static string JsonSerialize(object input, bool useUtc = false)
        {
            JsonSerializer serializer = new JsonSerializer();
            if (useUtc)
            {
                serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                // Dates are written in Microsoft format, so the Unix epoch becomes "\/Date(0)\/"
                // instead of an ISO 8601 string.
                serializer.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                serializer.Serialize(stringWriter, input);
                return stringWriter.ToString();
            }
        }

    }
}
