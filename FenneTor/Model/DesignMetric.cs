/*
 * Describes one metric's design settings for a device: a target value and four threshold bounds.
 * The bounds are typed object and start null, so callers must check for null and for the actual
 * type before comparing them.
 */
namespace FenneTor.Model
{
    public class DesignMetric
    {
        public int MetricId { get; set; }
        public string MetricName { get; set; } = string.Empty;
        public string SubSystemName { get; set; } = string.Empty;
        public double TargetValue { get; set; }
        public object MinWarningThresholdValue { get; set; }
        public object MaxWarningThresholdValue { get; set; }
        public object MinAlarmThresholdValue { get; set; }
        public object MaxAlarmThresholdValue { get; set; }
        public int DeviceId { get; set; }
        public string DataType { get; set; } = string.Empty;
    }
}
