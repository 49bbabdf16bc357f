using System.Collections.Generic;

namespace FenneTor.Model
{
    /// <summary>
    /// A search result page: devices grouped by site, plus the status counts for the filter cards.
    /// </summary>
    public class SearchResults
    {
        public List<GroupedDevice> GroupedDevices { get; set; } = new List<GroupedDevice>();
        public List<DeviceStatus> Statuses { get; set; } = new List<DeviceStatus>();
    }

    public class GroupedDevice
    {
        /// <summary>
        /// Site name, optionally followed by "~*" and more text that is not shown.
        /// </summary>
        public string Key { get; set; }
        public List<DeviceModel> Devices { get; set; } = new List<DeviceModel>();
    }

    /// <summary>
    /// StatusName is e.g. "AnyAlarm", "CriticalAlarm", "ChillerRunning", "ChillerOnline" or
    /// "ChillerInCommission"; StatusValues holds the device count for true and for false.
    /// </summary>
    public class DeviceStatus
    {
        public string StatusName { get; set; }
        public List<DeviceStatusValue> StatusValues { get; set; } = new List<DeviceStatusValue>();
    }

    public class DeviceStatusValue
    {
        public bool StatusValue { get; set; }
        public int StatusCount { get; set; }
    }

    /// <summary>
    /// One row of the dashboard device list.
    /// </summary>
    public class DeviceModel
    {
        public string DeviceId { get; set; }
        public string StatusIconColor { get; set; } = string.Empty;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string LastUpdated { get; set; }
    }
}
