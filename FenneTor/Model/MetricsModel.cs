using System.Collections.Generic;

namespace FenneTor.Model
{
    /// <summary>
    /// Name table read from Data/MetricNames_zh.json: English metric, subsystem, value or
    /// lower-case unit as key, Chinese text as value.
    /// </summary>
    public class MetricsModel
    {
        public Dictionary<string, string> Metrics { get; set; } = new Dictionary<string, string>();
    }
}
