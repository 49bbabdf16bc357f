// Stand-in for the app's REST API: the shape of data.json (users, tenants, metric catalog, devices, template, weather)
// and of the store file (what callers stored).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SmartServiceApi
{
    sealed class Data
    {
        public Dictionary<string, string> Tenants, Colors;
        public JObject AppVersion, NotificationDefaults;
        public List<User> Users;
        public JArray Entities;
        public Dictionary<string, Dictionary<string, string>> AlarmTypes;
        public Dictionary<string, MetricDef> Metrics;
        public Defaults Defaults;
        public double SeriesSwing;
        public List<Device> Devices;
        public Template Template;
        public Weather Weather;
    }

    /// <summary>What callers stored: identities by login (preferences), notification preferences, push and user registrations.</summary>
    sealed class Stored
    {
        public Dictionary<string, Identity> Identities = new Dictionary<string, Identity>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, JObject> NotificationPrefs = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, JObject> PushRegistrations = new Dictionary<string, JObject>();
        public Dictionary<string, JObject> UserRegistrations = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
    }

    sealed class User
    {
        public int UserId;
        public string Status, LatestVersion, MinimumVersion;
        public Identity Identity;
        public List<string> Tenants, Roles, Permissions, SubscribedDevices;
    }

    /// <summary>Serialized as the app's AuthUserIdentity.</summary>
    sealed class Identity
    {
        public string Login, Name, Email, language, Units;
        public bool SubscribedChillers;
        public string Country, Mobile, AliasName;
    }

    sealed class MetricDef
    {
        public string Name, Units = "", Type = "", DataTypeName = "analog", MaxValLimit = "";
    }

    sealed class Defaults
    {
        public Dictionary<string, string> Main, Values, StoppedValues;
        public List<string> Kpi;
        public Dictionary<string, List<string>> Subsystems;
    }

    sealed class Device
    {
        public int DeviceId;
        public string Tenant, SerialNumber, Model, ChillerType, CustomerName, DeviceAddress, DeviceLocationName, GatewayType = "";
        public double Latitude, Longitude;
        public bool IsSpecialPasswordEnabled, IsSpecialCustomer, IsEvapTransInstalled, IsCondTransInstalled;
        public bool Online = true, Running = true, InCommission, Gauges = true;
        public int LastSeenMinutes = 5, HistoryDays = 7;
        public Dictionary<string, string> Main;
        public List<string> Kpi;
        public Dictionary<string, List<string>> Subsystems;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public List<Alarm> Alarms = new List<Alarm>();
        public List<HistoryEntry> History = new List<HistoryEntry>();
    }

    sealed class Alarm
    {
        public string Type, Metric, Short, ActualVal;
        public double MinVal, MaxVal, TargetVal, HoursAgo;
    }

    sealed class HistoryEntry
    {
        public double HoursAgo;
        public string Type, En, Zh;
    }

    sealed class Template
    {
        public List<Fill> Fill;
        public string GatewayType;
        public int NotRunningEvery;
        public Dictionary<string, string> Models;
        public List<Device> Sites;
    }

    sealed class Fill
    {
        public string Tenant, SerialPrefix;
        public int Total, FirstId;
    }

    sealed class Weather
    {
        public List<Condition> Conditions;
        public Condition Snow;
    }

    sealed class Condition
    {
        public double Above, BelowF;
        public string Text, Icon;
    }
}
