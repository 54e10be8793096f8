/*
 * Holds one parsed ingredient entry, meaning its ingredient elements, the modifiers attached to
 * them and an optional flag, and turns it into ParsedIngredient results. Elements flattens
 * everything back into source order for text work. GenerateIngredients expands each modifier group
 * through ModifierGroup.GenerateModifiers. It emits one result per optional modifier, each paired
 * with every mandatory modifier, or a single result when there is nothing optional.
 */
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Ingredients
{
    public class IngredientNode : Node
    {
        /// <summary>
        /// Mixes plain Element modifiers with ModifierGroup trees; only the groups contribute names
        /// in GenerateIngredients, while Elements reads both kinds.
        /// </summary>
        public List<Node> Modifiers { get; set; } = new List<Node>();
        public List<Element> Ingredients { get; set; } = new List<Element>();
        public bool Optional { get; set; } = false;

        public IngredientNode(Element element)
        {
            Ingredients.Add(element);
        }

        /// <summary>
        /// Returns modifier and ingredient elements as one list ordered by each element's Index, so
        /// callers get the pieces in reading order even though modifiers and ingredients are stored
        /// apart.
        /// </summary>
        public List<Element> Elements
        {
            get
            {
                List<Element> elements = new List<Element>();
                foreach (Node node in Modifiers)
                {
                    if (node is ModifierGroup group)
                    {
                        elements.AddRange(group.Elements);
                    }
                    else if (node is Element element)
                    {
                        elements.Add(element);
                    }
                }
                foreach (Element ingredient in Ingredients)
                {
                    elements.Add(ingredient);
                }
                // Re-sort since adding modifiers may have messed us up
                elements.Sort((x, y) => {
                    return x.Index.CompareTo(y.Index);
                });
                return elements;
            }
        }

        public List<ParsedIngredient> GenerateIngredients()
        {
            bool optional = Optional;
            List<string> ingredientTokens = Ingredients.Select(o => o.Token).ToList();
            List<ModifierNode> allModifiers = new List<ModifierNode>();
            foreach (Node node in Modifiers)
            {
                if (node is ModifierGroup group)
                {
                    allModifiers.AddRange(group.GenerateModifiers());
                }
            }

            List<ModifierNode> mandatoryFilters = allModifiers.Where(o => o.Optional == false).ToList();
            List<ModifierNode> optionalFilters = allModifiers.Where(o => o.Optional == true).ToList();

            List<ParsedIngredient> ingredients = new List<ParsedIngredient>();
            if (allModifiers.Count > 0)
            {
                if (optionalFilters.Count > 0)
                {
                    for (int i = 0; i < optionalFilters.Count; i++)
                    {
                        ModifierNode optionalModifier = optionalFilters[i];
                        if (!optional)
                        {
                            // Only the first optional modifier keeps the node's own flag; later
                            // alternatives are marked optional, and once true the flag stays true.
                            // Example: mandatory fresh with optional basil and parsley gives
                            // [fresh, basil] not optional, then [fresh, parsley] optional.
                            optional = (i > 0);
                        }
                        List<ModifierNode> optionalModifierList = mandatoryFilters.Concat(new List<ModifierNode>() { optionalModifier }).ToList();
                        ParsedIngredient ingredient = new ParsedIngredient(Deduplicate(optionalModifierList.Select(o => o.Name).ToList()), ingredientTokens, optional);
                        ingredients.Add(ingredient);
                    }
                }
                else
                {
                    ParsedIngredient ingredient = new ParsedIngredient(Deduplicate(mandatoryFilters.Select(o => o.Name).ToList()), ingredientTokens, optional);
                    ingredients.Add(ingredient);
                }
            }
            else
            {
                // With no modifier groups a single result with an empty name list is still
                // returned, so the list is never empty.
                ParsedIngredient ingredient = new ParsedIngredient(new List<string>(), ingredientTokens, optional);
                ingredients.Add(ingredient);
            }

            return ingredients;
        }

        /// <summary>
        /// Keeps the first occurrence of each name and preserves the original order of the names it
        /// keeps.
        /// </summary>
        private List<string> Deduplicate(List<string> items)
        {
            List<string> deduped = new List<string>();
            foreach (string item in items)
            {
                if (!deduped.Contains(item))
                {
                    deduped.Add(item);
                }
            }
            return deduped;
        }
    }
}
