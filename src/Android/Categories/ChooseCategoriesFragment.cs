using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Paprika.Android.Categories
{
	/// <summary>
	/// Checked list of the category tree, indented by level. The search filter and the export
	/// also offer All Recipes, which is what they get when no category is checked; editing a
	/// recipe gets the list of checked categories. Edit manages the categories: add, rename, move
	/// under another category, delete.
	/// </summary>
	public class ChooseCategoriesFragment : DialogFragment
	{
		public interface Callback
		{
			void CategoriesSelected(object categories);
		}

		ChooseCategoriesMode Mode;
		object Category;
		List<RecipeCategory> Categories;
		bool[] Checked;

		bool OffersAllRecipes => Mode != ChooseCategoriesMode.EditRecipe;

		public ChooseCategoriesFragment(ChooseCategoriesMode mode, object category)
		{
			Mode = mode;
			Category = category;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Categories = Repository.RecipeCategories.FetchCategoryTree(true).ToList();
			var chosen = Category is RecipeCategory one ? new List<RecipeCategory> { one } : Category as List<RecipeCategory> ?? new List<RecipeCategory>();
			var offset = OffersAllRecipes ? 1 : 0;
			var names = new List<string>();
			Checked = new bool[Categories.Count + offset];
			if (OffersAllRecipes)
			{
				names.Add(Localized.AllRecipes);
				Checked[0] = chosen.Count == 0;
			}
			for (var i = 0; i < Categories.Count; i++)
			{
				names.Add(Indented(Categories[i]));
				Checked[i + offset] = chosen.Any(o => o.Id == Categories[i].Id);
			}

			return new AlertDialog.Builder(Activity)
				.SetTitle(Localized.Categories)
				.SetMultiChoiceItems(names.ToArray(), Checked, ItemChecked)
				.SetPositiveButton(Resource.String.done, DoneClicked)
				.SetNegativeButton(Resource.String.cancel, (s, e) => { })
				.SetNeutralButton(Localized.Edit, EditClicked)
				.Create();
		}

		void ItemChecked(object sender, DialogMultiChoiceClickEventArgs e)
		{
			Checked[e.Which] = e.IsChecked;
		}

		/// <summary>
		/// The checked categories, or All Recipes when none is checked (and All Recipes is offered).
		/// </summary>
		List<RecipeCategory> Selection => Categories.Where((o, i) => Checked[i + (OffersAllRecipes ? 1 : 0)]).ToList();

		void DoneClicked(object sender, DialogClickEventArgs e)
		{
			var selection = Selection;
			object result = OffersAllRecipes && selection.Count == 0 ? CategoryFilter.AllRecipes : selection;
			(TargetFragment as Callback)?.CategoriesSelected(result);
		}

		static string Indented(RecipeCategory category) => new string(' ', 4 * (int)category.Level) + category.DisplayName;

		#region Managing categories

		void EditClicked(object sender, DialogClickEventArgs e)
		{
			// The chooser closes with the button; it opens again with the same choice afterwards.
			var selection = Selection;
			new Manager(Activity, FragmentManager, TargetFragment, Mode, OffersAllRecipes && selection.Count == 0 ? CategoryFilter.AllRecipes : selection).ShowList();
		}

		/// <summary>
		/// Without a target (the categories pane) nothing is chosen, so the chooser does not open again.
		/// </summary>
		internal class Manager
		{
			readonly Context Context;
			readonly FragmentManager FragmentManager;
			readonly Fragment Target;
			readonly ChooseCategoriesMode Mode;
			readonly object Selection;

			public Manager(Context context, FragmentManager fragmentManager, Fragment target, ChooseCategoriesMode mode, object selection)
			{
				Context = context;
				FragmentManager = fragmentManager;
				Target = target;
				Mode = mode;
				Selection = selection;
			}

			public void ShowList()
			{
				var categories = Repository.RecipeCategories.FetchCategoryTree(true).ToList();
				var items = new[] { Localized.NewCategory }.Concat(categories.Select(Indented)).ToArray();
				new AlertDialog.Builder(Context)
					.SetTitle(Localized.Categories)
					.SetItems(items, (s, e) =>
					{
						if (e.Which == 0)
							ShowName(null);
						else
							ShowActions(categories[e.Which - 1]);
					})
					.SetPositiveButton(Resource.String.done, (s, e) => Reopen())
					.Show();
			}

			void Reopen()
			{
				if (Target == null)
					return;
				var dialog = new ChooseCategoriesFragment(Mode, Selection);
				dialog.SetTargetFragment(Target, 0);
				dialog.Show(FragmentManager, "choose_categories");
			}

			void ShowActions(RecipeCategory category)
			{
				var actions = new[] { Context.GetString(Resource.String.Rename), Context.GetString(Resource.String.MoveTo), Localized.Delete };
				new AlertDialog.Builder(Context)
					.SetTitle(category.DisplayName)
					.SetItems(actions, (s, e) =>
					{
						switch (e.Which)
						{
							case 0: ShowName(category); break;
							case 1: ShowMove(category); break;
							case 2: ShowDelete(category); break;
						}
					})
					.SetNegativeButton(Resource.String.cancel, (s, e) => ShowList())
					.Show();
			}

			/// <summary>
			/// A new category (null) goes to the top level, after the others.
			/// </summary>
			void ShowName(RecipeCategory category)
			{
				var text = new EditText(Context) { Id = Resource.Id.name, Text = category?.Name ?? "" };
				new AlertDialog.Builder(Context)
					.SetTitle(category == null ? Localized.NewCategory : category.DisplayName)
					.SetView(text)
					.SetPositiveButton(Resource.String.save, (s, e) =>
					{
						var name = text.Text.Trim();
						if (name.Length > 0)
						{
							var change = category == null ? ChangeType.Add : ChangeType.Update;
							category ??= new RecipeCategory { OrderFlag = Repository.RecipeCategories.NextOrderFlag() };
							category.Name = name;
							Save(category, change);
						}
						ShowList();
					})
					.SetNegativeButton(Resource.String.cancel, (s, e) => ShowList())
					.Show();
			}

			/// <summary>
			/// The category can go to the top level or under any category outside its own subtree.
			/// </summary>
			void ShowMove(RecipeCategory category)
			{
				var parents = Repository.RecipeCategories.FetchCategoryTree(true, category).ToList();
				var items = new[] { Context.GetString(Resource.String.TopLevel) }.Concat(parents.Select(Indented)).ToArray();
				new AlertDialog.Builder(Context)
					.SetTitle(Context.GetString(Resource.String.MoveTo))
					.SetItems(items, (s, e) =>
					{
						category.ParentUid = e.Which == 0 ? null : parents[e.Which - 1].Uid;
						Save(category, ChangeType.Update);
						ShowList();
					})
					.SetNegativeButton(Resource.String.cancel, (s, e) => ShowList())
					.Show();
			}

			/// <summary>
			/// Subcategories of a deleted category move to the top level (RecipeCategory.DeleteEntity).
			/// </summary>
			void ShowDelete(RecipeCategory category)
			{
				new AlertDialog.Builder(Context)
					.SetTitle(Localized.Delete)
					.SetMessage(category.DisplayName)
					.SetPositiveButton(Localized.Delete, (s, e) =>
					{
						category.DeleteEntity();
						Messenger.Shared.Send(new EntityUpdated(category, ChangeType.Remove, true), typeof(RecipeCategory));
						ShowList();
					})
					.SetNegativeButton(Resource.String.cancel, (s, e) => ShowList())
					.Show();
			}

			static void Save(RecipeCategory category, ChangeType change)
			{
				Repository.RecipeCategories.Save(category, true);
				Messenger.Shared.Send(new EntityUpdated(category, change, true), typeof(RecipeCategory));
			}
		}

		#endregion
	}
}
