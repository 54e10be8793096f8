using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paprika.Shared.Utils;
using System.Collections.Generic;

namespace Paprika.Shared.Ingredients
{
    /// <summary>
    /// Base class for arbitrary collections of words
    /// </summary>
    public class Corpus
    {
        /// <summary>
        /// Load a JSON file containing a measurement corpus
        /// </summary>
        /// <param name="filename">The filename(s) to load</param>
        /// <returns>A JToken containing the data in the file</returns>
        public static JToken LoadJson(string filename)
        {
            // Streams are disposed after the call, but JToken.Load has read the whole document
            // into memory first, so the returned token does not depend on them.
            using (var stream = Files.GetResourceStream(filename))
            using (var reader = new System.IO.StreamReader(stream))
            using (var jreader = new JsonTextReader(reader))
            {
                return JToken.Load(jreader);
            }
        }

        /// <summary>
        /// Load a JSON file containing an array of strings
        /// </summary>
        /// <param name="filename">The filename to parse</param>
        /// <returns>A list of strings, each an individual word (e.g. measurement or unit, not a variation)</returns>
        public static List<string> LoadStrings(string filename)
        {
            JToken json = LoadJson(filename);
            // The file must hold a JSON array of strings. Anything else fails to convert.
            return json.ToObject<List<string>>();
        }

        /// <summary>
        /// Load a JSON file containing a list of word versions. These are entries in the format
        /// [name, plural] or [name]
        /// </summary>
        /// <param name="filename">The filename to parse</param>
        /// <returns>A list of Item objects, which can contain multiple Variation parse targets</returns>
        public static List<Item> LoadItems(string filename)
        {
            List<Item> items = new List<Item>();
            JToken json = LoadJson(filename);
            // The file's root must be a JSON array. Entries that produce no variation are dropped
            // from the result.
            foreach (JToken element in (JArray)json)
            {
                Item item = Item.Parse(element);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Iterate over all the names in some corpus items
        /// </summary>
        /// <param name="items">The items to iterate over (and their names)</param>
        /// <returns>An enumerable of strings contained in all the corpus items</returns>
        public static IEnumerable<string> Iterate(IEnumerable<IterableNames> items)
        {
            // Lazy: names are produced as they are enumerated, with each item's names in its own
            // order.
            foreach (var item in items)
            {
                foreach (var name in item.Names)
                {
                    yield return name;
                }
            }
        }
    }

    /// <summary>
    /// A variation of a singular item, whether it's a measurement, a unit or an ingredient. Item objects contain multiple
    /// variations so that we can move name normalization to the synthesized item level and move plurals into these variation
    /// objects.
    /// </summary>
    public class Variation
    {
        /// <summary>
        /// Normalized item object this variation belongs to
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// The name of this variation
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The plural, for example 'tablespoons'
        /// </summary>
        public string Plural { get; set; }
    }

    /// <summary>
    /// Records a single entry in the corpus, capturing its name variations. Normalization asks for the "Name and then
    /// if we have variations they'll be stored in Variations and can be checked independently.
    /// </summary>
    public class Item : IterableNames
    {
        /// <summary>
        /// Read a JSON object representing an Item in the Corpus. These objects are aggregated into an array of Items.
        /// </summary>
        /// <param name="data">A JSON object representing an individual item</param>
        /// <returns>An item containing the name and its variations (e.g. plural)</returns>
        public static Item Parse(JToken data)
        {
            // Accepts an object with name, plural and variations, a [name, plural] array, or a
            // bare string. The first variation added becomes the canonical name.
            Item item = new Item();

            JObject dataObj = data as JObject;
            if (dataObj != null)
            {
                string name = (string)dataObj["name"];
                string plural = (string)dataObj["plural"];
                item.Variations.Add(new Variation() { Item = item, Name = name, Plural = plural });

                // Look for variations
                JArray variations = dataObj["variations"] as JArray;
                if (variations != null)
                {
                    foreach (JToken variation in variations)
                    {
                        JArray variationArray = variation as JArray;
                        if (variationArray != null)
                        {
                            // Reads elements 0 and 1 of the array. A missing plural that is given
                            // as null becomes a null Plural.
                            item.Variations.Add(new Variation() { Item = item, Name = (string)variationArray[0], Plural = variationArray.Count > 1 ? (string)variationArray[1] : null });
                        }
                        else if ((string)variation != null)
                        {
                            item.Variations.Add(new Variation() { Item = item, Name = (string)variation });
                        }
                    }
                }
            }
            else
            {
                JArray dataArray = data as JArray;
                if (dataArray != null)
                {
                    item.Variations.Add(new Variation() { Item = item, Name = (string)dataArray[0], Plural = dataArray.Count > 1 ? (string)dataArray[1] : null });
                }
                else if ((string)data != null)
                {
                    item.Variations.Add(new Variation() { Item = item, Name = (string)data });
                }
            }

            // Null only when nothing was added, so any returned item has at least one variation
            // for Name and Plural to read.
            return item.Variations.Count > 0 ? item : null;
        }

        /// <summary>
        /// The canonical name 
        /// </summary>
        public string Name
        {
            get
            {
                // Index 0 is always the name from the root entry, because Parse adds it before any
                // variations.
                return Variations[0].Name;
            }
        }

        /// <summary>
        /// The plural of the canonical name
        /// </summary>
        public string Plural
        {
            get
            {
                return Variations[0].Plural;
            }
        }

        /// <summary>
        /// Return all names in the item
        /// </summary>
        public IEnumerable<string> Names
        {
            get
            {
                foreach (var variation in Variations)
                {
                    // Singular names come before plurals. A null plural is skipped, so the
                    // enumeration holds no nulls unless a name itself is null.
                    yield return variation.Name;
                    if (variation.Plural != null)
                    {
                        yield return variation.Plural;
                    }
                }
            }
        }

        /// <summary>
        /// Alternative names for this particular measurement or unit
        /// </summary>
        public List<Variation> Variations { get; set; } = new List<Variation>();
    }
}
