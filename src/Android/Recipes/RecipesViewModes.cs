/*
 * Keeps the recipe view modes in display order and maps each one to a localized title. Titles is
 * built from All after All is set, so a title's index matches its mode's index.
 */
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Utils;

namespace Paprika.Android.Recipes
{
    public static class RecipesViewModes
    {
		public static List<RecipesViewMode> All = new List<RecipesViewMode>
		{
			RecipesViewMode.List,
			RecipesViewMode.Grid,
		};

		public static string[] Titles = All.Select(o => o.GetTitle()).ToArray();

		public static string GetTitle(this RecipesViewMode mode)
		{
			switch (mode)
			{
				default:
					return null;

				case RecipesViewMode.List:
					return Localized.List;

				case RecipesViewMode.Grid:
					return Localized.Grid;
			}
		}
	}
}
