/*
 * Platform hook; AppManager.SetAppCulture passes it the chosen culture.
 */
using System.Globalization;

namespace FenneTor
{
    public interface ILocalization
    {
        void SetLocale(CultureInfo cultureInfo);
        CultureInfo GetCurrentCultureInfo();
    }
}
