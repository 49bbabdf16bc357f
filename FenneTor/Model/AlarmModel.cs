/*
 * Holds current alarm records and alarm-history records, and turns them into display-ready cell
 * views. Each cell-view constructor copies fields from its source record and formats the event
 * time through DateTimeHelper. The source record must therefore be non-null when a view is built.
 */
using FenneTor.Model;
using System;

namespace FenneTor.Model
{
    public class AlarmModel
    {
        public string type { get; set; }
        public string metric { get; set; }
        public double minVal { get; set; }
        public double maxVal { get; set; }
        public double targetVal { get; set; }
        public string actualVal { get; set; }
        public DateTimeOffset eventDate { get; set; }
    }

    public class AlarmsHistory
    {
        public DateTimeOffset AlertAlarmDateTime { get; set; }
        public string alertalarmtype { get; set; }
        public string description { get; set; }
    }

    public class AlarmHistoryCellView
    {
        public AlarmHistoryCellView(AlarmsHistory alarmsHistory)
        {
            Description = alarmsHistory.description;
            // DateTime takes the offset's own clock time and drops the offset; the empty string
            // and zero are fixed arguments.
            DateTimeString = DateTimeHelper.GetDateTimeZoneFormat(alarmsHistory.AlertAlarmDateTime.DateTime, "", 0d);
            AlarmType = alarmsHistory.alertalarmtype;
        }
        public string AlarmType { get; set; }
        public string DateTimeString { get; set; }
        public string Description { get; set; }
    }

    public class AlarmModelCellView
    {
        public AlarmModelCellView(AlarmModel alarm)
        {
            // Only an exact, case-sensitive actualVal of "Alarm" selects AlarmColor; any other
            // value, including null, falls to NonCriticalAlarmColor.
            StatusIconColor = alarm.actualVal == "Alarm" ? Constants.AlarmColor : Constants.NonCriticalAlarmColor;
            // The alarm's metric name becomes the row's description.
            Description = alarm.metric;
            DateTimeString = DateTimeHelper.GetDateTimeZoneFormat(alarm.eventDate.DateTime, "", 0d);
            AlarmType = alarm.type;
        }
        public string AlarmType { get; set; }
        public string StatusIconColor { get; set; }
        public string DateTimeString { get; set; }
        public string Description { get; set; }
    }
}
