/*
 * Small display and lookup helpers: an update-time label, an image bucket for a performance index,
 * null-tolerant lowercasing, an invariant number test, localized text lookup with fallback, and
 * reading JSON files embedded in the assembly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenneTor
{
    public static class StringHelpers
    {
        public static string LastUpdatedString(DateTime timeStamp)
        {
            // The age is measured from App.Instance.TimeStamp, not from the timeStamp argument.
            // Both branches print that stored time as hours and minutes only.
            var sinceUpdate = DateTime.Now - App.Instance.TimeStamp;
            // The difference is in minutes, so the 1440 limit equals 24 hours.
            double minutes = sinceUpdate.TotalMinutes;
            if (minutes <= 1440)
            {
                return Resx.AppResource.dashboard_UpdatedToday+ " " + App.Instance.TimeStamp.ToString("h:mm tt");
            }
            else if (minutes > 1440)
            {
                return Resx.AppResource.dashboard_Updated + " " + App.Instance.TimeStamp.ToString("h:mm tt");
            }
            return "Updated ???";
        }

        public static string GetPIImage(string value)
        {
            if (value == "0")
                return value;
            var doubleValue = 0.0;
            double.TryParse(value, out doubleValue);
            // This reduces to value / 1.2 * 100, then the loop rounds up to the next multiple of
            // 5. So 0.6 gives "50", 0.61 gives 50.8 and so "55", unparsable text counts as 0 and
            // gives "0", and anything above 1.2 gives "100".
            doubleValue = 100 - (1.2 - doubleValue) / 1.2 * 100;
            for (int i = 0; i < 105; i = i + 5)
            {
                if (doubleValue <= i)
                    return i.ToString();
            }
            return "100";
        }

        public static string SafeToLower(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.ToLower();
        }

        public static bool IsNumber(object Expression)
        {
            // Uses the invariant culture with NumberStyles.Any, so "1,000" and " 2.5 " count as
            // numbers; null becomes an empty string and fails.
            return Double.TryParse(Convert.ToString(Expression), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out double number);
        }

        public static string GetResxNameByKey(string value)
        {
            string newkey = string.Empty;
            if (App.Instance.GetAppLanguage().Equals(Constants.Language_zh, StringComparison.OrdinalIgnoreCase))
            {
                newkey = Resx.AppResource_zh_Hans.ResourceManager.GetString(value);
            }
            else
            {
                newkey = Resx.AppResource.ResourceManager.GetString(value);
            }

            // A key missing from the resources falls back to the key text itself.
            if (string.IsNullOrEmpty(newkey))
            {
                newkey = value;
            }

            return newkey;
        }

        public static async Task<string> GetModelFromJson(string jsonName)
        {
            // The assembly's simple name is the second comma-separated part of WebService's
            // qualified name. Resources are named <assembly>.Data.<name>.json, and a missing one
            // yields an empty string.
            var assemblyName = typeof(WebService).AssemblyQualifiedName.Split(',')[1].Trim();
            Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
            Stream stream = assembly.GetManifestResourceStream($"{assemblyName}.Data.{jsonName}.json");
            string text = string.Empty;
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    text = await reader.ReadToEndAsync();
                }
            }

            return text;
        }
    }
}
