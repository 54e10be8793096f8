using Newtonsoft.Json.Linq;
using Paprika.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Ingredients
{
    /// <summary>
    /// Stores a "notable" variation of an ingredient, except for the base variation. This let's you
    /// store overloaded ingredients like "romaine" and then variations on that like "chopped romaine"
    /// without requiring the need for data entry writing out a bunch of combinations.
    /// </summary>
    public class IngredientVariation
    {
        /// <summary>
        /// The ingredient this is a variation of
        /// </summary>
        public Ingredient Ingredient { get; set; }

        /// <summary>
        /// The name of the variation (if name contains modifiers they'll be stripped out and added to the Modifiers list)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The plural version of the variation
        /// </summary>
        public string Plural { get; set; }

        /// <summary>
        /// The plural version of the base, if it's different (e.g. leaf vs. leaves is different when plural and singular)
        /// </summary>
        public string PluralBase { get; set; }

        /// <summary>
        /// A plural version of the modifiers for this variation for singular version's that don't have them
        /// </summary>
        public List<string> PluralModifiers { get; set; } = new List<string>();

        /// <summary>
        /// Modifiers that improve the accuracy search results that may not be apparent from the data set
        /// </summary>
        public List<string> Modifiers { get; set; } = new List<string>();

        /// <summary>
        /// The base name of the variation, if it gets stripped out into its own entry
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="ingredient">The ingredient this variation belongs to</param>
        /// <param name="name">The canonical name</param>
        /// <param name="plural">Optional plural version of the name</param>
        public IngredientVariation(Ingredient ingredient, string name, string plural)
        {
            // Set the owning object
            Ingredient = ingredient;

            // Extract any inherited modifiers
            (string extractedName, List<string> modifiers, string @base) = Extract(name);
            // Name is the joined form without separators, Base is the last component, and
            // Modifiers are all the components before it.
            Name = extractedName;
            Modifiers = modifiers;
            Base = @base;

            // Extract any modifiers from the plural (although usually they'll just be inherited unless the pluralization resulted
            // in a drastically different basename, such as leaf vs. leaves.
            if (plural != null)
            {
                (extractedName, modifiers, @base) = Extract(plural);
                Plural = extractedName;
                PluralModifiers = modifiers;
                PluralBase = @base;
            }
        }

        /// <summary>
        /// Extract modifiers from a name (for example, "chopped + romaine" would produce the name "chopped romaine", the modifiers
        /// ["chopped"] and the base name "romaine"
        /// </summary>
        /// <param name="name">The name of the variation</param>
        /// <returns>A tuple containing the new name (without separators), the modifiers and the base name</returns>
        private (string name, List<string> modifiers, string @base) Extract(string name)
        {
            // Only the exact " + " splits, with spaces on both sides. "a+b" stays a single name
            // with no base.
            string separator = " + ";
            if (name.Contains(separator))
            {
                List<string> components = name.Split(new string[] { separator }, StringSplitOptions.None).ToList();
                List<string> modifiers = components.Slice(0, components.Count - 1);
                string @base = components.Last();
                // "whole + fat + milk" gives the name "whole fat milk", the modifiers ["whole",
                // "fat"] and the base "milk". A name without the separator gives no modifiers and
                // a null base.
                return (name.Replace(separator, " "), modifiers, @base);
            }

            return (name, new List<string>(), null);
        }
    }

    /// <summary>
    /// Stores ingredients from a JSON corpus and normalizes them on demand, including searching. See the JSON to see the format of the ingredients.
    /// </summary>
    public class Ingredient : IterableNames
    {
        /// <summary>
        /// The aisle this ingredient is in (basically the categories of the JSON corpus)
        /// </summary>
        public string Aisle { get; set; }

        /// <summary>
        /// Parse an ingredient out of the corpus given a particular element (typically a string or array, but may eventually include
        /// more complication, such as allowed units on parse.
        /// </summary>
        /// <param name="aisle">The aisle the ingredient was found in</param>
        /// <param name="data">The individual element from the JSON corpus to parse out into an object</param>
        /// <returns>The ingredient parsed from the corpus</returns>
        public static Ingredient Parse(string aisle, JToken data)
        {
            // Same accepted shapes as Item.Parse. Only the object form can carry a "unit" list.
            Ingredient item = new Ingredient();
            item.Aisle = aisle;

            // Parse the root node
            JObject dataObj = data as JObject;
            if (dataObj != null)
            {
                string name = (string)dataObj["name"];
                string plural = (string)dataObj["plural"];
                item.Variations.Add(new IngredientVariation(item, name, plural));

                // Look for variations
                JArray variations = dataObj["variations"] as JArray;
                if (variations != null)
                {
                    foreach (JToken variation in variations)
                    {
                        JArray variationArray = variation as JArray;
                        if (variationArray != null)
                        {
                            item.Variations.Add(new IngredientVariation(item, (string)variationArray[0], variationArray.Count > 1 ? (string)variationArray[1] : null));
                        }
                        else if ((string)variation != null)
                        {
                            item.Variations.Add(new IngredientVariation(item, (string)variation, null));
                        }
                    }
                }

                // Look for units this element has
                JToken units = dataObj["unit"];
                if (units != null)
                {
                    // The unit value must be a JSON array of strings. Without it, Units stays an
                    // empty list.
                    item.Units = units.ToObject<List<string>>();
                }
            }
            else
            {
                // Parse the root node again if it's an array
                JArray dataArray = data as JArray;
                if (dataArray != null)
                {
                    item.Variations.Add(new IngredientVariation(item, (string)dataArray[0], dataArray.Count > 1 ? (string)dataArray[1] : null));
                }
                else if ((string)data != null)
                {
                    item.Variations.Add(new IngredientVariation(item, (string)data, null));
                }
            }

            // Don't add items to the corpus if they didn't parse into any variations
            return item.Variations.Count > 0 ? item : null;
        }

        /// <summary>
        /// The canonical name of the ingredient
        /// </summary>
        public string Name
        {
            get
            {
                // The first variation is always the root entry, because it is added before any
                // listed variations.
                return Variations[0].Name;
            }
        }

        /// <summary>
        /// The plural name of the canonical variation
        /// </summary>
        public string Plural
        {
            get
            {
                return Variations[0].Plural;
            }
        }

        /// <summary>
        /// A list of units that are allowed for this ingredient
        /// </summary>
        public List<string> Units { get; set; } = new List<string>();

        /// <summary>
        /// Return all names in the item
        /// </summary>
        public IEnumerable<string> Names
        {
            get
            {
                foreach (var variation in Variations)
                {
                    yield return variation.Name;
                    if (variation.Plural != null)
                    {
                        yield return variation.Plural;
                    }
                }
            }
        }

        /// <summary>
        /// See IngredientVariation for context on how variations are processed (but basically they allow us
        /// to have unique entries for notable ingredients in the corpus that are common enough to be different,
        /// such as salt-packed vs. salt-free
        /// </summary>
        public List<IngredientVariation> Variations { get; set; } = new List<IngredientVariation>();
    }

    /// <summary>
    /// A collection of ingredients for analysis and normalization
    /// </summary>
    public class IngredientCorpus
    {
        // Thread safe singleton
        private static readonly Lazy<IngredientCorpus> _Shared = new Lazy<IngredientCorpus>(() => {
            return new IngredientCorpus();
        });
        /// <summary>
        /// The ingredient lists are loaded once, on first access, and shared by all callers,
        /// including ParsedIngredient.Compare.
        /// </summary>
        public static IngredientCorpus Shared => _Shared.Value;

        // These are the true bulk of the corpus from which ingredients are drawn. Global modifiers are the data contained in the
        // ingredients.modifiers.json file.
        public List<Ingredient> Ingredients { get; } = new List<Ingredient>();
        public List<string> GlobalModifiers { get; } = new List<string>();

        // Modifiers listed in the ingredients.json are stored here just to make it more intuitive to know what's in the ingredient
        // source without having to look at the JSON source
        public List<string> IngredientModifiers { get; } = new List<string>();

        // Variations of ingredients with metadata such as bases and modifiers
        private Dictionary<string, IngredientVariation> Variations = new Dictionary<string, IngredientVariation>();
        private Dictionary<string, IngredientVariation> RawVariations = new Dictionary<string, IngredientVariation>();

        // Bases provide a way to check if a particular token in a given ingredient group should be labeled with a modifier, since we can't really
        // rely on things that are unknown or remain after tokenization (e.g. small, juice, fluid).
        private Dictionary<string, List<string>> Bases = new Dictionary<string, List<string>>();
        private Dictionary<string, List<IngredientVariation>> BaseVariations = new Dictionary<string, List<IngredientVariation>>();

        /// <summary>
        /// The default constructor loads the corpus from JSON
        /// </summary>
        public IngredientCorpus()
        {
            CharTokenizer tokenizer = new CharTokenizer();
            JObject root = (JObject)Corpus.LoadJson("Ingredients.ingredients.json");

            // Parse each element in root as an aisle and then its alements as
            // ingredients, nesting the classifications afterwards.
            foreach (var keyValue in root)
            {
                string aisle = keyValue.Key;
                // Every top-level key is treated as an aisle, and its value must be an array. A
                // non-array value makes the cast throw.
                foreach (var aisleItem in (JArray)keyValue.Value)
                {
                    Ingredient ingredient = Ingredient.Parse(aisle, aisleItem);
                    if (ingredient != null)
                    {
                        Ingredients.Add(ingredient);
                    }
                    else
                    {
                        // An unparsable entry is logged and skipped, so loading continues.
                        Utils.Log.Error("Error parsing ingredient.");
                    }
                }
            }

            // Load global modifiers from the corpus
            GlobalModifiers = Corpus.LoadStrings("Ingredients.modifiers.json");

            // Lookup table for variations of items (e.g. capsicum vs. bell pepper, including both singlular and
            // plural, and also normalizing the name (e.g. if it references a plural it needs to have been singlular)
            foreach (Ingredient ingredient in Ingredients)
            {
                foreach (var variation in ingredient.Variations)
                {
                    var nameTokens = tokenizer.Tokenize(variation.Name);
                    var normalizedName = string.Join(" ", nameTokens.Select(o => o.Text));

                    // Keys are tokenized text joined by single spaces. A later variation with the
                    // same key replaces an earlier one, even across ingredients.
                    Variations[normalizedName] = variation;
                    // Raw names keep the original spelling and drive autocompletion. Normalized
                    // keys drive exact lookup.
                    RawVariations[variation.Name] = variation;
                    if (variation.Plural != null)
                    {
                        var pluralTokens = tokenizer.Tokenize(variation.Plural);
                        var normalizedPlural = string.Join(" ", pluralTokens.Select(o => o.Text));

                        Variations[normalizedPlural] = variation;
                        RawVariations[variation.Plural] = variation;
                    }

                    // Load up bases, which allow us to look up ingredients by name and figure out what modifiers would be allowed
                    // for it during search (such as if "feta" had a specified "cheese" base, we could search for cheese
                    // and return "goat cheese" with the modifier "feta" when parsing it out; this allows us to put modifiers
                    // in the source data and then process context-sensitively during prediction when the modifier conflicts
                    // with an existing ingredient word.
                    if (variation.Base != null)
                    {
                        // Plural and singular bases are stored separately, so "leaf" and "leaves"
                        // each get their own base entry.
                        SaveBase(variation.Base, variation.Modifiers, variation);
                    }
                    if (variation.PluralBase != null)
                    {
                        SaveBase(variation.PluralBase, variation.PluralModifiers, variation);
                    }
                }
            }
        }

        /// <summary>
        /// Save modifiers contextually based on the base word. For example, "whole + milk" stores the modifier "whole"
        /// under the base "milk" and records the variation as one of the variations of that base.
        /// </summary>
        /// <param name="vbase">The base ingredient being stored, e.g. 'milk'</param>
        /// <param name="modifiers">The modifiers of the variation, e.g. ['whole']</param>
        /// <param name="variation">The variation of the ingredient that is being stored for reference</param>
        private void SaveBase(string vbase, List<string> modifiers, IngredientVariation variation)
        {
            // Modifiers are appended without removing duplicates, so a base shared by several
            // variations can hold the same modifier more than once.
            if (modifiers.Count > 0)
            {
                if (!Bases.ContainsKey(vbase))
                {
                    Bases[vbase] = new List<string>();
                }
                Bases[vbase].AddRange(modifiers);
                IngredientModifiers.AddRange(modifiers);
            }

            // The variation is recorded even when it has no modifiers, which lets a base with an
            // empty modifier list match it.
            if (!BaseVariations.ContainsKey(vbase))
            {
                BaseVariations[vbase] = new List<IngredientVariation>();
            }
            BaseVariations[vbase].Add(variation);
        }

        /// <summary>
        /// Find an ingredient variation given a name. This is a parsed, normalized variation of the corpus, including any metadata such as
        /// the prefix modifier (e.g. whole milk's variation of "whole" would be removed from the name, and pre-parsed out so it could be
        /// used for search or direct lookup.
        /// </summary>
        /// <param name="name">The name to look up, such as "red onion"</param>
        /// <returns>The ingredient variation with metadata</returns>
        public IngredientVariation FindIngredientVariation(string name)
        {
            string lower = name.ToLower();
            // The name is only lowercased, not tokenized, so it must already be in the
            // space-joined token form used as the key.
            if (Variations.ContainsKey(lower))
            {
                return Variations[lower];
            }
            return null;
        }

        /// <summary>
        /// Find an ingredient by looking up its base name (e.g. "milk") and comparing its modifiers.
        /// </summary>
        /// <param name="vbase">The base name</param>
        /// <param name="modifiers">The modifiers used</param>
        /// <returns>An ingredient variation with pre-parsed metadata for unit estimations and multiple form generation</returns>
        public IngredientVariation FindIngredientVariation(string vbase, List<string> modifiers)
        {
            string lower = vbase.ToLower();
            // Base keys keep the casing they have in the corpus. Only bases written in lowercase
            // there can match this lowercased lookup.
            if (BaseVariations.ContainsKey(lower))
            {
                foreach (var variation in BaseVariations[lower])
                {
                    // Order and repeats are ignored. The first variation stored under the base
                    // that matches either the singular or the plural modifier set wins.
                    if (new HashSet<string>(variation.Modifiers).SetEquals(new HashSet<string>(modifiers)))
                    {
                        return variation;
                    }
                    if (variation.PluralBase != null && new HashSet<string>(variation.PluralModifiers).SetEquals(new HashSet<string>(modifiers)))
                    {
                        return variation;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find ingredients given a partial match, great for autocompletion. The sloppy match not only includes the singular variation but it also
        /// includes the plural.
        /// </summary>
        /// <param name="value">The start of the ingredient name</param>
        /// <returns>The matching ingredient names</returns>
        public List<string> FindIngredients(string value)
        {
            string lower = value.ToLower();
            HashSet<Ingredient> ingredients = new HashSet<Ingredient>();
            // Matches prefixes against the raw names. An empty value matches every ingredient, and
            // the HashSet keeps each ingredient only once.
            foreach (var keyValue in RawVariations)
            {
                string name = keyValue.Key;
                var variation = keyValue.Value;
                // StartsWith(string) uses the current culture. Raw keys are not lowercased, so
                // capitalized corpus names don't match.
                if (name.StartsWith(lower))
                {
                    ingredients.Add(variation.Ingredient);
                }
            }

            List<string> results = new List<string>();
            foreach (Ingredient ingredient in ingredients)
            {
                foreach (var variation in ingredient.Variations)
                {
                    // At most one name is returned per ingredient: the first variation that
                    // matches, with its plural preferred over its singular. Result order follows
                    // the HashSet, not the corpus.
                    if (variation.Plural != null && variation.Plural.StartsWith(lower))
                    {
                        results.Add(variation.Plural);
                        break;
                    }
                    else if (variation.Name.StartsWith(lower))
                    {
                        results.Add(variation.Name);
                        break;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Normalize a list of ingredients, converting them into their nearest matching canonical ingredient name.
        /// </summary>
        /// <param name="ingredients">The list of ingredients</param>
        /// <returns>The normalized list of ingredients</returns>
        public List<string> NormalizeIngredients(List<string> ingredients)
        {
            List<string> names = new List<string>();
            foreach (string ingredient in ingredients)
            {
                var variation = FindIngredientVariation(ingredient);
                if (variation != null)
                {
                    // Any known variation collapses to the ingredient's canonical name. Unknown
                    // names pass through unchanged.
                    names.Add(variation.Ingredient.Name);
                }
                else
                {
                    names.Add(ingredient);
                }
            }

            return names;
        }

        /// <summary>
        /// Get the bases for a modifier token. This is used to understand whether or not to assimilate a token into the modifiers under constraint conditions.
        /// (For example, an ingredient of "milk" could be both a base token as well as a modifier, so we need to know what the base ingredient is in order to
        /// know whether or not we're modifying the same base ingredient or its an independent ingredient.)
        /// </summary>
        /// <param name="base">The base to check</param>
        /// <returns>A copy of the modifiers stored for the base</returns>
        private List<string> GetModifiersForBase(string @base)
        {
            if (Bases.ContainsKey(@base))
            {
                // Returns a copy, so callers can remove entries without changing the stored bases.
                return new List<string>(Bases[@base]);
            }

            return new List<string>();
        }

        /// <summary>
        /// Get the modifiers allowed for an ingredient token. This looks up the token's variation and its base, takes the modifiers
        /// stored for that base, and removes any modifiers already included in the variation itself (to prevent artificial stacking
        /// of modifiers).
        /// </summary>
        /// <param name="token">The name of the token to analyzed for modifiers based on the Ingredient objects known</param>
        /// <returns>The modifiers of the base that the variation doesn't already have</returns>
        public List<string> GetModifiersForToken(string token)
        {
            List<string> modifiers = new List<string>();
            string baseText = null;
            List<string> baseModifiers = new List<string>();

            var variation = FindIngredientVariation(token);
            if (variation != null)
            {
                // Compares the token as given with the extracted plural. A token that matches only
                // by case is treated as the singular.
                if (token == variation.Plural)
                {
                    modifiers = variation.PluralModifiers;
                    baseText = variation.PluralBase;
                }
                else
                {
                    modifiers = variation.Modifiers;
                    baseText = variation.Base;
                }
            }

            if (baseText != null)
            {
                baseModifiers = GetModifiersForBase(baseText);
            }
            else
            {
                // Without a variation base, the token itself is tried as a base, which covers a
                // bare base word such as "milk".
                baseModifiers = GetModifiersForBase(token);
            }

            // Remove duplicates
            foreach (string mod in modifiers)
            {
                if (baseModifiers.Contains(mod))
                {
                    // Remove drops only the first occurrence, so a modifier stored twice under the
                    // base still appears once in the result.
                    baseModifiers.Remove(mod);
                }
            }

            return baseModifiers;
        }
    }

    /// <summary>
    /// Represents a standard ingredient description, broken down into modifiers and the ingredient itself
    /// </summary>
    public class ParsedIngredient
    {
        // List of modifiers, optional, that should be placed before the ingredient, e.g. "chopped onion"
        // has modifiers ["chopped"]
        public List<string> Modifiers { get; set; }

        // List of strings of ingredients
        public List<string> Ingredients { get; set; }

        // Whether the ingredient is optional (they're grouped together based on ingredient group)
        public bool Optional { get; set; }

        /// <summary>
        /// Combine the list of ingredients into a joined together string
        /// </summary>
        public string Ingredient
        {
            get
            {
                return string.Join(" ", Ingredients);
            }
        }

        /// <summary>
        /// Combine the modifiers into a joined together string
        /// </summary>
        public string Modifier
        {
            get
            {
                return string.Join(" ", Modifiers);
            }
        }

        /// <summary>
        /// Default initializer to save space
        /// </summary>
        public ParsedIngredient(List<string> modifiers, List<string> ingredients, bool optional = false)
        {
            Modifiers = modifiers;
            Ingredients = ingredients;
            Optional = optional;
        }

        /// <summary>
        /// Normalize and compare ingredients
        /// </summary>
        /// <param name="ingredient">The ingredient to compare against this one for normalized match</param>
        /// <returns>Whether or not the ingredients are the same (may include an ingredient that still needs to be normalized or autocomplete)</returns>
        public bool Compare(ParsedIngredient ingredient)
        {
            // Compare optional status
            if (Optional != ingredient.Optional)
            {
                return false;
            }

            // Simple comparison on modifiers
            if (!new HashSet<string>(Modifiers).SetEquals(new HashSet<string>(ingredient.Modifiers)))
            {
                return false;
            }

            // Compare ingredients by normalizing them and then performing comparison
            List<string> normalized1 = IngredientCorpus.Shared.NormalizeIngredients(Ingredients);
            List<string> normalized2 = IngredientCorpus.Shared.NormalizeIngredients(ingredient.Ingredients);
            // Both lists are reduced to canonical names before comparing, so "scallions" and
            // "green onion" can match when they belong to one ingredient. Order and repeats are
            // ignored.
            if (!new HashSet<string>(normalized1).SetEquals(new HashSet<string>(normalized2)))
            {
                return false;
            }

            return true;
        }
    }
}
