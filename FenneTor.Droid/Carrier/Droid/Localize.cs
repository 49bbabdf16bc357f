using FenneTor;
using Java.Util;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;

[assembly: Dependency(typeof(Carrier.Droid.Localize))]
namespace Carrier.Droid
{
    /// <summary>
    /// Turns the Android device locale into a .NET CultureInfo, and always returns a culture.
    /// </summary>
    public class Localize : ILocalization
    {
        public void SetLocale(CultureInfo cultureInfo)
        {
            // Sets both formatting and resource lookup, but only for the calling thread.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";
            var androidLocale = Locale.Default; // Returns the device's current culture identifier
            // Android uses underscores, as in "en_US", while .NET expects "en-US".
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            System.Globalization.CultureInfo ci = null;
            try
            {
                // Tries the full identifier first, then the language part alone, then "en".
                ci = new System.Globalization.CultureInfo(netLanguage);
            }
            catch
            {
                // Android locale not valid .NET culture (eg. "en-ES" : English in Spain)
                // fallback to first characters, in this case "en"
                try
                {
                    ci = new System.Globalization.CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(netLanguage)));
                }
                catch
                {
                    // Android language not valid .NET culture, falling back to English
                    ci = new System.Globalization.CultureInfo("en");
                }
            }

            return ci;
        }

        /// <summary>
        /// Runs before any CultureInfo is built, for codes that .NET names differently.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            // certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "in-ID": // "id-ID"  // Indonesian (Indonesia)
                    netLanguage = "id-ID";
                    break;
                case "zh-HK": // Can't find a build language equal
                    netLanguage = "zh-TW"; // Chinese - Taiwan
                    break;
            }
            return netLanguage;
        }
        /// <summary>
        /// Runs only after CultureInfo has rejected the full identifier.
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platformCulture)
        {
            var netLanguage = platformCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch (platformCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
                case "zh":
                    {
                        if (platformCulture.PlatformString.Contains("Hant") || platformCulture.PlatformString.Contains("TW"))
                            netLanguage = "zh-TW"; // this will set it specifically to Chinese (Taiwan)
                        else if (platformCulture.PlatformString.Contains("Hans") || platformCulture.PlatformString.Contains("CN"))
                            netLanguage = "zh-CN"; // this will set it specifically to Chinese (PRC)
                        else
                            netLanguage = "zh-CN"; // default to PRC Chinese if there is any other Chinese 
                        break;
                    }
            }
            return netLanguage;
        }
    }
}
