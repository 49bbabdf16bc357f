using System;
using System.Collections.Generic;

namespace FenneTor.Model
{
    public class HistoricalDetailsModel
    {
        public string Metric { get; set; } = string.Empty;
        public List<HistoricalDetail> HistoricalDetails { get; set; } = new List<HistoricalDetail>();
    }

    /// <summary>
    /// One chart point: dateTime is the X value, Value (numeric text) the Y value.
    /// </summary>
    public class HistoricalDetail
    {
        public DateTime dateTime { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
        public string Day { get; set; }
    }
}
