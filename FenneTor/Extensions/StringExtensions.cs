/*
 * Lets IsNumber be called on a string; StringHelpers.IsNumber decides.
 */
namespace FenneTor.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNumber(this string value)
        {
            return StringHelpers.IsNumber(value);
        }
    }
}
