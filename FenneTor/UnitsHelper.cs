/*
 * Loads the unit conversion tables from a JSON file embedded in the assembly and exposes them as
 * UnitsData for UnitsConversion. The load runs once, blocking, inside the static constructor,
 * before any member of the class is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace FenneTor
{
    public static class UnitsHelper
    {
		/// <summary>
		/// The static constructor waits for the load (an embedded resource, read at once), so
		/// UnitsData is set before first use.
		/// </summary>
		static UnitsHelper()
        {
            if(UnitsData == null)
            {
                // Wait wraps a failure in an AggregateException. Thrown from a static constructor,
                // it surfaces as a TypeInitializationException, and the type stays unusable for
                // the rest of the process.
                LoadUnitData().Wait();
            }
        }

        public static UnitsConversionData UnitsData { get; set; }

        public static async Task LoadUnitData()
        {
            var unitsMapJson = await GetHelpersJson("UnitsMap");
            UnitsData = unitsMapJson.ConvertJsonStringToModel<UnitMapModel>().Units;

        }

        public static async Task<string> GetHelpersJson(string jsonName)
        {
            var assemblyName = typeof(WebService).AssemblyQualifiedName.Split(',')[1].Trim();
            Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
            // Resources are named <assembly>.Helpers.<name>.json; a missing one returns an empty
            // string instead of throwing.
            Stream stream = assembly.GetManifestResourceStream($"{assemblyName}.Helpers.{jsonName}.json");
            string text = string.Empty;
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    text = await reader.ReadToEndAsync();
                }
            }

            return text;
        }

        public class UnitMapModel
        {
            [JsonProperty("Units")]
            public UnitsConversionData Units { get; set; }
        }

        public class UnitsConversionData
        {
            /// <summary>
            /// Lookups lowercase the unit first, so table keys must be lowercase to be found.
            /// </summary>
            [JsonProperty(PropertyName = "ItoMMapping")]
            public Dictionary<string, string> ItoMMapping { get; set; }

            [JsonProperty(PropertyName = "ItoMConversion")]
            public Dictionary<string, float> ItoMConversion { get; set; }

            [JsonProperty(PropertyName = "MtoIMapping")]
            public Dictionary<string, string> MtoIMapping { get; set; }
        }
    }
}
