using FenneTor.Model;
using Prism.Events;

namespace FenneTor.Events
{
    /// <summary>
    /// Asks the page on screen to open the details of the notification's device.
    /// </summary>
    public class ShowDeviceDetailsEvent : PubSubEvent<PushNotificationModel>
    {
    }
}
