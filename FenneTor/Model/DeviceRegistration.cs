/*
 * Carries a device's gateway type, defaulting to an empty string.
 */
namespace FenneTor.Model
{
    public class DeviceRegistration
    {
        public string GatewayType { get; set; } = string.Empty;
    }
}
