/*
 * One device metric as received from the server: ids, names, type, units, its value as text both
 * alone and with units, a limit, a text colour and two summary flags. String members start empty,
 * not null.
 */
namespace FenneTor.Model
{
    public class Metric
    {
        public int MetricId { get; set; }
        public int DeviceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string DataTypeName { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        public string Val { get; set; } = string.Empty;
        public string MaxValLimit { get; set; } = string.Empty;
        public string ValWithUnit { get; set; } = string.Empty;
        public string MetricTextColor { get; set; } = string.Empty;
        public bool DisplayOnSummary { get; set; }
        public bool GraphOnSummary { get; set; }

        /// <summary>
        /// Initializers give ids 0, flags false and empty strings.
        /// </summary>
        public Metric()
        {
        }

        /// <summary>
        /// Every member is a value or a string, so a member-wise copy is independent of the original.
        /// </summary>
        public Metric Clone()
        {
            return (Metric)MemberwiseClone();
        }
    }
}
