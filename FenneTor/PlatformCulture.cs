/*
 * Splits a platform locale string into .NET-style parts: "en_US" becomes PlatformString "en-US",
 * LanguageCode "en" and LocaleCode "US".
 */
namespace FenneTor
{
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            // Null or empty input leaves all three properties null.
            if (string.IsNullOrEmpty(platformCultureString))
                return;
            PlatformString = platformCultureString.Replace("_", "-"); // .NET expects dash, not underscore
            // The check is > 0, so a leading dash, as in "-US", falls through to the language-only
            // branch.
            if (PlatformString.IndexOf("-", System.StringComparison.Ordinal) > 0)
            {             
                // Only the first two parts are kept, so "zh-Hans-CN" gives LocaleCode "Hans".
                var parts = PlatformString.Split('-');                
                LanguageCode = parts[0];
                LocaleCode = parts[1];
            }
            else
            {
                LanguageCode = PlatformString;
                LocaleCode = "";
            }
        }

        public string PlatformString { get; private set; }

        public string LanguageCode { get; private set; }

        public string LocaleCode { get; private set; }
        public override string ToString()
        {
            return PlatformString;
        }
    }
}
