/*
 * Edits recipe search options: which search contexts are active, a category filter, and whether
 * several categories must all match or any one. The constructor packs its inputs into the
 * fragment's argument bundle, and OnCreateDialog unpacks them into fields. Two child dialogs edit
 * the contexts and categories and report back through the Callback interfaces implemented here,
 * and each report refreshes the matching button text. On Save, the selected flags are turned back
 * into contexts and sent, with the category and match mode, to the target fragment's Callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Base;
using Paprika.Android.Categories;
using Paprika.Android.Extensions;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Paprika.Android.Recipes
{
	public class RecipeSearchOptionsFragment : DialogFragment, ChooseCategoriesFragment.Callback, RecipeSearchContextFragment.Callback
	{
		/// <summary>
		/// Implemented by the target fragment, which receives the chosen options when Save is
		/// pressed.
		/// </summary>
		public interface Callback
		{
			void SearchOptionsChanged(List<RecipeSearchContext> contexts, object category, bool matchAllCategories);
		}

		// Inputs:
		public RecipeSearchOptionsFragment()
		{
		}

		/// <summary>
		/// Contexts are stored as a flag array parallel to RecipeSearchContexts.All, so flag i is
		/// true when All[i] is in contexts. A category that is not a CategoryFilter, RecipeCategory
		/// or List&lt;RecipeCategory&gt;, such as null, writes no category key, so the dialog opens
		/// with no category.
		/// </summary>
		public RecipeSearchOptionsFragment(
			List<RecipeSearchContext> contexts,
			object category,
			bool matchAllCategories)
		{
			var args = new Bundle();

			var all = RecipeSearchContexts.All;
			var searchContexts = new bool[all.Count];
			for (var i = 0; i < all.Count; i++)
			{
				var context = all[i];
				searchContexts[i] = contexts.Contains(context);
			}

			args.PutBooleanArray("search_contexts", searchContexts);

			if (category is CategoryFilter filter)
			{
				args.PutInt("category_filter", (int)filter);
			}
			else if (category is RecipeCategory filterCategory)
			{
				// A single category is stored as a one-element id array, so on reopening it comes
				// back as a List<RecipeCategory> rather than a RecipeCategory.
				args.PutLongArray("category_ids", new[] { filterCategory.Id });
			}
			else if (category is List<RecipeCategory> filterCategories)
			{
				args.PutLongArray("category_ids", filterCategories.Select(o => o.Id).ToArray());
			}

			args.PutBoolean("match_all_categories", matchAllCategories);
			Arguments = args;
		}

		// View elements:
		EditText CategoriesButton;
		EditText SearchContextButton;
		Spinner MatchSpinner;
		TextView MatchLabel;

		// Implement data:
		bool MatchAllCategories;
		object Category;
		/// <summary>
		/// Defaults to all false with one flag per entry in All, which is what is used when
		/// Arguments is null.
		/// </summary>
		bool[] Selected = new bool[RecipeSearchContexts.All.Count];

		// Lifecycle:
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_recipe_search_options, null);

			CategoriesButton = view.FindViewById<EditText>(Resource.Id.categories);
			SearchContextButton = view.FindViewById<EditText>(Resource.Id.searchContext);
			MatchSpinner = view.FindViewById<Spinner>(Resource.Id.matchSpinner);
			MatchLabel = view.FindViewById<TextView>(Resource.Id.matchTextView);

			CategoriesButton.Click += CategoriesClicked;
			SearchContextButton.Click += SearchContextClicked;

			if (Arguments != null)
			{
				Selected = Arguments.GetBooleanArray("search_contexts");
				UpdateSearchContextButton();

				if (Arguments.ContainsKey("category_filter"))
				{
					Category = (CategoryFilter)Arguments.GetInt("category_filter");
				}
				else if (Arguments.ContainsKey("category_ids"))
				{
					var ids = Arguments.GetLongArray("category_ids");
					// The ids are resolved through the repository, so the dialog works with the
					// categories as the repository currently returns them.
					Category = Repository.RecipeCategories.FindCategoriesById(ids).ToList();
				}

				UpdateCategoriesButton();

				MatchAllCategories = Arguments.GetBoolean("match_all_categories");
			}

			var searchSpinnerItems = new List<string>() { Localized.AllCategories, Localized.AnyCategory };
			MatchSpinner.Adapter = new SpinnerArrayAdapter<string>(Activity, searchSpinnerItems, o => o);
			// Position 0 means all categories must match and position 1 means any. SaveClicked
			// reads the position back with the same mapping.
			MatchSpinner.SetSelection(MatchAllCategories ? 0 : 1);

			return new AlertDialog.Builder(Activity)
				.SetTitle(Resource.String.recipe_filter)
				.SetView(view)
				.SetPositiveButton(Resource.String.save, SaveClicked)
				.SetNegativeButton(Resource.String.cancel, CancelClicked)
				.Create();
		}

		void SaveClicked(object sender, DialogClickEventArgs e)
		{
			var contexts = new List<RecipeSearchContext>();
			var all = RecipeSearchContexts.All;
			for (var i = 0; i < all.Count; i++)
			{
				var context = all[i];
				if (Selected[i])
					contexts.Add(context);
			}

			MatchAllCategories = MatchSpinner.SelectedItemPosition == 0;

			(TargetFragment as Callback)?.SearchOptionsChanged(contexts, Category, MatchAllCategories);
		}

		void CancelClicked(object sender, DialogClickEventArgs e)
		{
		}

		// Implement button behavior:
		void SearchContextClicked(object sender, EventArgs e)
		{
			// The current flags are passed in, and the child returns its result through
			// SearchContextsChanged.
			var dialog = new RecipeSearchContextFragment(Selected);
			dialog.SetTargetFragment(this, 0);
			dialog.Show(FragmentManager, "search_context");
		}

		void CategoriesClicked(object sender, EventArgs e)
		{
			// The current Category is passed in, and the new choice returns through
			// CategoriesSelected.
			var dialog = new ChooseCategoriesFragment(ChooseCategoriesMode.SearchFilter, Category);
			dialog.SetTargetFragment(this, 0);
			dialog.Show(FragmentManager, "choose_categories");
		}

		public void CategoriesSelected(object categories)
		{
			Category = categories;
			UpdateCategoriesButton();
		}

		public void SearchContextsChanged(bool[] selected)
		{
			Selected = selected;
			UpdateSearchContextButton();
		}

		// Implement updating button titles:
		void UpdateCategoriesButton()
		{
			CategoriesButton.Text = RecipeCategory.GetTitle(Category);

			// The match mode only matters for more than one category. A list of two gives true,
			// while a single CategoryFilter makes the cast null, so the comparison is false and
			// both views stay hidden.
			var multiple = (Category as List<RecipeCategory>)?.Count > 1;
			MatchLabel.SetVisible(multiple);
			MatchSpinner.SetVisible(multiple);
		}

		void UpdateSearchContextButton()
		{
			var labels = new List<string>();
			// Titles is indexed like Selected. For example, flags true, false, true produce the
			// first and third titles joined by a comma.
			for (var i = 0; i < RecipeSearchContexts.Titles.Length; i++)
			{
				if (Selected[i])
				{
					labels.Add(RecipeSearchContexts.Titles[i]);
				}
			}

			SearchContextButton.Text = string.Join(", ", labels);
		}
	}
}
