/*
 * A device subsystem with its status colour and metrics; GetSubSystemStatus returns a list of
 * these.
 */
using System.Collections.Generic;

namespace FenneTor.Model
{
    public class SubSystemStatusModel
    {
        public string Name { get; set; } = string.Empty;
        public string StatusIconColor { get; set; } = string.Empty;
        public List<Metric> Metrics { get; set; } = new List<Metric>();
    }
}
