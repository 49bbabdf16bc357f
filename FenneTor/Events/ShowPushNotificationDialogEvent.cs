using FenneTor.Model;
using Prism.Events;

namespace FenneTor.Events
{
    /// <summary>
    /// Asks the page on screen to show a received push notification.
    /// </summary>
    public class ShowPushNotificationDialogEvent : PubSubEvent<PushNotificationModel>
    {
    }
}
