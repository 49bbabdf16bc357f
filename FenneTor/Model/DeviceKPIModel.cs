/*
 * Pairs a metric name with its historical detail entries, both starting empty rather than null.
 */
using System.Collections.Generic;

namespace FenneTor.Model
{
    public class DeviceKPIModel
    {
        public string Metric { get; set; } = string.Empty;
        public List<HistoricalDetail> HistoricalDetails { get; set; } = new List<HistoricalDetail>();
    }
}
