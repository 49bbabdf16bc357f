/*
 * Current weather reply; only its temp_f text is read.
 */
namespace FenneTor.Model.Weather
{
    public class WeatherModel
    {
        public string temp_f { get; set; }
    }
}
