/*
 * Gathers what is shown for one device: sensor readings, status, location, images, weather,
 * sub-system metrics, KPI history, current and past alarms, and notification options. Collections
 * and most strings start as empty lists or empty strings rather than null. AlarmCount counts
 * current alarms by their type code, and ZIPCode takes the last comma-separated part of the
 * address. MetricHistory separately pairs a date with a value.
 */
using FenneTor.Model.Forecast;
using FenneTor.Model.Weather;
using FenneTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneTor.Model
{
    public class DeviceDetailsModel
    {
        public int DeviceId { get; set; }
        public double? CondenserEnteringTemp { get; set; } // can be null in API (nullable) , so should not be initialized and since its a numeric value, setting it to string.empty or 0.0 would suggest the device has reported error and problem in comm
        public double? CondenserLeavingTemp { get; set; }
        public double ComfortIndex { get; set; }
        public double PerformanceIndex { get; set; }
        /// <summary>
        /// The cooler temperatures are nullable like the condenser ones, so a missing reading stays
        /// distinct from a zero reading.
        /// </summary>
        public double? CoolerLeavingTemp { get; set; }
        public double? CoolerEnteringTemp { get; set; }
        public bool IsOnline { get; set; }
        public string StartStop { get; set; }
        public int ChillerId { get; set; }
        public string CustomerName { get; set; } = string.Empty;
        public string DeviceAddress { get; set; } = string.Empty;
        public string DeviceLocationName { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// Unlike most strings here, this has no default and stays null until set.
        /// </summary>
        public string StatusIconColor { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasAlarm { get; set; }
        public string Model { get; set; } = string.Empty;
        public double? CoolerControlPointTemp { get; set; }
        public double Load { get; set; }
        public double CalculatedLoad { get; set; }
        public bool IsEvapTransInstalled { get; set; }
        public bool IsCondTransInstalled { get; set; }
        public bool IsSpecialPasswordEnabled { get; set; }
        public double? CirAFanDriveFrequency { get; set; }
        public double? CirBFanDriveFrequency { get; set; }
        public bool IsSpecialCustomer { get; set; }
        public string SmImageUrl { get; set; } = string.Empty;
        public string LgImageUrl { get; set; } = string.Empty;
        public string SvgUrl { get; set; } = string.Empty;
        public WeatherModel CurrentWeather { get; set; } = new WeatherModel();
        public List<WeatherForecastModel> ForecastedWeather { get; set; } = new List<WeatherForecastModel>();
        public List<SubSystemStatusModel> SubSystemMetrics { get; set; } = new List<SubSystemStatusModel>();
        public List<HistoricalDetailsModel> AllKPIsHistoricalDetailsList { get; set; } = new List<HistoricalDetailsModel>();
        public string LastUpdateDateTime { get; set; } = string.Empty;
        public List<AlarmModel> Alarms { get; set; } = new List<AlarmModel> { };
        public List<AlarmsHistory> AlarmsHistory { get; set; } = new List<AlarmsHistory> { };
        public string ChillerType { get; set; } = string.Empty; //Absorber, Rotary etc
        public List<Metric> MainPageMetrics { get; set; } = new List<Metric>();
        public List<Metric> DeviceKpiMetrics { get; set; } = new List<Metric>();
        public string GatewayType { get; set; } = string.Empty;

        public NotificationSubscription NotificationSubscription { get; set; } = new NotificationSubscription(); // Options user can set in settings for SMS & Email alerts etc.

        // Method for getting alarm count of different types
        public string AlarmCount(AlarmType t)
        {
            // Starts as "0", so an enum value that reaches the default branch still returns a zero
            // count rather than null.
            var result = "0";

            switch (t)
            {
                case AlarmType.Device:
                    // Device, Threshold and Diagnostics count alarms whose type is exactly "D",
                    // "T" or "G", while All counts every alarm, so any other type shows up only
                    // under All. For example, types D, D and X give "2", "0", "0" and "3".
                    result = Alarms.Count(x => x.type == "D").ToString();
                    break;
                case AlarmType.Threshold:
                    result = Alarms.Count(x => x.type == "T").ToString();
                    break;
                case AlarmType.Diagnostics:
                    result = Alarms.Count(x => x.type == "G").ToString();
                    break;
                case AlarmType.All:
                    result = Alarms.Count.ToString();
                    break;
                default:
                    break;
            }

            return result;
        }

        public string ZIPCode()
        {
            // Keeps the text after the last comma, trimmed: "1 Main St, Springfield, 12345" gives
            // "12345". An address with no comma returns the whole trimmed address, and an empty
            // address returns an empty string.
            string[] splitedAddress = DeviceAddress.Split(',');
            return splitedAddress[splitedAddress.Length - 1].Trim();
        }
    }

    public class MetricHistory
    {
        public DateTime date { get; set; }
        public double value { get; set; }
    }

}
