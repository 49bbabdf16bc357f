using Newtonsoft.Json;

namespace FenneTor
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Empty or null text gives a new T, so a missing resource reads as an empty model.
        /// </summary>
        public static T ConvertJsonStringToModel<T>(this string json) where T : new()
        {
            if (string.IsNullOrEmpty(json))
            {
                return new T();
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Deep copy through a JSON round trip; only public settable members are copied.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
