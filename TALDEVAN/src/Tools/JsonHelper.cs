/*
 * Wraps Newtonsoft.Json with TypeNameHandling.All, so type names are written into the JSON and
 * read back from it. Any exception is reported to App Center as a warning, and the caller gets a
 * default result instead. Clone chains the two methods as a round trip.
 */
using System;
using TALDEVAN.Managers;
using Newtonsoft.Json;

namespace TALDEVAN.Tools
{
    public static class JsonHelper
    {
        public static T DeserializeObjectSafe<T>(this string value)
        {
            try
            {
                var jss = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
                return JsonConvert.DeserializeObject<T>(value, jss);
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
                // This is null for reference types and the zero value for value types.
                return default(T);
            }
        }

        public static string SerializeObjectSafe<T>(this T objectToSerialize)
        {
            try
            {
                var jss = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
                return JsonConvert.SerializeObject(objectToSerialize, jss);
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
                return null;
            }
        }

        public static T Clone<T>(T objectToClone)
        {
            // If serialization fails, null is passed on and DeserializeObject throws. The catch
            // then returns default(T), so a failed clone yields default instead of an exception.
            return DeserializeObjectSafe<T>(SerializeObjectSafe<T>(objectToClone));
        }
    }
}
