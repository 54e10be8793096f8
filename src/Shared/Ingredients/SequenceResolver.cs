/*
 * Chooses one tag for each element the tagger left with several candidate tags. It walks the
 * sequence's elements with an ElementMatcher, skips unambiguous ones, and applies rules for each
 * exact combination of candidate tags. The rules look at neighbouring elements, the ingredient
 * corpus and the tokens "a", "an", "of", "and", "or" and ",". Combinations not handled here keep
 * no selection, so Element.Tag reports the first candidate. Resolve runs inside Sequence.Finalize
 * after the elements have been linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Ingredients;

class SequenceResolver
{
    public void Resolve(Sequence sequence)
    {
        var matcher = new ElementMatcher(sequence.Elements);
        while (matcher.IsValid())
        {
            var element = matcher.ElementAt(0);
            var token = element.Token;

            if (element.IsAmbiguous == false)
            {
                matcher.Index += 1;
                continue;
            }

            // A leading "a" or "an" counts as an Amount; anywhere else it becomes Other.
            if (token == "a" || token == "an")
            {
                if (element.Index == 0)
                {
                    element.Select(Tag.Amount);
                }
                else
                {
                    element.Select(Tag.Other);
                }
            }
            else
            {
                if (true == element.HasAllTags(Tag.Modifier, Tag.Ingredient))
                {
                    var selected = Tag.Ingredient;
                    var assigned = false;

                    // A unit among those Collect returns that the corpus lists for this ingredient
                    // confirms the Ingredient tag.
                    var unitsNear = matcher.Collect(Tag.Unit);
                    var ingredient = IngredientCorpus.Shared.FindIngredientVariation(element.Token);
                    if (ingredient != null)
                    {
                        foreach (var unitElement in unitsNear)
                        {
                            var possibleUnit = unitElement.Token;

                            if (ingredient.Ingredient.Units.Contains(possibleUnit))
                            {
                                selected = Tag.Ingredient;
                                assigned = true;
                            }
                        }
                    }

                    // Otherwise the matcher searches for an Ingredient forwards, then backwards,
                    // with Modifier as the tags argument and "(" as an end token. A hit turns this
                    // element into a Modifier; with none it stays an Ingredient.
                    if (assigned == false)
                    {
                        if (matcher.Search(Tag.Ingredient, Direction.Forwards, tags: new List<Tag> { Tag.Modifier }, endSearchTokens: new List<string>{"("}))
                        {
                            selected = Tag.Modifier;
                        }
                        else if (matcher.Search(Tag.Ingredient, Direction.Backwards, new List<Tag> { Tag.Modifier }, null, new List<string>{"("}))
                        {
                            selected = Tag.Modifier;
                        }
                        else
                        {
                            selected = Tag.Ingredient;
                        }
                    }

                    // This check overrides everything above. When another element is the base
                    // whose modifiers cover every other ingredient candidate, this element becomes
                    // a Modifier even if a unit confirmed it.
                    var modifierBase = FindBaseForModifiers(sequence);
                    if (modifierBase != null && element != modifierBase)
                    {
                        element.Select(Tag.Modifier);
                    }
                    else
                    {
                        element.Select(selected);
                    }
                }
                else if (true == element.HasAllTags(Tag.Unit, Tag.Ingredient) ||
                         true == element.HasAllTags(Tag.Unit, Tag.Modifier, Tag.Ingredient))
                {
                    var forcedTag = false;

                    // An ingredient among those Collect returns whose corpus units include this
                    // token forces Unit.
                    var ingredientsNear = matcher.Collect(Tag.Ingredient);
                    foreach (var ingredientElement in ingredientsNear)
                    {
                        var ingredient = IngredientCorpus.Shared.FindIngredientVariation(ingredientElement.Token);
                        if (ingredient == null) continue;
                        if (false == ingredient.Ingredient.Units.Contains(element.Token)) continue;

                        element.Select(Tag.Unit);
                        forcedTag = true;
                    }

                    // Without that evidence, Unit is chosen in two cases: the Prev check finds an
                    // Ingredient, or a Next check finds "of", then "and", a unit and "of", then an
                    // Instruction. Otherwise the element is an Ingredient.
                    if (forcedTag == false)
                    {
                        if (matcher.Tag(Tag.Ingredient).Prev())
                        {
                            element.Select(Tag.Unit);
                        }
                        else if (matcher.Token("of").Next())
                        {
                            element.Select(Tag.Unit);
                        }
                        else if (matcher.Token("and").Tag(Tag.Unit).Token("of").Next())
                        {
                            element.Select(Tag.Unit);
                        }
                        else if (matcher.Tag(Tag.Instruction).Next())
                        {
                            element.Select(Tag.Unit);
                        }
                        else
                        {
                            element.Select(Tag.Ingredient);
                        }
                    }
                }
                else if (true == element.HasAllTags(Tag.Modifier, Tag.Instruction))
                {
                    // The element is a Modifier only if some collected ingredient lists it among
                    // its corpus modifiers.
                    var ingredientsNear = matcher.Collect(Tag.Ingredient);

                    var isModifier = false;
                    foreach (var ingredientElement in ingredientsNear)
                    {
                        var modifiers = IngredientCorpus.Shared.GetModifiersForToken(ingredientElement.Token);
                        if (modifiers.Contains(element.Token))
                        {
                            isModifier = true;
                            break;
                        }
                    }

                    if (isModifier)
                    {
                        element.Select(Tag.Modifier);
                    }
                    else
                    {
                        element.Select(Tag.Instruction);
                    }
                }
                else if (true == element.HasAllTags(Tag.Measurement, Tag.Unit, Tag.Ingredient))
                {
                    // A Number or Fraction found by the Prev check makes it a Measurement. An
                    // Ingredient found there makes it a Unit.
                    if (matcher.Tag(Tag.Number, Tag.Fraction).Prev())
                    {
                        element.Select(Tag.Measurement);
                    }
                    else if (matcher.Tag(Tag.Ingredient).Prev())
                    {
                        element.Select(Tag.Unit);
                    }
                    else
                    {
                        element.Select(Tag.Ingredient);
                    }
                }
                else if (true == element.HasAllTags(Tag.Modifier, Tag.Unit))
                {
                    // Unit is chosen in three cases: a Prev number or fraction with no Next unit;
                    // a Prev comma with a Next instruction; or a Prev "or" with no Next
                    // ingredient. Otherwise it is a Modifier.
                    if (matcher.Tag(Tag.Number, Tag.Fraction).Prev() && !matcher.Tag(Tag.Unit).Next())
                    {
                        element.Select(Tag.Unit);
                    }
                    else if (matcher.Token(",").Prev() && matcher.Tag(Tag.Instruction).Next())
                    {
                        element.Select(Tag.Unit);
                    }
                    else if (matcher.Token("or").Prev() && !matcher.Tag(Tag.Ingredient).Next())
                    {
                        element.Select(Tag.Unit);
                    }
                    else
                    {
                        element.Select(Tag.Modifier);
                    }
                }
            }
            // Every path advances by one, so each element is visited once.
            matcher.Index += 1;
        }
    }

    /// <summary>
    /// Returns the first element with an Ingredient candidate whose corpus modifiers contain the
    /// token of every other such element. It returns null when there is no other such element. For
    /// candidates "x" and "y", if the modifiers for "y" include "x" but not the reverse, "y" is
    /// returned. Candidates come from Tags rather than selections, so tags already selected by
    /// Resolve do not change the result.
    /// </summary>
    Element FindBaseForModifiers(Sequence sequence)
    {
        var ingredients = sequence.Elements.Where(o => o.HasTag(Tag.Ingredient));
        foreach (var ingredient in ingredients)
        {
            var modifiers = IngredientCorpus.Shared.GetModifiersForToken(ingredient.Token);

            var others = ingredients.Where(o => o != ingredient);

            var foundOthers = others.Count() > 0;
            foreach (var other in others)
            {
                if (modifiers.Contains(other.Token) == false)
                {
                    foundOthers = false;
                }
            }

            if (foundOthers)
            {
                return ingredient;
            }
        }
        return null;
    }
}
