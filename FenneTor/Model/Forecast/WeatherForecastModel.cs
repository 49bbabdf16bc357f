namespace FenneTor.Model.Forecast
{
    /// <summary>
    /// Temperatures are whole degrees Fahrenheit.
    /// </summary>
    public class WeatherForecastModel
    {
        public string DayName { get; set; }
        public int LowTemp { get; set; }
        public int HighTemp { get; set; }
        public string Icon { get; set; }
    }
}
