/*
 * Maps recipe search contexts, recipe sort orders and category filters to column names, recipe
 * field text, localized titles and icon ids. RecipeSearchContexts.Load turns the saved search
 * setting into a list of contexts, falling back to Name alone. Each static All list gives its
 * options in a fixed order, and each Titles array holds the matching titles at the same indexes.
 */
using System.Collections.Generic;
using System.Linq;

using Paprika.Shared.Database.Comparers;

namespace Paprika.Shared.Database.Queries
{
	public static class RecipeSearchContextExtensions
	{
		/// <summary>
		/// Returns the lowercase column name for a context, so SourceUrl gives "source_url";
		/// unknown contexts give null. GetColumn, GetText and GetTitle switch over the same seven
		/// contexts, so a new context must be added to all three.
		/// </summary>
		public static string GetColumn (this Paprika.Shared.Database.Queries.RecipeSearchContext context)
		{
			switch (context) 
			{
				case RecipeSearchContext.Name:
					return "name";
				case RecipeSearchContext.Ingredient:
					return "ingredients";
				case RecipeSearchContext.Directions:
					return "directions";
				case RecipeSearchContext.Description:
					return "description";
				case RecipeSearchContext.Notes:
					return "notes";
				case RecipeSearchContext.Source:
					return "source";
				case RecipeSearchContext.SourceUrl:
					return "source_url";
				default: return null;
			}
		}

		/// <summary>
		/// Reads the recipe field that matches the context. The recipe must be non-null for every
		/// listed context; an unknown context returns null without touching it.
		/// </summary>
		public static string GetText (this Paprika.Shared.Database.Queries.RecipeSearchContext context, Paprika.Shared.Models.Recipe recipe)
		{
			switch (context) 
			{
				case RecipeSearchContext.Name:
					return recipe.Name;
				case RecipeSearchContext.Ingredient:
					return recipe.Ingredients;
				case RecipeSearchContext.Directions:
					return recipe.Directions;
				case RecipeSearchContext.Description:
					return recipe.Description;
				case RecipeSearchContext.Notes:
					return recipe.Notes;
				case RecipeSearchContext.Source:
					return recipe.Source;
				case RecipeSearchContext.SourceUrl:
					return recipe.SourceUrl;
				default: return null;
			}
		}

		/// <summary>
		/// Localized label for each context, used to build Titles below; null for unknown values.
		/// </summary>
		public static string GetTitle (this Paprika.Shared.Database.Queries.RecipeSearchContext context)
		{
			switch (context) 
			{
				case RecipeSearchContext.Name:
					return Utils.Localized.Name;
				case RecipeSearchContext.Ingredient:
					return Utils.Localized.Ingredients;
				case RecipeSearchContext.Directions:
					return Utils.Localized.Directions;
				case RecipeSearchContext.Description:
					return Utils.Localized.Description;
				case RecipeSearchContext.Notes:
					return Utils.Localized.Notes;
				case RecipeSearchContext.Source:
					return Utils.Localized.Source;
				case RecipeSearchContext.SourceUrl:
					return Utils.Localized.SourceUrl;
				default: return null;
			}
		}
	}

	public static class RecipeSearchContexts
	{
		/// <summary>
		/// Parses each saved name with Enums.Parse, keeping the saved order and any duplicates. A
		/// null setting and an empty list both yield a list holding only Name, so the result always
		/// has at least one context.
		/// </summary>
		public static List<Paprika.Shared.Database.Queries.RecipeSearchContext> Load()
		{
			var values = Utils.Settings.RecipeSearchContext;

			if (values == null)
			{
				return new List<Paprika.Shared.Database.Queries.RecipeSearchContext>() 
				{
					Paprika.Shared.Database.Queries.RecipeSearchContext.Name
				};
			}

			var contexts = values
				.Select(x => Utils.Enums.Parse<Paprika.Shared.Database.Queries.RecipeSearchContext> (x))
				.ToList();

			if (contexts.Count == 0)
			{
				return new List<Paprika.Shared.Database.Queries.RecipeSearchContext>() 
				{ 
					Paprika.Shared.Database.Queries.RecipeSearchContext.Name 
				};
			}

			return contexts;
		}

		/// <summary>
		/// All seven contexts; Titles below is built from this list and must stay declared after
		/// it.
		/// </summary>
		public static List<Paprika.Shared.Database.Queries.RecipeSearchContext> All = new List<Paprika.Shared.Database.Queries.RecipeSearchContext>()
			{ 
				Paprika.Shared.Database.Queries.RecipeSearchContext.Name, 
				Paprika.Shared.Database.Queries.RecipeSearchContext.Ingredient,
				Paprika.Shared.Database.Queries.RecipeSearchContext.Directions,
				Paprika.Shared.Database.Queries.RecipeSearchContext.Description,
				Paprika.Shared.Database.Queries.RecipeSearchContext.Notes,
				Paprika.Shared.Database.Queries.RecipeSearchContext.Source,
				Paprika.Shared.Database.Queries.RecipeSearchContext.SourceUrl
			};

		public static string[] Titles = All.Select(o => o.GetTitle()).ToArray ();
	}

	public static class RecipeSortOrders
	{
		/// <summary>
		/// Label for each of the three sort orders; null for any other value.
		/// </summary>
		public static string GetTitle (this Paprika.Shared.Database.Queries.RecipeSortOrder order)
		{
			switch (order) 
			{
				case RecipeSortOrder.Name:
					return Utils.Localized.Name;
				case RecipeSortOrder.Rating:
					return Utils.Localized.Rating;
				case RecipeSortOrder.MostRecent:
					return Utils.Localized.MostRecent;

				default: return null;
			}
		}

		public static List<Paprika.Shared.Database.Queries.RecipeSortOrder> All = new List<Paprika.Shared.Database.Queries.RecipeSortOrder>() 
			{ 
				Paprika.Shared.Database.Queries.RecipeSortOrder.Name, 
				Paprika.Shared.Database.Queries.RecipeSortOrder.Rating, 
				Paprika.Shared.Database.Queries.RecipeSortOrder.MostRecent 
			};

		public static string[] Titles = All.Select(o => o.GetTitle()).ToArray ();
	}

	public static class CategoryFilterExtensions
	{
		/// <summary>
		/// Localized title for each of the seven filters; null for any other value.
		/// </summary>
		public static string GetTitle (this Paprika.Shared.Database.Queries.CategoryFilter filter)
		{
			switch (filter) 
			{
				case CategoryFilter.AllRecipes:
					return Utils.Localized.AllRecipes;
				case CategoryFilter.MostRecent:
					return Utils.Localized.MostRecent;
				case CategoryFilter.TopRated:
					return Utils.Localized.TopRated;
				case CategoryFilter.Favorites:
					return Utils.Localized.Favorites;
				case CategoryFilter.Uncategorized:
					return Utils.Localized.Uncategorized;
				case CategoryFilter.Trash:
					return Utils.Localized.Trash;
				case CategoryFilter.None:
					return Utils.Localized.None;
				default: 
					return null;
			}
		}

		/// <summary>
		/// Returns an integer icon id for each filter; an unknown filter gets the same id as None.
		/// </summary>
		public static int GetIcon (this Paprika.Shared.Database.Queries.CategoryFilter filter)
		{
			switch (filter) 
			{
				case CategoryFilter.AllRecipes:
					return 2131230888;
				case CategoryFilter.MostRecent:
					return 2131230907;
				case CategoryFilter.TopRated:
					return 2131230912;
				case CategoryFilter.Favorites:
					return 2131230883;
				case CategoryFilter.Uncategorized:
					return 2131230918;
				case CategoryFilter.Trash:
					return 2131230876;
				case CategoryFilter.None:
					return 2131230884;
				default: 
					return 2131230884;
			}
		}
	}
}
