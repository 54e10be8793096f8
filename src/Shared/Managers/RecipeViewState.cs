/*
 * Per-recipe screen state kept in memory while pinned: ingredients or directions tab, scroll
 * offsets, and an optional measurement system.
 */
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Models;

namespace Paprika.Shared.Managers
{
    class RecipeViewState
    {
        public bool IsShowingIngredients { get; set; } = true;
        public int AppBarLayoutScrollYOffset { get; set; }
        public int IngredientsScrollYOffset { get; set; }
        public int DirectionsScrollYOffset { get; set; }
        public MeasurementSystem? MeasurementSystem { get; set; }
    }
}
