using Newtonsoft.Json.Linq;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Ingredients
{
    /// <summary>
    /// Loads every word list and conversion table once, on first use of Shared, and is only read
    /// after that. Lookups take names as they appear in the JSON corpus, so matching is
    /// case-sensitive.
    /// </summary>
    public class MeasurementConverter
    {
        private static readonly Lazy<MeasurementConverter> _Shared = new Lazy<MeasurementConverter>(() => {
            return new MeasurementConverter();
        });

        // Thread safe singleton
        public static MeasurementConverter Shared => _Shared.Value;

        // Main corpus of supported measurements and conversion ratios
        private Dictionary<string, MeasurementConversion> Conversions = new Dictionary<string, MeasurementConversion>();
        // Supports conversion thresholds, e.g. convert 3 teaspoons to 1 tablespoon
        private Dictionary<string, MeasurementThreshold> Thresholds = new Dictionary<string, MeasurementThreshold>();

        // Standard to metric conversion formats
        private Dictionary<string, MeasurementFormat> Formats = new Dictionary<string, MeasurementFormat>();
        private Dictionary<string, Dictionary<string, string>> FormatDict = new Dictionary<string, Dictionary<string, string>>(); // Keep these handy in case we need to add more mappings later and want to more easily tweak the data

        // Normalized variations on the names of measurements (and their plurals)
        private Dictionary<string, Variation> Measurements = new Dictionary<string, Variation>();

        // Normalized variations on the names of units (and their plurals)
        private Dictionary<string, Variation> Units = new Dictionary<string, Variation>();

        // Keep the parsed items around since that's the structure we want to validate against in tests (dictionaries that map strings
        // to measurement conversions won't do duplicate entries so the relationships between ounce, fluid ounce, US fluid ounce, etc.
        // would be lost.
        private List<Item> MeasurementItems = new List<Item>();
        private List<Item> UnitItems = new List<Item>();

        /// <summary>
        /// Private constructor for the shared singleton
        /// </summary>
        private MeasurementConverter()
        {
            // The conversions file must contain "conversions", "thresholds" and "formats"
            // sections. If any of them is missing, the casts below throw and the singleton is
            // never created.
            JObject root = (JObject)Corpus.LoadJson("Ingredients.conversions.json");

            // Populate the main conversion ratio corpus
            foreach (JToken conversion in (JArray)root["conversions"])
            {
                string measurement = (string)conversion["measurement"];
                string type = (string)conversion["type"];
                string system = (string)conversion["system"];
                double ratio = (double)conversion["ratio"];
                // A repeated measurement overwrites the earlier entry, so the last one wins. Any
                // type other than "volume" is treated as weight, and any system other than
                // "metric" is treated as standard.
                Conversions[measurement] = new MeasurementConversion() { Measurement = measurement, Type = type == "volume" ? MeasurementType.Volume : MeasurementType.Weight, System = system == "metric" ? MeasurementSystem.Metric : MeasurementSystem.Standard, Ratio = ratio };
            }

            // Load up the thresholds (e.g. 3 teaspoons to 1 tablespoon)
            foreach (JToken threshold in (JArray)root["thresholds"])
            {
                string measurement = (string)threshold["measurement"];
                double quantity = (double)threshold["quantity"];
                string convertTo = (string)threshold["convert_to"];
                // Keyed by the canonical measurement, with one threshold per measurement.
                // RescaleMeasurement follows ConvertTo from one threshold to the next, so these
                // entries form chains.
                Thresholds[measurement] = new MeasurementThreshold() { Measurement = measurement, Quantity = quantity, ConvertTo = convertTo };
            }

            // Populate the conversion formats (e.g. US Standard to Metric)
            FormatDict = root["formats"].ToObject<Dictionary<string, Dictionary<string, string>>>();
            // Formats is keyed by the target value rather than the source. If two formats map to
            // the same value, the format loaded last owns it.
            foreach (KeyValuePair<string, Dictionary<string, string>> format in FormatDict)
            {
                string formatName = format.Key;
                foreach (KeyValuePair<string, string> formatMap in format.Value)
                {
                    string fromValue = formatMap.Key;
                    string toValue = formatMap.Value;
                    // Measurement holds the source key and Value holds the mapped name. FindFormat
                    // uses only Format, to find the map this value belongs to.
                    Formats[toValue] = new MeasurementFormat() { Measurement = fromValue, Format = formatName, Value = toValue };
                }
            }

            // For easier searching, update a one to many lookup that maps the name of the unit or an alternative name (plurals) to the canonical variation
            MeasurementItems = Corpus.LoadItems("Ingredients.measurements.json");
            foreach (var item in MeasurementItems)
            {
                foreach (var variation in item.Variations)
                {
                    // The first item that claims a name keeps it, so the order of entries in the
                    // file decides which item an ambiguous name resolves to.
                    if (!Measurements.ContainsKey(variation.Name))
                    {
                        Measurements[variation.Name] = variation;
                    }
                    // Plurals share the lookup table with singular names, so a plural also
                    // resolves to its variation and, through it, to the item.
                    if (variation.Plural != null && !Measurements.ContainsKey(variation.Plural))
                    {
                        Measurements[variation.Plural] = variation;
                    }
                }
            }

            // Same store just for units of measurement (e.g. different way of talking up quantity but doesn't imply type of measurement)
            UnitItems = Corpus.LoadItems("Ingredients.units.json");
            foreach (var item in UnitItems)
            {
                foreach (var variation in item.Variations)
                {
                    // Same first-wins rule as the measurements. Units live in a separate table, so
                    // a name may appear in both.
                    if (!Units.ContainsKey(variation.Name))
                    {
                        Units[variation.Name] = variation;
                    }
                    if (variation.Plural != null && !Units.ContainsKey(variation.Plural))
                    {
                        Units[variation.Plural] = variation;
                    }
                }
            }
        }

        /// <summary>
        /// Normalize a measurement or unit to its primary name
        /// </summary>
        /// <param name="value">The measurement or unit name</param>
        /// <returns>Its normalized name</returns>
        public string Normalize(string value)
        {
            // Measurements are checked before units, so a name found in both normalizes to the
            // measurement.
            if (Measurements.ContainsKey(value))
            {
                return Measurements[value].Item.Name;
            }
            else if (Units.ContainsKey(value))
            {
                return Units[value].Item.Name;
            }

            // Return it as is since it's probably invalid, but don't thrown an exception or return nil
            return value;
        }

        /// <summary>
        /// Find the conversion ratio for a measurement (e.g. tablespoon to teaspoon is 1/3)
        /// </summary>
        /// <param name="measurement">The name of the measurement</param>
        /// <returns>The conversion ratio</returns>
        private Fraction FindRatio(string measurement)
        {
            // Returns null for an unknown name. The three helpers below pass that null on, so
            // callers treat null as "not convertible".
            MeasurementConversion conversion = FindConversion(measurement);
            if (conversion != null)
            {
                return Fraction.ParseDouble(conversion.Ratio);
            }

            return null;
        }

        /// <summary>
        /// Find the type of measurement of a named measurement (e.g. tablespoon => volume)
        /// </summary>
        /// <param name="measurement">The measurement</param>
        /// <returns>The type</returns>
        private MeasurementType? FindType(string measurement)
        {
            MeasurementConversion conversion = FindConversion(measurement);
            if (conversion != null)
            {
                return conversion.Type;
            }

            return null;
        }

        /// <summary>
        /// Find the system of measurement (e.g. tablespoon => standard)
        /// </summary>
        /// <param name="measurement">The measurement</param>
        /// <returns>The system</returns>
        private MeasurementSystem? FindSystem(string measurement)
        {
            MeasurementConversion conversion = FindConversion(measurement);
            if (conversion != null)
            {
                return conversion.System;
            }

            return null;
        }

        /// <summary>
        /// Find the conversion based on the name of a measurement
        /// </summary>
        /// <param name="measurement">The name of the measurement</param>
        /// <returns>The conversion object</returns>
        private MeasurementConversion FindConversion(string measurement)
        {
            // Normalize basically looks up the name of any measurement to find the canonical name used in the corpus. For example,
            // a name could be 'milliliter' or 'ml'. Normalize would map 'ml' to the canonical 'milliliter'. This saves us from
            // searching for any alternative names, such as producing a reverse lookup on load that maps between alternative and
            // canonical conversions.
            string canonical = Normalize(measurement);

            // Look up the conversion
            return Conversions.Get(canonical);
        }

        /// <summary>
        /// Find the plural version of some measurement or unit (which may already be plural, in which case just return it).
        /// </summary>
        /// <param name="value">A measurement or unit</param>
        /// <returns>The plural version thereof</returns>
        public string FindPlural(string value)
        {
            // Try up to measurements first
            if (Measurements.ContainsKey(value))
            {
                // A measurement whose plural is null does not fall through to the units table. The
                // name is returned as given.
                string plural = Measurements[value].Plural;
                if (plural != null)
                {
                    return plural;
                }
            }
            else if (Units.ContainsKey(value))
            {
                string plural = Units[value].Plural;
                if (plural != null)
                {
                    return plural;
                }
            }

            return value;
        }

        /// <summary>
        /// Find the singular version of some measurement or unit (mostly just a friendly version of Normalize)
        /// </summary>
        /// <param name="value">A measurement or unit</param>
        /// <returns>The singular version thereof</returns>
        public string FindSingular(string value)
        {
            if (Measurements.ContainsKey(value))
            {
                // Returns the variation's own name, not the item's canonical name. For example
                // "tbsps" gives its own variation's singular, which may differ from Normalize.
                return Measurements[value].Name;
            }
            else if (Units.ContainsKey(value))
            {
                return Units[value].Name;
            }

            return value;
        }

        /// <summary>
        /// Find the format of measurement for converting a value (basically between standard and metric)
        /// </summary>
        /// <param name="from">The value we want to convert from</param>
        /// <param name="to">The value we want to convert to</param>
        /// <returns>The new value</returns>
        private string FindFormat(string from, string to)
        {
            // The lookup uses the raw from value, not a normalized one. It matches only when from
            // is spelled exactly as a value in a format map.
            if (Formats.ContainsKey(from))
            {
                string format = Formats[from].Format;
                string normalizedTo = Normalize(to);
                if (FormatDict.ContainsKey(format))
                {
                    Dictionary<string, string> map = FormatDict[format];
                    if (map.ContainsKey(normalizedTo))
                    {
                        // Swaps the intermediate unit for the name used by the format of the
                        // input. Otherwise the intermediate name is kept.
                        return map[normalizedTo];
                    }
                }
            }

            return to;
        }

        /// <summary>
        /// Convert a measurment from one value to another
        /// </summary>
        /// <param name="quantity">The numeric quantity</param>
        /// <param name="from">The current measurement</param>
        /// <param name="to">The measurement to convert to</param>
        /// <returns>The converted quantity or nil if it can't be converted</returns>
        public Fraction ConvertMeasurement(Fraction quantity, string from, string to)
        {
            // Rejects pairs of different types (volume vs. weight) and unknown names, before any
            // ratio is read.
            if (!IsConvertible(from, to))
            {
                return null;
            }

            // First pass at standardizing on a unit
            Fraction ratio = FindRatio(from);
            if (ratio == null)
            {
                return null;
            }
            // Ratios are expressed against a shared base unit of the same type. Dividing gives the
            // base amount, and multiplying by the target ratio gives the target amount. With a
            // from-ratio of 3 and a to-ratio of 1, the quantity 6 becomes 6 / 3 × 1 = 2.
            Fraction normalized = (quantity / ratio);

            // Second pass at converting to a particular unit
            Fraction target = FindRatio(to);
            if (target == null)
            {
                return null;
            }

            return normalized * target;
        }

        /// <summary>
        /// Convert a measurement from one system (e.g. US standard) to another (e.g. metric)
        /// </summary>
        /// <param name="quantity">The numeric quantity</param>
        /// <param name="range">The numeric quantity range (optional)</param>
        /// <param name="fromMeasurement">The measurement name to convert from</param>
        /// <param name="toSystem">The system to convert it to</param>
        /// <returns>A tuple containing the success boolean, the new quantity and the new range, which are nil on failure</returns>
        public (bool success, Fraction quantity, Fraction range, string measurement) ConvertSystem(Fraction quantity, Fraction range, string fromMeasurement, MeasurementSystem toSystem)
        {
            // Don't convert if they're the same
            if (FindSystem(fromMeasurement) == toSystem)
            {
                // Already in the requested system, so nothing is converted and success is false.
                // Unknown measurements return through the type check below instead.
                return (false, quantity, range, fromMeasurement);
            }

            // Look up the measurement type
            MeasurementType? type = this.FindType(fromMeasurement);

            if (type == null)
            {
                return (false, quantity, range, fromMeasurement);
            }

            // Obtain a conversion target based on the measurement type
            string intermediateMeasurement = null;

            // These intermediate names must exist in the conversions corpus. If they don't,
            // ConvertMeasurement returns null and the method reports failure.
            if (type == MeasurementType.Volume && toSystem == MeasurementSystem.Metric)
            {
                intermediateMeasurement = "milliliter";
            }
            else if (type == MeasurementType.Volume && toSystem == MeasurementSystem.Standard)
            {
                intermediateMeasurement = "teaspoon";
            }
            else if (type == MeasurementType.Weight && toSystem == MeasurementSystem.Metric)
            {
                intermediateMeasurement = "milligram";
            }
            else if (type == MeasurementType.Weight && toSystem == MeasurementSystem.Standard)
            {
                intermediateMeasurement = "ounce";
            }

            // Go back to the type of measurement's format, preferring to select the unit from the input when
            // looking up the conversion formatting.
            string to = FindFormat(fromMeasurement, intermediateMeasurement);

            // Do the measurement conversion.
            Fraction convertedQuantity = ConvertMeasurement(quantity, fromMeasurement, to);

            if (convertedQuantity == null)
            {
                return (false, quantity, range, fromMeasurement);
            }

            // Convert the range on its own if there was a range (otherwise leave it null)
            Fraction convertedRange = range;
            if (range != null)
            {
                // Converted with the same from and to as the quantity, so both ends of the range
                // stay in one unit.
                convertedRange = ConvertMeasurement(range, fromMeasurement, to);
            }

            // Finally, we need to rescale our converted quantities out of smaller values if we're in that situation, since this
            // will produce results that are more likely to be squarely in some fractional range.
            (bool rescaled, Fraction rescaledQuantity, Fraction rescaledQuantityRange, string rescaledMeasurement) = RescaleQuantityRange(convertedQuantity, convertedRange, to);
            // Rescaling may move the result into a larger unit. If it doesn't, the converted
            // values are returned in the intermediate unit, still with success true.
            if (rescaled)
            {
                return (true, rescaledQuantity, rescaledQuantityRange, rescaledMeasurement);
            }
            else
            {
                return (true, convertedQuantity, convertedRange, to);
            }
        }


        /// <summary>
        /// Check to see if a measurement can be converted to a new measurement
        /// </summary>
        /// <param name="fromMeasurement">The measurement to convert from</param>
        /// <param name="toMeasurement">The name of the measurement to convert to</param>
        /// <returns>Whether or not a conversion is possible</returns>
        public bool IsConvertible(string fromMeasurement, string toMeasurement)
        {
            // Only allow measurements of the same type to be equivalent
            MeasurementType? fromType = FindType(fromMeasurement);
            MeasurementType? toType = FindType(toMeasurement);
            if (fromType != null && toType != null)
            {
                return fromType == toType;
            }

            return false;
        }

        /// <summary>
        /// Check whether two measurements are the same (i.e. they could be converted to one another)
        /// </summary>
        /// <param name="fromMeasurement">The measurement to convert from</param>
        /// <param name="toMeasurement">The measurement to convert to</param>
        /// <returns>Boolean on whether the measurements are the same</returns>
        public bool IsEquivalent(string fromMeasurement, string toMeasurement)
        {
            // Compares canonical item names only. Two unknown names are equivalent only when they
            // are spelled the same.
            return Normalize(fromMeasurement) == Normalize(toMeasurement);
        }

        /// <summary>
        /// Rescale a measurement to its most sensible representation
        /// </summary>
        /// <param name="quantity">The numeric quantity</param>
        /// <param name="measurement">The name of the measurement unit</param>
        /// <returns>The new quantity and measurement (defaulting to the old ones if it can't be converted)</returns>
        public (bool rescaled, Fraction quantity, string measurement) RescaleMeasurement(Fraction quantity, string measurement)
        {
            string normalized = Normalize(measurement);
            bool rescaled = false;
            // Climbs the threshold chain while the quantity stays at or above each step's
            // threshold. For example, with a threshold of 3 from teaspoon to tablespoon, 6
            // teaspoons becomes 2 tablespoons and the next threshold is then checked.
            while (Thresholds.ContainsKey(normalized))
            {
                // Check to see if we reached a threshold to convert to
                MeasurementThreshold threshold = Thresholds[normalized];
                if (quantity.ToDouble() >= threshold.Quantity)
                {
                    // Convert to a new measurement (must be sensible if conversion is valid, otherwise jump out)
                    string convertTo = FindFormat(measurement, threshold.ConvertTo);
                    Fraction converted = ConvertMeasurement(quantity, normalized, convertTo);
                    if (converted != null)
                    {
                        rescaled = true;
                        quantity = converted;
                        measurement = convertTo;
                        normalized = threshold.ConvertTo;
                        continue;
                    }
                    // The conversion failed, so the loop stops and keeps the last good quantity
                    // and unit.
                    break;
                }
                break;
            }

            // Return what we got (rescaled is only true if at least one conversion above succeeded)
            return (rescaled, quantity, measurement);
        }

        /// <summary>
        /// Rescale a quantity range to be in sensible units
        /// </summary>
        /// <param name="quantity">The numeric quantity</param>
        /// <param name="range">The numeric quantity range (optional)</param>
        /// <param name="measurement">The measurement unit</param>
        /// <returns>A tuple containing the success boolean, the new quantity and the new range, which are nil on failure</returns>
        public (bool success, Fraction quantity, Fraction range, string measurement) RescaleQuantityRange(Fraction quantity, Fraction range, string measurement)
        {
            (bool quantityRescaled, Fraction rescaledQuantity, string rescaledMeasurement) = RescaleMeasurement(quantity, measurement);
            if (range != null)
            {
                (bool rangeRescaled, Fraction rescaledRange, string rangeMeasurement) = RescaleMeasurement(range, measurement);
                // A range is rescaled only when both ends moved and ended in the same unit.
                // Otherwise both ends stay in the original unit, so the two never mix units.
                if (quantityRescaled && rangeRescaled && rescaledMeasurement == rangeMeasurement)
                {
                    return (true, rescaledQuantity, rescaledRange, rescaledMeasurement);
                }
            }
            else if (quantityRescaled)
            {
                return (true, rescaledQuantity, null, rescaledMeasurement);
            }

            return (false, quantity, range, measurement);
        }

        /// <summary>
        /// Print a quantity out with a measurement
        /// </summary>
        /// <param name="quantity">The numeric quantity</param>
        /// <param name="measurement">The name of the measurement</param>
        /// <returns>A string version of the pair</returns>
        public string PrintQuantity(Fraction quantity, string measurement)
        {
            // If it's metric, just always do decimals
            if (measurement != null && FindSystem(measurement) == MeasurementSystem.Metric)
            {
                // A null measurement, or any non-metric one, is printed as a fraction.
                return quantity.ToDecimalString();
            }

            // Anything else, default to fractions
            return quantity.ToFractionString(16);
        }
    }
}
