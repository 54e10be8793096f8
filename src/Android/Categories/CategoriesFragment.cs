using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Fragments;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Categories
{
	/// <summary>
	/// Category pane inside a Navigator whose target is the recipe list. The top level lists the
	/// preset filters and the top-level categories; a category with subcategories opens its own
	/// level. A tap shows that filter or category in the recipe list.
	/// </summary>
	public class CategoriesFragment : RecyclerFragment
	{
		static readonly object[] Filters =
		{
			CategoryFilter.AllRecipes, CategoryFilter.MostRecent, CategoryFilter.TopRated,
			CategoryFilter.Favorites, CategoryFilter.Uncategorized, CategoryFilter.Trash,
		};

		RecipeCategory parent;
		CategoriesAdapter adapter;

		public CategoriesFragment()
		{
		}

		public CategoriesFragment(RecipeCategory parent)
		{
			Arguments = new Bundle();
			Arguments.PutLong("parent_id", parent.Id);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_categories, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if (Arguments != null && Arguments.ContainsKey("parent_id"))
			{
				parent = Repository.RecipeCategories.FindById(Arguments.GetLong("parent_id"));
				SetNavigationMode(NavigationMode.Back);
			}

			toolbar.Title = parent?.DisplayName ?? Localized.Categories;
			toolbar.Menu.Add(0, Resource.Id.edit, 0, Localized.Edit);
			LoadCategories();

			// Categories added, renamed or removed elsewhere (for example by sync) show up at once.
			Messenger.Shared.Subscribe<EntityUpdated>(CategoryUpdated, typeof(RecipeCategory));
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			Messenger.Shared.Unsubscribe<EntityUpdated>(CategoryUpdated, typeof(RecipeCategory));
		}

		/// <summary>
		/// Edit manages the categories (add, rename, nest, delete); the pane follows the changes.
		/// </summary>
		protected override void MenuItemClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.edit)
				new ChooseCategoriesFragment.Manager(Activity, FragmentManager, null, ChooseCategoriesMode.SearchFilter, null).ShowList();
		}

		void CategoryUpdated(EntityUpdated message)
		{
			LoadCategories();
		}

		/// <summary>
		/// A sublevel starts with its parent, which shows every recipe of that category.
		/// </summary>
		void LoadCategories()
		{
			var items = new List<object>(parent == null ? Filters : new object[] { parent });
			items.AddRange(Repository.RecipeCategories.Fetch(new CategoryQuery { Parent = parent }));

			adapter = new CategoriesAdapter(items);
			adapter.Callback = this;
			recyclerView.SetAdapter(adapter);
		}

		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			var item = adapter.GetItem(position);
			adapter.ClearSelectedItems();
			adapter.SelectItem(position);
			adapter.NotifyDataSetChanged();

			(ParentFragment?.TargetFragment as BaseRecipesFragment)?.CategorySelected(item);

			if (item is RecipeCategory category && category != parent && category.ChildCount > 0)
			{
				(ParentFragment as Navigator)?.ShowFragment(new CategoriesFragment(category));
			}
		}
	}

	public class CategoriesAdapter : RecyclerAdapter
	{
		readonly List<object> items;

		public CategoriesAdapter(List<object> items)
		{
			this.items = items;
		}

		public override int ItemCount => items.Count;

		public override object GetItem(int position) => items[position];

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return new CategoryViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_category, parent, false), Callback);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);
			((CategoryViewHolder)holder).Name.Text = RecipeCategory.GetTitle(items[position]);
		}
	}

	public class CategoryViewHolder : RecyclerViewHolder
	{
		public TextView Name { get; private set; }

		public CategoryViewHolder(View view, Callback callback) : base(view, callback)
		{
			Name = view.FindViewById<TextView>(Resource.Id.name);
		}
	}
}
