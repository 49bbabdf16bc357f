/*
 * Logs a named event with string parameters; Android sends it to Firebase.
 */
using System.Collections.Generic;

namespace FenneTor
{
    public interface IFirebaseAnalyticsService
    {
        void SendEvent(string eventName, Dictionary<string, string> parameters);
    }
}
