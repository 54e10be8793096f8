/*
 * Checks ingredient line handling: parsing a line into amount, unit, name and modifier, scaling by
 * a fraction, converting between US and metric units, and consolidating grocery items. It also
 * checks the exact Fraction arithmetic these rely on. Each test works in memory on literal strings
 * through the shared IngredientExtractor and GroceryManager instances.
 */
using System;
using System.Collections.Generic;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Models;
using Xunit;

namespace App.Tests
{
    public class IngredientTests
    {
        /// <summary>
        /// The empty line checks that scaling keeps blank lines in place.
        /// </summary>
        const string Lines = "2 1/2 cups flour, sifted\n2 tsp vanilla extract\n\n6 eggs\n1/2 cup butter, melted";

        [Fact]
        public void LineIsParsedIntoAmountUnitNameAndModifier()
        {
            var group = IngredientExtractor.Shared.Extract("2 1/2 cups flour, sifted");

            // The mixed number "2 1/2" is parsed to 5/2.
            Assert.Equal(Fraction.ParseFraction("5/2"), group.Amount.Quantity);
            Assert.Equal("cups", group.Amount.Measurement);
            Assert.Equal("2 1/2 cups", group.Quantity);
            var ingredient = Assert.Single(group.Ingredients);
            Assert.Equal("flour", ingredient.Ingredient);
            Assert.Equal("sifted", ingredient.Modifier);
            // The comma is read as a thousands separator, so "1,000" gives 1000.
            Assert.Equal(Fraction.ParseNumber("1000"), IngredientExtractor.Shared.Extract("1,000 g flour").Amount.Quantity);
        }

        [Fact]
        public void RecipeIngredientsAreScaledWithFractionsWrittenOut()
        {
            var recipe = new Recipe { Ingredients = Lines, Scale = "2" };
            // Doubling turns 2 tsp into 4 tsp, which is written as 1 1/3 tbsp (4/3 of 3 tsp); 1/2
            // cup becomes the singular "1 cup".
            Assert.Equal("5 cups flour, sifted\n1 1/3 tbsp vanilla extract\n\n12 eggs\n1 cup butter, melted", recipe.GetScaledIngredients());

            recipe.Scale = "1/3";
            // At 1/3, 2 1/2 cups becomes 5/6 cup and 6 eggs become 2.
            Assert.Equal("5/6 cup flour, sifted\n2/3 tsp vanilla extract\n\n2 eggs\n1/6 cup butter, melted", recipe.GetScaledIngredients());
        }

        [Fact]
        public void MeasurementsAreConvertedBetweenUsAndMetric()
        {
            var recipe = new Recipe { Ingredients = "2 1/2 cups flour\n1 lb ground beef" };
            Assert.Equal("591.47 milliliters flour\n453.59 g ground beef", recipe.GetScaledIngredients(MeasurementSystem.Metric));

            recipe.Ingredients = "500 ml milk\n1 kg flour";
            // Metric amounts are converted back into mixed fractions, such as 500 ml to 2 1/9
            // cups.
            Assert.Equal("2 1/9 cups milk\n2 1/5 lbs flour", recipe.GetScaledIngredients(MeasurementSystem.Standard));
        }

        [Fact]
        public void LinesNamingTheSameIngredientBecomeOneGroceryLine()
        {
            var items = GroceryManager.Shared.CreateGroceryItems(new List<(string, string)> { ("1 cup flour", "Bread"), ("3 eggs", "Cake"), ("2 tbsp flour", "Cake") });
            Assert.Equal("Baking Goods", items[0].AisleName);

            var lines = new IngredientConsolidator<GroceryItem>().Consolidate(items);

            Assert.Equal(2, lines.Count);
            Assert.Equal(2, lines[0].Items.Count);
            // 1 cup plus 2 tbsp is 1 1/8 cups, since 2 tbsp is 1/8 of a 16-tbsp cup.
            Assert.Equal("1 1/8 cups", lines[0].Quantity);
            Assert.Equal("flour", lines[0].Ingredient);
        }

        [Fact]
        public void LineWithoutIngredientKeepsItsAmountAndEmptyLinePassesThrough()
        {
            var group = IngredientExtractor.Shared.Extract("a pinch of");
            Assert.Empty(group.Ingredients);
            Assert.Equal("", group.Ingredient);
            // The article "a" is read as the quantity 1.
            Assert.Equal(new Fraction(1), group.Amount.Quantity);
            Assert.Equal("pinch", group.Amount.Measurement);

            Assert.Null(IngredientExtractor.Shared.Extract("").Amount);
            // Scaling by 2 turns "a" into 2 and makes the unit plural.
            Assert.Equal("2 pinches of\n", new IngredientScaler().Scale("a pinch of\n", new Fraction(2)));
        }

        [Fact]
        public void FractionRules()
        {
            // Amounts are compared with == when consolidating, so equal values must be equal.
            Assert.True(Fraction.ParseFraction("2/4") == Fraction.ParseNumber("0.5"));
            Assert.Equal(Fraction.ParseFraction("2/3"), Fraction.ParseFraction("⅔"));
            Assert.Equal(Fraction.ParseFraction("3/2"), Fraction.ParseMixed("1", "½"));
            Assert.Equal(new Fraction(12), Fraction.ParseAmount("dozen"));
            Assert.Null(Fraction.ParseFraction("3/0"));
            Assert.Null(Fraction.ParseAmount("few"));
            // Conversion ratios come from doubles.
            Assert.Equal(Fraction.ParseFraction("1/48"), Fraction.ParseDouble(1 / 48.0));
            // Pi is approximated with a denominator of at most 16, giving 22/7, written as 3 1/7.
            Assert.Equal("3 1/7", Fraction.ParseDouble(Math.PI).ToFractionString(16));
            // Decimal output is rounded to two places.
            Assert.Equal("0.33", Fraction.ParseFraction("1/3").ToDecimalString());
        }
    }
}
