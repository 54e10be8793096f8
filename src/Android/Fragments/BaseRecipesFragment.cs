using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Recipes;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using SearchView = Android.Widget.SearchView;

namespace Paprika.Android.Fragments
{
	using Settings = Paprika.Shared.Utils.Settings;

	/// <summary>
	/// Recipe list of the category in vm.Query: text search from the toolbar, moving the selected
	/// recipes to the trash, and category choices reported by the categories pane.
	/// </summary>
	public class BaseRecipesFragment : FetchedRecyclerFragment<RecipesAdapter, RecipesViewModel>, IMenuItemOnActionExpandListener, RecipeSearchOptionsFragment.Callback
	{
		SearchView SearchView;
		IMenuItem SearchItem;

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			emptyTitle?.SetText(Resource.String.recipes_empty_title);
			emptyDescription?.SetText(Resource.String.recipes_empty_desc);

			SetupViewModel();
		}

		/// <summary>
		/// The toolbar menu is inflated by the subclass after OnViewCreated, so the search view is
		/// found here.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			SearchItem = toolbar.Menu.FindItem(Resource.Id.search);
			if (SearchView == null && SearchItem?.ActionView != null)
			{
				SearchItem.SetOnActionExpandListener(this);
				SearchView = SearchItem.ActionView.FindViewById<SearchView>(Resource.Id.search_view);
				SearchView.QueryTextChange += SearchTextChanged;
				SearchView.Close += SearchViewClosed;

				if (vm.Query.IsSearching)
					SearchView.SetQuery(vm.Query.SearchText, false);
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			SearchView = null;
		}

		protected override void FetchComplete()
		{
			base.FetchComplete();

			adapter = new RecipesAdapter(vm.Collection);
			adapter.Callback = this;
			recyclerView.SetAdapter(adapter);

			// A search that finds nothing says so instead of inviting to add a recipe.
			var noResults = vm.Query.IsSearching && !string.IsNullOrEmpty(vm.Query.SearchText);
			emptyTitle.Text = noResults ? Localized.NoSearchResults : GetString(Resource.String.recipes_empty_title);
			emptyDescription.Text = noResults ? "" : GetString(Resource.String.recipes_empty_desc);
		}

		protected override void MenuItemClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			base.MenuItemClicked(sender, e);

			if (e.Item.ItemId == Resource.Id.search_options)
			{
				var options = new RecipeSearchOptionsFragment(vm.Query.SearchContext, vm.Query.SearchCategory, vm.Query.MatchAllCategories);
				options.SetTargetFragment(this, 0);
				options.Show(FragmentManager, "search_options");
			}
		}

		protected virtual void UpdateTitle()
		{
			if (vm != null)
				toolbar.Title = RecipeCategory.GetTitle(vm.Query.Category);
		}

		/// <summary>
		/// Shows the recipes of a CategoryFilter, a RecipeCategory or a list of categories.
		/// </summary>
		public void CategorySelected(object category)
		{
			vm.Query.Category = category;
			HideActionBar();
			UpdateTitle();
			Fetch();
		}

		/// <summary>
		/// Moves the selected recipes to the trash; UndoDelete takes them out again.
		/// </summary>
		protected void DeleteClicked()
		{
			foreach (Recipe recipe in adapter.SelectedItems)
			{
				recipe.InTrash = true;
				Repository.Recipes.SaveInTrash(recipe);
				Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
			}

			HideActionBar();
		}

		#region Search

		protected void SearchClicked()
		{
			vm.Query.IsSearching = true;
			if (SearchView != null)
				SearchView.Iconified = false;
		}

		public bool OnMenuItemActionCollapse(IMenuItem item)
		{
			// Ending the search clears the text, whose change handler fetches again.
			vm.Query.IsSearching = false;
			if (!string.IsNullOrEmpty(vm.Query.SearchText))
				SearchView.SetQuery("", false);

			this.HideSoftKeyboard();
			return true;
		}

		public bool OnMenuItemActionExpand(IMenuItem item)
		{
			return true;
		}

		void SearchViewClosed(object sender, SearchView.CloseEventArgs e)
		{
			SearchItem.CollapseActionView();
		}

		void SearchTextChanged(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			if (vm.Query.SearchText != e.NewText)
			{
				if (e.NewText.Length > 0)
					vm.Query.IsSearching = true;

				vm.Query.SearchText = e.NewText;
				Fetch();
			}
		}

		/// <summary>
		/// The options apply to searches; the fields to search in are kept for the next search.
		/// </summary>
		public void SearchOptionsChanged(List<RecipeSearchContext> contexts, object category, bool matchAllCategories)
		{
			vm.Query.SearchContext = contexts;
			vm.Query.SearchCategory = category ?? CategoryFilter.AllRecipes;
			vm.Query.MatchAllCategories = matchAllCategories;
			Settings.RecipeSearchContext = contexts.Select(o => o.ToString()).ToList();
			SearchClicked();
			Fetch();
		}

		#endregion
	}

	public class RecipesViewModel : FetchedViewModel<Recipe>
	{
		public RecipeQuery Query { get; set; } = new RecipeQuery();

		/// <summary>
		/// The grid shows recipe times, so it loads the recipes with those columns.
		/// </summary>
		protected override void PerformLoad()
		{
			var grid = (RecipesViewMode)Settings.RecipesView == RecipesViewMode.Grid;
			var collection = new FetchedRecipeCollection(Query) { UseGridProperties = grid };
			collection.ProcessResults(grid ? Repository.Recipes.FetchRecipesForGrid(Query) : Repository.Recipes.FetchRecipes(Query));
			Collection = collection;
		}
	}

	/// <summary>
	/// Recipe rows with thumbnail and name, as list rows (with the source) or grid cells (with the
	/// total time). The view type is the mode.
	/// </summary>
	public class RecipesAdapter : ObservableRecyclerAdapter
	{
		RecipesViewMode mode;
		public RecipesViewMode Mode
		{
			get { return mode; }
			set
			{
				mode = value;
				NotifyDataSetChanged();
			}
		}

		public RecipesAdapter(FetchedCollection<Recipe> recipes) : base(recipes)
		{
		}

		public override int GetItemViewType(int position) => (int)Mode;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var layout = viewType == (int)RecipesViewMode.Grid ? Resource.Layout.cell_recipe_grid : Resource.Layout.cell_recipe;
			return new RecipeViewHolder(LayoutInflater.From(parent.Context).Inflate(layout, parent, false), Callback);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);

			var vh = holder as RecipeViewHolder;
			var recipe = (Recipe)collection[position];
			vh.Name.Text = recipe.DisplayName;
			if (vh.Description != null)
				vh.Description.Text = Mode == RecipesViewMode.Grid ? recipe.TotalTime : recipe.Source.DisplaySource();
			vh.Image.SetImageBitmap(PhotoManager.Shared.GetRecipeThumbnail(recipe));
		}
	}

	public class RecipeViewHolder : RecyclerViewHolder
	{
		public TextView Name { get; private set; }
		public TextView Description { get; private set; }
		public ImageView Image { get; private set; }

		public RecipeViewHolder(View view, Callback callback) : base(view, callback)
		{
			Name = view.FindViewById<TextView>(Resource.Id.name);
			Description = view.FindViewById<TextView>(Resource.Id.description);
			Image = view.FindViewById<ImageView>(Resource.Id.imageView);
		}
	}
}
