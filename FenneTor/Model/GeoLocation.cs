/*
 * Decimal coordinates that WebService formats as "lat,lon" for the weather requests.
 */
namespace FenneTor.Model
{
    public class GeoLocation
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public GeoLocation(decimal latitude, decimal longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
