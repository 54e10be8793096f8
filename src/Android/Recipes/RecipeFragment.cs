/*
 * Shows one stored recipe, chosen by the "id" argument, with a header of details and two pages for
 * ingredients and directions, kept in step with tabs. LoadRecipe rebuilds everything from the
 * database, and it runs again whenever an EntityUpdated message names this recipe. Menu actions
 * that change the recipe save it and send that message, so the screen refreshes through the same
 * path. View state such as page and measurement system sits in a RecipeViewState, taken from the
 * pin when there is one. StateChanged writes it back to the pin after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Groceries;
using Paprika.Android.Messages;
using Paprika.Android.Photos;
using Paprika.Android.Timers;
using Paprika.Android.Utils;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Recipes
{
	/// <summary>
	/// One recipe (Arguments "id"): photo, details, and a pager of ingredients and directions (with
	/// notes) shown in RecipeWebViews. Checked ingredients and the current step are saved with the
	/// recipe; scale is saved too, the measurement system and the shown page stay in the
	/// RecipeViewState, which PinnedRecipesManager keeps while the recipe is pinned.
	/// </summary>
	public class RecipeFragment : BaseFragment, RecipeWebView.ICallback
	{
		/// <summary>
		/// Reloaded from the database on each LoadRecipe, and null when the id is not found.
		/// </summary>
		Recipe recipe;
		RecipeViewState state;
		/// <summary>
		/// Id of the recipe that state belongs to, used to detect a change of id.
		/// </summary>
		long stateId;
		RecipeWebView ingredientsView, directionsView;
		ViewPager viewPager;
		TabLayout tabLayout;
		TextView infoText;
		ImageView imageView;

		public RecipeFragment()
		{
			// Arguments is created here, so the id constructor can write into it and a
			// framework-created instance still has a bundle.
			Arguments = new Bundle();
		}

		public RecipeFragment(long id) : this()
		{
			Arguments.PutLong("id", id);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_recipe, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			SetNavigationMode(NavigationMode.Back);
			toolbar.InflateMenu(Resource.Menu.menu_recipe);

			infoText = view.FindViewById<TextView>(Resource.Id.infoText);
			imageView = view.FindViewById<ImageView>(Resource.Id.imageView);
			ingredientsView = new RecipeWebView(Context) { Id = Resource.Id.ingredients_view, Type = RecipeWebViewType.Ingredients, Callback = this };
			directionsView = new RecipeWebView(Context) { Id = Resource.Id.directions_view, Type = RecipeWebViewType.Directions, Callback = this };
			// Each web view sits in its own scroll container, and those containers are the two
			// pages.
			var ingredientsContainer = new NestedScrollView(Context);
			ingredientsContainer.AddView(ingredientsView);
			var directionsContainer = new NestedScrollView(Context);
			directionsContainer.AddView(directionsView);

			var adapter = new RecipePagerAdapter(ingredientsContainer, directionsContainer);
			viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
			viewPager.Adapter = adapter;
			viewPager.PageSelected += PageSelected;
			tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
			// One tab per pager page, titled from the adapter.
			for (var i = 0; i < adapter.Count; i++)
				tabLayout.AddTab(tabLayout.NewTab().SetText(adapter.GetPageTitleFormatted(i).ToString()));
			// Tab clicks move the pager, and PageSelected selects the matching tab, which keeps
			// both in step.
			tabLayout.TabSelected += (s, e) => viewPager.CurrentItem = e.Tab.Position;

			LoadRecipe();
			// Subscribed after the first load and removed in OnDestroyView, so updates reach only
			// a live view.
			Messenger.Shared.Subscribe<EntityUpdated>(RecipeUpdated, typeof(Recipe));
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			Messenger.Shared.Unsubscribe<EntityUpdated>(RecipeUpdated, typeof(Recipe));
		}

		void RecipeUpdated(EntityUpdated message)
		{
			// Only updates for this recipe reload it, and only while the view exists.
			if (View != null && message.Entity is Recipe updated && updated.Id == recipe?.Id)
				LoadRecipe();
		}

		void LoadRecipe()
		{
			recipe = Repository.Recipes.FindById(Arguments.GetLong("id"));
			if (recipe == null || recipe.Status == SyncEntityStatus.Deleted)
			{
				toolbar.Title = Localized.RecipeNotFound;
				// With the menu cleared, no menu action can run against the missing recipe.
				toolbar.Menu.Clear();
				return;
			}

			// The fragment can be given another recipe id while its view is away (a pinned recipe picked in the drawer).
			if (state == null || stateId != recipe.Id)
			{
				// A pinned recipe resumes its saved view state. Otherwise the state starts fresh.
				state = PinnedRecipesManager.Shared.GetPin(recipe) ?? new RecipeViewState();
				stateId = recipe.Id;
			}
			toolbar.Title = recipe.DisplayName;
			imageView.SetImageBitmap(PhotoManager.Shared.GetRecipeThumbnail(recipe));
			infoText.Text = Info();

			var photos = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).ToList();
			// Photo files in the HTML resolve against the photos directory through this base URL.
			var baseUrl = "file://" + Files.PhotosDirectory + "/";
			// Selections are set before the HTML loads, so the pages open with checked ingredients
			// and the current step.
			ingredientsView.SelectedIngredients = recipe.SelectedIngredients;
			directionsView.SelectedDirection = recipe.SelectedDirection;
			ingredientsView.LoadDataWithBaseURL(baseUrl, Html.IngredientsDisplayHtml(recipe, IsTabletLayout, state.MeasurementSystem, photos), "text/html", "utf-8", null);
			directionsView.LoadDataWithBaseURL(baseUrl, Html.DirectionsDisplayHtml(recipe, IsTabletLayout, true, photos), "text/html", "utf-8", null);

			// Page 0 is ingredients and page 1 is directions.
			var page = state.IsShowingIngredients ? 0 : 1;
			viewPager.CurrentItem = page;
			tabLayout.GetTabAt(page).Select();
			UpdateMenu();
		}

		string Info()
		{
			var lines = new List<string>();
			// Blank values are skipped, so a recipe with only servings and a source gives two
			// lines.
			void Add(string label, string value)
			{
				if (!string.IsNullOrWhiteSpace(value))
					lines.Add(label + ": " + value);
			}
			Add(Localized.Servings, recipe.GetScaledServings(true));
			Add(Localized.PrepTime, recipe.PrepTime);
			Add(Localized.CookTime, recipe.CookTime);
			Add(Localized.TotalTime, recipe.TotalTime);
			Add(Localized.Difficulty, recipe.Difficulty);
			Add(Localized.Source, recipe.Source);
			var categories = Repository.RecipeCategories.FetchCategoriesForRecipe(recipe).ToList();
			if (categories.Count > 0)
				Add(Localized.Categories, RecipeCategory.SortedNames(categories));
			// A rating of 0 repeats the star zero times, which gives an empty string, so no Rating
			// line appears.
			Add(Localized.Rating, string.Concat(Enumerable.Repeat("★", (int)recipe.Rating)));
			// The Units line appears only when a system other than Default is chosen.
			if (state.MeasurementSystem is MeasurementSystem system)
				Add(Localized.Units, system.GetTitle());
			if (recipe.OnFavorites)
				lines.Add(Localized.Favorites);
			return string.Join("\n", lines);
		}

		void UpdateMenu()
		{
			toolbar.Menu.FindItem(Resource.Id.pin).SetTitle(recipe.IsPinned ? Localized.UnpinRecipe : Localized.PinRecipe);
			toolbar.Menu.FindItem(Resource.Id.favorite).SetTitle(recipe.OnFavorites ? Localized.RemoveFromFavorites : Localized.AddToFavorites);
		}

		/// <summary>
		/// A pinned recipe keeps its view state in the pin.
		/// </summary>
		void StateChanged()
		{
			// An unpinned recipe keeps its view state only in this fragment.
			if (recipe.IsPinned)
				PinnedRecipesManager.Shared.UpdatePin(recipe, state);
		}

		void PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			state.IsShowingIngredients = e.Position == 0;
			tabLayout.GetTabAt(e.Position).Select();
			StateChanged();
		}

		protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case Resource.Id.scale:
					ScaleClicked();
					break;
				case Resource.Id.pin:
					// AddPin stores the current view state with the pin.
					if (recipe.IsPinned)
						PinnedRecipesManager.Shared.Unpin(recipe);
					else
						PinnedRecipesManager.Shared.AddPin(recipe, state);
					break;
				case Resource.Id.favorite:
					recipe.OnFavorites = !recipe.OnFavorites;
					Repository.Recipes.SaveOnFavorites(recipe);
					// This fragment also receives the message, and the reload that follows updates
					// the menu titles and the info text.
					Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
					break;
				case Resource.Id.rating:
					RatingClicked();
					break;
				case Resource.Id.edit:
					var edit = new EditRecipeFragment();
					edit.Arguments = new Bundle();
					// No is_browser is passed, so the form runs in its normal mode, and Save or
					// Discard handle the edits.
					edit.Arguments.PutString("edit_recipe_info", new EditRecipeInfo(recipe).ToJSON());
					edit.Show(FragmentManager, "edit_recipe_dialog");
					break;
				case Resource.Id.add_to_grocery_list:
					new ChooseIngredientsFragment(new List<Recipe> { recipe }).Show(FragmentManager, "choose_ingredients");
					break;
				case Resource.Id.print:
					// Photos are checked first, and the callback runs after that check.
					PhotoDownload.CheckDownloadedPhotos(new List<Recipe> { recipe }, () =>
						new PrintRecipeFragment(new List<Recipe> { recipe }, state.MeasurementSystem).Show(FragmentManager, "print_recipe"), Activity);
					break;
				case Resource.Id.email:
					PhotoDownload.CheckDownloadedPhotos(new List<Recipe> { recipe }, EmailRecipe, Activity);
					break;
			}
		}

		/// <summary>
		/// Mails the recipe as text with the recipe attached as a .paprikarecipes file.
		/// </summary>
		void EmailRecipe()
		{
			var attachment = new PaprikaAttachment(recipe);
			var file = new Java.IO.File(attachment.GenerateAttachmentAtTempUrl());
			// The temp file is shared through the app's FileProvider authority so the mail app can
			// read it.
			var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Context, Files.Authority, file);
			Mail.Send(Context, recipe.DisplayName, Html.RecipePlainText(recipe) + "\n\n" + attachment.GenerateTitle(), uri, attachment.MimeType);
		}

		/// <summary>
		/// Scale takes a number or fraction ("2", "1/2", "1 1/2"); 1 clears it. The measurement
		/// system is Default (as written), Metric or US.
		/// </summary>
		void ScaleClicked()
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_recipe_scale, null);
			var scaleText = view.FindViewById<EditText>(Resource.Id.scale_text);
			// No scale shows as "1".
			scaleText.Text = recipe.ScaledFraction?.ToMixedNumberString() ?? "1";
			// Position in this list equals spinner position. Null is Default, meaning units as
			// written.
			var systems = new List<MeasurementSystem?> { null, MeasurementSystem.Metric, MeasurementSystem.Standard };
			var unitsSpinner = view.FindViewById<Spinner>(Resource.Id.units_spinner);
			unitsSpinner.Adapter = new SpinnerArrayAdapter<MeasurementSystem?>(Activity, systems, o => o?.GetTitle() ?? Localized.Default);
			unitsSpinner.SetSelection(systems.IndexOf(state.MeasurementSystem));

			new AlertDialog.Builder(Activity)
				.SetTitle(Localized.ScaleAndConvert)
				.SetView(view)
				.SetPositiveButton(Resource.String.done, (s, e) =>
				{
					// "2/2" parses to 1 and clears the scale. "0", negatives or unparsable text
					// leave the scale unchanged, but the units choice below still applies.
					var fraction = Fraction.ParseFraction(scaleText.Text.Trim());
					if (fraction != null && fraction.ToDouble() > 0)
					{
						recipe.Scale = fraction.ToDouble() == 1 ? null : fraction.ToString();
						Repository.Recipes.SaveScale(recipe);
					}
					// Math.Max keeps the index at 0 if the spinner reports no selection (-1).
					state.MeasurementSystem = systems[Math.Max(0, unitsSpinner.SelectedItemPosition)];
					StateChanged();
					// Scale and units are shown through the reload this message triggers.
					Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
				})
				.SetNegativeButton(Resource.String.cancel, (s, e) => { })
				.Show();
		}

		void RatingClicked()
		{
			// Index equals rating: 0 is None and 5 is five stars.
			var titles = Enumerable.Range(0, 6).Select(r => r == 0 ? Localized.None : string.Concat(Enumerable.Repeat("★", r))).ToArray();
			new AlertDialog.Builder(Activity)
				.SetTitle(Localized.Rating)
				.SetSingleChoiceItems(titles, (int)recipe.Rating, (s, e) =>
				{
					// The chosen index is the new rating, and the dialog closes after a single
					// pick.
					recipe.Rating = e.Which;
					Repository.Recipes.Save(recipe, true);
					Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
					(s as AlertDialog)?.Dismiss();
				})
				.Show();
		}

		#region RecipeWebView.ICallback

		public void SelectedIngredientsChanged(string selected)
		{
			// The work runs on the main thread, where the views and the recipe are touched. The
			// view's copy is updated so it matches the saved value.
			Dispatcher.Main(() =>
			{
				recipe.SelectedIngredients = selected;
				ingredientsView.SelectedIngredients = selected;
				Repository.Recipes.SaveSelectedIngredients(recipe);
			});
		}

		public void SelectedDirectionChanged(int selected)
		{
			Dispatcher.Main(() =>
			{
				// A negative index clears the current step.
				recipe.SelectedDirection = selected < 0 ? null : selected.ToString();
				directionsView.SelectedDirection = recipe.SelectedDirection;
				Repository.Recipes.SaveSelectedDirection(recipe);
			});
		}

		public void TimerClicked(string time, double x, double y)
		{
			// The time is parsed with the invariant culture, so "1.5" reads the same in every
			// locale.
			Dispatcher.Main(() => new TimerFragment(recipe.DisplayName, double.Parse(time, CultureInfo.InvariantCulture)).Show(FragmentManager, "timer"));
		}

		public void ImageClicked(string uid)
		{
			Dispatcher.Main(() =>
			{
				var photos = Repository.RecipePhotos.FetchPhotosForRecipe(recipe.Uid).ToList();
				var gallery = new PhotoGalleryFragment { Arguments = new Bundle() };
				gallery.Arguments.PutString("recipe_uid", recipe.Uid);
				gallery.Arguments.PutString("image_url", recipe.ImageUrl);
				// A uid not found gives -1, so the gallery opens at the first photo.
				gallery.Arguments.PutInt("photo_pos", Math.Max(0, photos.FindIndex(o => o.Uid == uid)));
				gallery.Show(FragmentManager, "photo_gallery");
			});
		}

		public void WebViewLoaded(RecipeWebView webView)
		{
		}

		/// <summary>
		/// recipe://Name opens that recipe; other links open in the browser.
		/// </summary>
		public void LinkClicked(string link)
		{
			if (link.StartsWith("recipe://"))
			{
				var name = Uri.UnescapeDataString(link.Substring("recipe://".Length)).UnescapedHtml();
				var id = Repository.Recipes.FindFirstRecipeIdByName(name);
				if (id == null)
					ShowAlert(Localized.RecipeNotFound, name);
				else
					(ParentFragment as Navigator)?.ShowFragment(new RecipeFragment(id.Value));
			}
			else if (link.StartsWith("http://") || link.StartsWith("https://"))
			{
				// Links with any other scheme do nothing.
				Messenger.Shared.Send(new Navigate(AppSection.Browser, link));
			}
		}

		#endregion
	}
}
