/*
 * Holds a user's e-mail and SMS notification choices, along with the addresses and key that go
 * with them. It also has an equality check that looks only at the ten boolean choice flags.
 */
using Newtonsoft.Json;
using Prism.Mvvm;

namespace FenneTor.Models
{
    public class NotificationSubscription 
    {
        public string SubscribedEmail { get; set; }
        public string LoginEmail { get; set; }
        public bool SystemAlerts { get; set; }
        public bool SystemAlarms { get; set; }
        public bool ThresholdAlerts { get; set; }
        public bool ThresholdAlarms { get; set; }
        public bool DiagnosticAlerts { get; set; }
        public bool DiagnosticAlarms { get; set; }
        public bool SMSSystemAlerts { get; set; }
        public bool SMSSystemAlarms { get; set; }
        public bool SystemStatus { get; set; }
        public bool SMSSystemStatus { get; set; }
        public string BusinessKey { get; set; }


        public bool EqualsToInitialObject(NotificationSubscription src)
        {
            // Compares only the ten flags and ignores SubscribedEmail, LoginEmail and BusinessKey.
            // Two objects that differ only in an address or key still return true. src must be
            // non-null.
            if (src.SystemAlerts == SystemAlerts && src.SystemAlarms == SystemAlarms && src.ThresholdAlerts == ThresholdAlerts && src.ThresholdAlarms == ThresholdAlarms && src.DiagnosticAlerts == DiagnosticAlerts && src.DiagnosticAlarms == DiagnosticAlarms && src.SMSSystemAlerts == SMSSystemAlerts && src.SMSSystemAlarms == SMSSystemAlarms && src.SystemStatus == SystemStatus && src.SMSSystemStatus == SMSSystemStatus)
            {
                return true;
            }
            return false;
        }
    }
}
