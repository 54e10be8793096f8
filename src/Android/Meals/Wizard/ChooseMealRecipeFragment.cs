/*
 * Shows what the kind chosen in the wizard needs. For a recipe or a menu, it loads every item from
 * the repositories into single-choice rows; for a note, it shows a text field. SetKind, called by
 * the parent, stores the kind in Arguments, and Update builds the page from it. Picked items and
 * entered note text go to the parent AddMealFragment, and the back arrow goes to its NavigateBack.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals.Wizard
{
	/// <summary>
	/// Second wizard page: picks the recipe or the menu, or takes the note's text, as the chosen
	/// kind asks.
	/// </summary>
	public class ChooseMealRecipeFragment : RecyclerFragment
	{
		private OptionAdapter adapter;
		private EditText noteText;

		public ChooseMealRecipeFragment()
		{
			// Arguments exist from construction so that SetKind can store the kind before the view
			// is created.
			Arguments = new Bundle();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_choose_meal_recipe, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);

			noteText = view.FindViewById<EditText>(Resource.Id.note);
			// The note is sent when the keyboard's editor action fires on the field.
			noteText.EditorAction += (sender, e) =>
			{
				// A blank note is not taken.
				if (noteText.Text.Length > 0)
				{
					(ParentFragment as AddMealFragment)?.NoteEntered(noteText.Text);
				}
			};

			Update();
		}

		public void SetKind(Meal.Kind kind)
		{
			Arguments.PutInt("kind", (int)kind);
			// Without a view, the kind waits in Arguments until OnViewCreated runs Update.
			if (View != null)
			{
				Update();
			}
		}

		void Update()
		{
			var kind = (Meal.Kind)Arguments.GetInt("kind");
			toolbar.Title = kind == Meal.Kind.Recipe ? Localized.ChooseRecipe : kind == Meal.Kind.Menu ? Localized.ChooseMenu : Localized.Note;
			noteText.SetVisible(kind == Meal.Kind.Note);
			recyclerView.SetVisible(kind != Meal.Kind.Note);

			// For a note the list stays empty, so the hidden recycler gets an empty adapter.
			var items = new List<object>();
			if (kind == Meal.Kind.Recipe)
			{
				items.AddRange(Repository.Recipes.FetchRecipes(new RecipeQuery()));
			}
			else if (kind == Meal.Kind.Menu)
			{
				items.AddRange(Repository.Menus.FetchMenus(new MenuQuery()));
			}

			// Any item that is not a Recipe is titled as a Menu.
			adapter = new OptionAdapter(items, o => o is Recipe recipe ? recipe.DisplayName : ((Paprika.Shared.Models.Menu)o).Name);
			adapter.Callback = this;
			recyclerView.SetAdapter(adapter);
		}

		protected override void NavigationClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
		{
			(ParentFragment as AddMealFragment)?.NavigateBack();
		}

		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			adapter.SelectOnly(position);

			var item = adapter.GetItem(position);
			// The item's type decides which parent method receives it.
			if (item is Recipe recipe)
			{
				(ParentFragment as AddMealFragment)?.RecipeSelected(recipe);
			}
			else
			{
				(ParentFragment as AddMealFragment)?.MenuSelected((Paprika.Shared.Models.Menu)item);
			}
		}
	}
}
