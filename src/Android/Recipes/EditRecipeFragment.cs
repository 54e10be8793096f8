/*
 * Edits a recipe in a full-screen dialog over an EditRecipeInfo working copy. Text fields are
 * copied into the copy by ReadFields. Times, categories and photos are changed only through their
 * own dialogs, which report back through the listener methods below. Close compares the copy's
 * JSON with a baseline taken when the form opened, and asks before discarding. Save writes through
 * EditRecipeInfo.SaveRecipe, and the TargetFragment, if it implements IEditRecipeListener, is told
 * about each outcome. In browser mode, closing hands the working copy back instead of discarding
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Categories;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Android.Photos;
using Paprika.Android.Recipes.Markdown;
using Paprika.Android.Trial;
using Paprika.Android.Views;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Recipes
{
	/// <summary>
	/// The recipe form over an EditRecipeInfo. Arguments (all optional): "edit_recipe_info" (its JSON; none means a new
	/// recipe) and "is_browser" (opened by the browser, whose working copy comes back through IEditRecipeListener).
	/// Nothing reaches the database until Save.
	/// </summary>
	public class EditRecipeFragment : BaseFragment, MarkdownTools.Callback, EditRecipeTimeFragment.IEditRecipeTimeListener,
		ChooseCategoriesFragment.Callback, AlertFragment.Callback
	{
		/// <summary>
		/// Callbacks to the fragment that opened the form. Collapsed hands over unsaved edits
		/// (browser mode only), Saved follows SaveRecipe, Reset drops the browser's copy, and
		/// Cancel follows a discard.
		/// </summary>
		public interface IEditRecipeListener
		{
			void EditRecipeCollapsed(EditRecipeInfo editRecipeInfo);
			void EditRecipeSaved(EditRecipeInfo editRecipeInfo);
			void EditRecipeReset();
			void EditRecipeCancel();
		}

		/// <summary>
		/// Request code given to the discard alert and checked in AlertAcknowledged.
		/// </summary>
		const int CONFIRM_DISCARD = 1;

		EditRecipeInfo info;
		/// <summary>
		/// JSON of the working copy as first shown, the baseline for Close's change check.
		/// </summary>
		string originalJson;
		bool isBrowser;
		EditText name, servings, difficulty, source, sourceUrl, description, ingredients, directions, notes, nutrition;
		EditText prepTime, cookTime, totalTime, categories;
		Spinner rating;
		Button photosButton;
		MarkdownTools markdownTools;

		/// <summary>
		/// Null when there is no target or the target lacks the interface, so every Listener?. call
		/// is skipped then.
		/// </summary>
		IEditRecipeListener Listener => TargetFragment as IEditRecipeListener;

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// Back goes to BackPressed, which asks before edits are dropped.
			return new BaseDialog(Context, Theme) { Callback = this };
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_edit_recipe, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Comparing with true turns missing Arguments into false.
			isBrowser = Arguments?.GetBoolean("is_browser") == true;
			// Saved state wins over Arguments, so edits survive recreation instead of reverting to
			// the recipe as it was passed in.
			var json = savedInstanceState?.GetString("edit_recipe_info") ?? Arguments?.GetString("edit_recipe_info");
			info = json != null ? EditRecipeInfo.FromJSON(json) : new EditRecipeInfo();

			SetNavigationMode(NavigationMode.Close);
			toolbar.Title = info.IsNew ? Localized.NewRecipe : Localized.Edit;
			toolbar.InflateMenu(Resource.Menu.menu_edit_recipe);
			// Reset exists only for the browser's copy. Duplicate needs a stored recipe and is
			// hidden in the browser.
			toolbar.Menu.FindItem(Resource.Id.reset).SetVisible(isBrowser);
			toolbar.Menu.FindItem(Resource.Id.duplicate).SetVisible(!isBrowser && !info.IsNew);

			name = view.FindViewById<EditText>(Resource.Id.name);
			servings = view.FindViewById<EditText>(Resource.Id.servings);
			difficulty = view.FindViewById<EditText>(Resource.Id.difficulty);
			source = view.FindViewById<EditText>(Resource.Id.source);
			sourceUrl = view.FindViewById<EditText>(Resource.Id.source_url);
			description = view.FindViewById<EditText>(Resource.Id.description);
			ingredients = view.FindViewById<EditText>(Resource.Id.ingredients);
			directions = view.FindViewById<EditText>(Resource.Id.directions);
			notes = view.FindViewById<EditText>(Resource.Id.notes);
			nutrition = view.FindViewById<EditText>(Resource.Id.nutrition);
			prepTime = view.FindViewById<EditText>(Resource.Id.prep_time);
			cookTime = view.FindViewById<EditText>(Resource.Id.cook_time);
			totalTime = view.FindViewById<EditText>(Resource.Id.total_time);
			categories = view.FindViewById<EditText>(Resource.Id.categories);
			rating = view.FindViewById<Spinner>(Resource.Id.rating);
			photosButton = view.FindViewById<Button>(Resource.Id.photos_button);

			// The time fields open a picker instead of being typed into. Their values live in
			// info.Recipe, and ReadFields does not touch them.
			prepTime.Click += (s, e) => ShowTime(RecipeTime.PrepTime, info.Recipe.PrepTime);
			cookTime.Click += (s, e) => ShowTime(RecipeTime.CookTime, info.Recipe.CookTime);
			totalTime.Click += (s, e) => ShowTime(RecipeTime.TotalTime, info.Recipe.TotalTime);
			categories.Click += CategoriesClicked;
			photosButton.Click += PhotosClicked;
			// The list position equals the rating: position 0 shows the Rating hint and position 3
			// shows three stars. ShowFields and ReadFields rely on this when they convert position
			// to rating and back.
			rating.Adapter = new SpinnerArrayAdapter<long>(Context, new List<long> { 0, 1, 2, 3, 4, 5 },
				r => r == 0 ? Localized.Rating : string.Concat(Enumerable.Repeat("★", (int)r)));

			// The formatting bar serves whichever long text field has the focus.
			markdownTools = new MarkdownTools(view.FindViewById<ViewGroup>(Resource.Id.markdown_tools), this);
			markdownTools.Hide();
			// Each handler captures its own field, so the bar edits whichever of these five last
			// took focus. Losing focus does not hide it.
			foreach (var field in new[] { description, ingredients, directions, notes, nutrition })
			{
				field.FocusChange += (s, e) =>
				{
					if (e.HasFocus)
					{
						markdownTools.EditText = field;
						markdownTools.Show();
					}
				};
			}

			ShowFields();
			// Read back once, so that the comparison in Close sees only the user's changes.
			ReadFields();
			// After recreation the baseline from the first opening is kept, so changes made before
			// a rotation still prompt on Close.
			originalJson = savedInstanceState?.GetString("original_json") ?? info.ToJSON();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// The text fields are read first, so typing not yet copied into info is saved too.
			ReadFields();
			outState.PutString("edit_recipe_info", info.ToJSON());
			outState.PutString("original_json", originalJson);
		}

		void ShowFields()
		{
			var recipe = info.Recipe;
			name.Text = recipe.Name;
			servings.Text = recipe.Servings;
			// Difficulty is shown localized and mapped back by GetNonLocalizedDifficulty in
			// ReadFields.
			difficulty.Text = Localized.GetLocalizedDifficulty(recipe.Difficulty);
			source.Text = recipe.Source;
			sourceUrl.Text = recipe.SourceUrl;
			description.Text = recipe.Description;
			ingredients.Text = recipe.Ingredients;
			directions.Text = recipe.Directions;
			notes.Text = recipe.Notes;
			nutrition.Text = recipe.NutritionalInfo;
			// Rating becomes the spinner position, matching the 0–5 list above.
			rating.SetSelection((int)recipe.Rating);
			UpdateTimes();
			UpdateCategories();
			UpdatePhotos();
		}

		void ReadFields()
		{
			var recipe = info.Recipe;
			recipe.Name = name.Text;
			recipe.Servings = servings.Text;
			recipe.Difficulty = Localized.GetNonLocalizedDifficulty(difficulty.Text);
			recipe.Source = source.Text;
			recipe.SourceUrl = sourceUrl.Text;
			recipe.Description = description.Text;
			recipe.Ingredients = ingredients.Text;
			recipe.Directions = directions.Text;
			recipe.Notes = notes.Text;
			recipe.NutritionalInfo = nutrition.Text;
			recipe.Rating = rating.SelectedItemPosition;
		}

		void UpdateTimes()
		{
			prepTime.Text = info.Recipe.PrepTime;
			cookTime.Text = info.Recipe.CookTime;
			totalTime.Text = info.Recipe.TotalTime;
		}

		void UpdateCategories()
		{
			// An empty category list shows an empty field, not a title.
			categories.Text = info.Categories.Count > 0 ? RecipeCategory.GetTitle(info.Categories) : "";
		}

		void UpdatePhotos()
		{
			var count = info.NonDeletedPhotos.Count;
			// With 0 photos the button reads Photos. With 1 it uses the singular format, and with
			// 3 it uses the plural format filled with 3. Photos marked deleted are not counted.
			photosButton.Text = count == 0 ? Localized.Photos : string.Format(count == 1 ? Localized.NumPhotosSingular : Localized.NumPhotosPlural, count);
		}

		#region Toolbar

		protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case Resource.Id.saveButton:
					Save();
					break;
				case Resource.Id.duplicate:
					Duplicate();
					break;
				case Resource.Id.reset:
					// The browser drops its own copy (and its temp photos) on reset.
					Listener?.EditRecipeReset();
					Dismiss();
					break;
			}
		}

		protected override void NavigationClicked(object sender, Toolbar.NavigationClickEventArgs e)
		{
			// In the browser, closing keeps the edits as the browser's working copy.
			if (isBrowser)
			{
				// Text fields are read before the copy is handed over, so typed text goes with it.
				ReadFields();
				Listener?.EditRecipeCollapsed(info);
				this.HideSoftKeyboard();
				Dismiss();
			}
			else
			{
				Close();
			}
		}

		public override bool BackPressed()
		{
			Close();
			return true;
		}

		/// <summary>
		/// Unchanged forms close at once; changed ones ask first (AlertAcknowledged).
		/// </summary>
		void Close()
		{
			ReadFields();
			// The comparison is on the whole JSON, so text typed and then deleted again counts as
			// unchanged and closes without asking.
			if (info.ToJSON() == originalJson)
			{
				Cancel();
				return;
			}
			var alert = new AlertFragment(Localized.DiscardChanges, null, Localized.Discard, Localized.Cancel);
			// This fragment is the alert's target, so the answer arrives in AlertAcknowledged.
			alert.SetTargetFragment(this, CONFIRM_DISCARD);
			alert.Show(FragmentManager, "alert");
		}

		public void AlertAcknowledged(int requestCode, DialogButtonType button)
		{
			// Any other answer leaves the form open with its edits.
			if (requestCode == CONFIRM_DISCARD && button == DialogButtonType.Positive)
			{
				Cancel();
			}
		}

		/// <summary>
		/// The browser's temp photos belong to its own copy, so only the other callers' temp photos are removed.
		/// </summary>
		void Cancel()
		{
			if (!isBrowser)
			{
				// In the browser the listener is still told, but EditRecipeReset handles the
				// cleanup there.
				info.CancelEdits();
			}
			Listener?.EditRecipeCancel();
			this.HideSoftKeyboard();
			Dismiss();
		}

		void Save()
		{
			// A new recipe meets the trial limit as Add does (the count may have grown since the form opened).
			if (info.IsNew && !PurchaseManager.Shared.CheckRecipeLimit())
			{
				new PurchaseFragment(false, true).Show(FragmentManager, "purchase");
				return;
			}
			// The trial check runs before ReadFields, so a refused save leaves the form and its
			// edits open.
			ReadFields();
			// An empty name is saved as it is; the recipe then shows as Untitled (Recipe.DisplayName).
			info.SaveRecipe();
			Listener?.EditRecipeSaved(info);
			this.HideSoftKeyboard();
			Dismiss();
		}

		/// <summary>
		/// Opens a second form over a copy of the saved recipe; the copy is a new recipe, so the trial limit applies.
		/// </summary>
		void Duplicate()
		{
			if (!PurchaseManager.Shared.CheckRecipeLimit())
			{
				new PurchaseFragment(false, true).Show(FragmentManager, "purchase");
				return;
			}
			// The copy is made from the stored recipe, not the form, so unsaved edits here are not
			// part of it. The new form gets no is_browser and no target, so its listener calls are
			// skipped.
			var copy = EditRecipeInfo.Duplicate(Repository.Recipes.FindById(info.Recipe.Id));
			var fragment = new EditRecipeFragment();
			var args = new Bundle();
			args.PutString("edit_recipe_info", copy.ToJSON());
			fragment.Arguments = args;
			fragment.Show(FragmentManager, "edit_recipe_dialog");
		}

		#endregion

		#region Times, categories, photos

		void ShowTime(RecipeTime type, string time)
		{
			var fragment = new EditRecipeTimeFragment();
			var args = new Bundle();
			args.PutInt("time_type", (int)type);
			args.PutString("time", time);
			fragment.Arguments = args;
			// This fragment is the target, so the time dialog can reach RecipeTimeChanged.
			fragment.SetTargetFragment(this, 0);
			fragment.Show(FragmentManager, "edit_recipe_time");
		}

		/// <summary>
		/// The new time goes straight into info.Recipe. Any other RecipeTime value is ignored, and
		/// UpdateTimes still runs.
		/// </summary>
		public void RecipeTimeChanged(RecipeTime timeType, string newTime)
		{
			switch (timeType)
			{
				case RecipeTime.PrepTime: info.Recipe.PrepTime = newTime; break;
				case RecipeTime.CookTime: info.Recipe.CookTime = newTime; break;
				case RecipeTime.TotalTime: info.Recipe.TotalTime = newTime; break;
			}
			UpdateTimes();
		}

		void CategoriesClicked(object sender, EventArgs e)
		{
			var dialog = new ChooseCategoriesFragment(ChooseCategoriesMode.EditRecipe, info.Categories);
			dialog.SetTargetFragment(this, 0);
			dialog.Show(FragmentManager, "choose_categories");
		}

		public void CategoriesSelected(object categories)
		{
			// The cast expects a List<RecipeCategory>. The list replaces the old one whole.
			info.Categories = (List<RecipeCategory>)categories;
			UpdateCategories();
		}

		/// <summary>
		/// The photo editor works on a JSON copy that comes back whole through OnPhotosDismissed.
		/// </summary>
		void PhotosClicked(object sender, EventArgs e)
		{
			// Text fields are read first, so the JSON copy, and the info that comes back from it,
			// holds the typed text.
			ReadFields();
			var fragment = new EditPhotosFragment();
			var args = new Bundle();
			args.PutString("edit_recipe_info", info.ToJSON());
			fragment.Arguments = args;
			fragment.SetTargetFragment(this, 0);
			fragment.Show(FragmentManager, "edit_photos");
		}

		public void OnPhotosDismissed(EditRecipeInfo editRecipeInfo)
		{
			// The returned object replaces the working copy whole, including any photo changes.
			// Later ReadFields calls write the text fields onto it.
			info = editRecipeInfo;
			UpdatePhotos();
		}

		#endregion

		#region MarkdownTools.Callback

		public void ShowMarkdownLinkDialog(string selection)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_markdown_link, null);
			var title = view.FindViewById<EditText>(Resource.Id.link_title);
			var url = view.FindViewById<EditText>(Resource.Id.link_url);
			// The selected text becomes the link title, and the user supplies the URL.
			title.Text = selection;
			new AlertDialog.Builder(Activity)
				.SetTitle(Localized.AddLink)
				.SetView(view)
				.SetPositiveButton(Localized.Insert, (s, e) => markdownTools.InsertLink(title.Text, url.Text))
				.SetNegativeButton(Localized.Cancel, (s, e) => { })
				.Show();
		}

		public void ShowMarkdownImagesDialog()
		{
			var photos = info.NonDeletedPhotos;
			// With no photos there is nothing to insert, so the user is told how to add one.
			if (photos.Count == 0)
			{
				ShowAlert(Localized.NoRecipePhotos, Localized.AddPhotoInstructions);
				return;
			}
			new AlertDialog.Builder(Activity)
				.SetTitle(Localized.AddMarkdownPhotoInstructions)
				.SetItems(photos.Select(p => p.Name).ToArray(), (s, e) => markdownTools.InsertPhotos(new List<RecipePhoto> { photos[e.Which] }))
				.Show();
		}

		public void ShowMarkdownRecipesDialog()
		{
			// The recipes are fetched with a default RecipeQuery. A pick's index maps back into
			// the same list.
			var recipes = Repository.Recipes.FetchRecipes(new RecipeQuery()).ToList();
			new AlertDialog.Builder(Activity)
				.SetTitle(Localized.ChooseRecipe)
				.SetItems(recipes.Select(r => r.DisplayName).ToArray(), (s, e) => markdownTools.InsertRecipeLink(recipes[e.Which]))
				.Show();
		}

		public void ShowMarkdownHelpDialog()
		{
			new MarkdownHelpFragment().Show(FragmentManager, "markdown_help");
		}

		#endregion
	}
}
