/*
 * Converts a reading between imperial and metric units for display. convertValue handles
 * temperatures with fixed formulas and other units through UnitsHelper's lookup tables. It returns
 * the unit, the value text and whether anything changed in a UnitObject. Reading
 * UnitsHelper.UnitsData triggers the one-time table load.
 */
using System;
namespace FenneTor
{
    public class UnitsConversion
    {
        static bool unitC(String u)
        {
            if (u == null) return false;
            var trimmedString = u.Trim();
            // Matching is exact after trimming, so "C", "°c" and "&deg;C" count, but "deg C" or
            // "Celsius" do not.
            if (trimmedString == "C" || trimmedString == "c" || trimmedString == "&deg;c" || trimmedString == "&deg;C" || trimmedString == "°C" || trimmedString == "°c")
            {
                return true;
            }
            return false;
        }

        static bool unitF(String u)
        {
            if (u == null) return false;
            var trimmedString = u.Trim();
            if (trimmedString == "F" || trimmedString == "f" || trimmedString == "&deg;f" || trimmedString == "&deg;F" || trimmedString == "°F" || trimmedString == "°f")
            {
                return true;
            }
            return false;
        }

        public static UnitObject convertValue(String unit, String value, string metricType)
        {
            // A null unit passes the value through untouched; an empty value becomes "-" with no
            // unit, whatever the unit was.
            if (unit == null)
            {
                return new UnitObject()
                {
                    Unit = unit,
                    Value = value,
                    Converted = false
                };
            }
            else if (string.IsNullOrEmpty(value))
            {
                return new UnitObject()
                {
                    Unit = string.Empty,
                    Value = "-",
                    Converted = false
                };
            }

            // Only the exact string "Metric" selects the metric target; any other metricType,
            // including null, converts toward imperial.
            if (metricType == "Metric")
            {
                if (unitC(unit))
                {
                    return new UnitObject()
                    {
                        Unit = unit,
                        Value = value,
                        Converted = false
                    };
                }
                else if (unitF(unit))
                {
                    // Convert.ToDecimal uses the current culture and throws on non-numeric text.
                    // For example, 98.6 gives (66.6 * 5) / 9 = 37. Math.Round on decimal rounds
                    // halves to even, so 2.345 becomes 2.34.
                    decimal retValue = ((Convert.ToDecimal(value) - 32) * 5) / 9;
                    retValue = Math.Round(retValue, 2);
                    return new UnitObject()
                             {
                        Unit = "°C",
                     Value = Convert.ToString(Math.Round(retValue, 2)),
                         Converted = true
                             };
                }

                bool toMetric = UnitsHelper.UnitsData.ItoMMapping.ContainsKey(unit.ToLower());
                string metricUnit = unit;
                String metricValue = value;

                if (toMetric)
                {
                    // The factor multiplies into the metric value. Text that does not parse counts
                    // as 0, and a unit absent from ItoMConversion leaves the factor at 0, so
                    // either case yields "0".
                    UnitsHelper.UnitsData.ItoMMapping.TryGetValue(unit.ToLower(), out metricUnit);
                    float factor;
                    UnitsHelper.UnitsData.ItoMConversion.TryGetValue(unit.ToLower(), out factor);
                    float number;
                    float.TryParse(value, out number);
                    metricValue = Convert.ToString(Math.Round(number * factor, 2));
                }

                return new UnitObject()
                {
                    Unit = metricUnit,
                    Value = metricValue,
                    Converted = toMetric
                };
            }

            // Imperial Area
            if (unitF(unit))
            {
                return new UnitObject()
                {
                    Unit = unit,
                    Value = value,
                    Converted = false
                };
            }
            else if (unitC(unit))
            {
                // For example, 37 gives 37 * 9 / 5 + 32 = 98.6.
                decimal retValue = ((Convert.ToDecimal(value) * 9) / 5) + 32;
                retValue = Math.Round(retValue, 2);
                return new UnitObject()
                {
                    Unit = "°F",
                    Value = Convert.ToString(Math.Round(retValue, 2)),
                    Converted = true
                };
            }

            bool toImperial = UnitsHelper.UnitsData.MtoIMapping.ContainsKey(unit.ToLower());
            string imperialUnit = unit;
            String imperialValue = value;

            if (toImperial)
            {
                UnitsHelper.UnitsData.MtoIMapping.TryGetValue(unit.ToLower(), out imperialUnit);
                float factor;
                // The factor is looked up under the imperial unit and divided out, so one table
                // serves both directions: with a factor of 0.5, a metric 10 becomes 20.
                UnitsHelper.UnitsData.ItoMConversion.TryGetValue(imperialUnit.ToLower(), out factor);
                float number;
                float.TryParse(value, out number);
                imperialValue = Convert.ToString(Math.Round(number * (1 / factor), 2));
            }

            return new UnitObject()
            {
                Unit = imperialUnit,
                Value = imperialValue,
                Converted = toImperial
            };
        }

        /// <summary>
        /// Converted is true only when the value was transformed; a unit that matches no rule comes
        /// back as given with false.
        /// </summary>
        public class UnitObject
        {
            public String Unit { get; set; }

            public String Value { get; set; }

            public Boolean Converted { get; set; }
        }
    }
}
