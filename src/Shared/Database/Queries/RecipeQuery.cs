/*
 * Decides which recipes a list shows and in what order. Evaluate tests one recipe at a time
 * against the status, trash, pin, category and search settings held in the properties, and
 * Comparer picks an ordering from the category or the sort order. Category membership is fetched
 * per recipe through Repository.Recipes, so under a category filter each evaluated recipe costs
 * one lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database.Comparers;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
    public class RecipeQuery : Query
    {
        public string SearchText { get; set; } = "";
        public List<RecipeSearchContext> SearchContext { get; set; } = RecipeSearchContexts.Load();
        public bool IsSearching { get; set; }
        /// <summary>
        /// Category and SearchCategory are typed object because they hold a CategoryFilter value, a
        /// single RecipeCategory or a List&lt;RecipeCategory&gt;; the switch in Evaluate has no
        /// default, so any other value lets every recipe through the category step.
        /// </summary>
        public object SearchCategory { get; set; } = CategoryFilter.AllRecipes;
        public object Category { get; set; } = CategoryFilter.AllRecipes;
        public RecipeSortOrder SortOrder { get; set; }
        public bool MatchAllCategories { get; set; } = true;
        public bool IsPinned { get; set; } = false;

        public override bool Evaluate(object obj)
        {
            var recipe = (Recipe) obj;
            if (recipe.Status == "deleted") return false;
            // Trash is decided from Category even while searching, so a search started from Trash
            // sees only trashed recipes, and a search started anywhere else never sees them.
            if (Category is CategoryFilter categoryFilter && categoryFilter == CategoryFilter.Trash)
            {
                if (!recipe.InTrash) return false;
            } 
            else if (recipe.InTrash) return false;
            if (IsPinned && !recipe.IsPinned) return false;

            // While searching, SearchCategory replaces Category only for this category step.
            var category = IsSearching ? SearchCategory : Category;
            switch (category)
            {
                case CategoryFilter.Favorites:
                    if (!recipe.OnFavorites) return false;
                    break;
                case CategoryFilter.Uncategorized:
                    if (Repository.Recipes.FetchCategoryUidsForRecipe(recipe).ToList().Count > 0)
                        return false;
                    break;
                case RecipeCategory recipeCategory:
                    var catUids = Repository.Recipes.FetchCategoryUidsForRecipe(recipe).ToList();
                    if (!catUids.Contains(recipeCategory.Uid))
                        return false;
                    break;
                case List<RecipeCategory> recipeCategories:
                    var uids = Repository.Recipes.FetchCategoryUidsForRecipe(recipe).ToList();
                    if (MatchAllCategories)
                    {
                        // Example: selected {A, B}, recipe in {A, C}: the intersection is {A},
                        // count 1 against 2, so the recipe is excluded when all categories must
                        // match, but kept in any-match mode, where only an empty intersection
                        // excludes. Intersect drops duplicate uids, so a list naming the same
                        // category twice can never satisfy match-all.
                        if (recipeCategories.Select(o => o.Uid).Intersect(uids).Count() != recipeCategories.Count)
                            return false;
                    }
                    else
                    {
                        if (recipeCategories.Select(o => o.Uid).Intersect(uids).Count() == 0)
                            return false;
                    }
                    break;
            }
            
            if (!String.IsNullOrEmpty(SearchText))
            {
                var found = false;
                // The search text is split on whitespace with empty pieces dropped. A recipe
                // passes if any one word appears, ignoring case, anywhere in the text of any
                // search context; for example "soup beef" keeps a recipe whose name contains
                // "Soup" even if nothing mentions beef.
                var words = SearchText.Split(StringSeparator.Whitespace).Where(w => w.Length > 0).ToArray();
                foreach (var context in SearchContext)
                {
                    var text = context.GetText(recipe);
                    foreach (var word in words)
                    {
                        if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                // Text made only of whitespace leaves words empty, so the search filters nothing.
                if (!found && words.Length > 0) return false;
            }
            
            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                // The MostRecent and TopRated categories force newest-first or highest-rated-first
                // ordering and override SortOrder.
                switch (Category)
                {
                    case CategoryFilter.MostRecent:
                        return new DateTimeComparer<Recipe>(o => o.Created, false);
                    case CategoryFilter.TopRated:
                        return new LongComparer<Recipe>(o => o.Rating, false);
                }
                
                switch (SortOrder)
                {
                    case RecipeSortOrder.Name:
                        return new StringComparer<Recipe>(o => o.Name);
                    case RecipeSortOrder.MostRecent:
                        return new DateTimeComparer<Recipe>(o => o.Created, false);
                    case RecipeSortOrder.Rating:
                        return new LongComparer<Recipe>(o => o.Rating, false);
                    default:
                        // Any other sort order yields no comparer.
                        return null;
                }
            }
        }
    }
}
