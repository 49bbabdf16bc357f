namespace FenneTor.Model
{
    /// <summary>
    /// Filled from the push payload keys of the same names.
    /// </summary>
    public class PushNotificationModel
    {
        public string title { get; set; }
        public string subtitle { get; set; }
        public string body { get; set; }
        public string DeviceId { get; set; }
        public string BusinessKey { get; set; }
    }
}
