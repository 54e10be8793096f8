/*
 * Collects a meal's choices across pager pages and saves the result as meals. Child pages call
 * KindSelected, RecipeSelected, MenuSelected, NoteEntered or TypeSelected on this parent; each
 * call stores its value in a field and advances the pager by one page. SaveClicked reads those
 * fields. If there is no date, it shows a DatePickerFragment whose DateSelected stores the date
 * and runs SaveClicked again. Every meal goes through AddMeal, which saves it and sends an
 * EntityUpdated message. The date survives recreation through Arguments, and the type survives
 * through saved instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Meals;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Meals.Wizard
{
	/// <summary>
	/// Wizard that plans a recipe, a note or a whole menu on a day. Its pages are child fragments in
	/// a pager; each reports its choice here and the wizard moves on. Save shows on the last page.
	/// Without a date (the week view has no selected day) the date is asked for when saving.
	/// </summary>
	public class AddMealFragment : BaseFragment, DatePickerFragment.Callback
	{
		/// <summary>
		/// Preset from saved state or the last used type; the code checks it for null before saving
		/// or storing it.
		/// </summary>
		protected MealType Type { get; set; }
		protected Meal.Kind Kind { get; set; }
		protected string Note { get; set; }
		protected Recipe Recipe { get; set; }
		protected AddMealPagerAdapter PagerAdapter { get; private set; }

		/// <summary>
		/// Only set when a menu is picked, and only read when Kind is Menu.
		/// </summary>
		private Paprika.Shared.Models.Menu menu;
		/// <summary>
		/// Null means no day was given, so saving asks for one first.
		/// </summary>
		private DateTime? date;
		private ViewPager pager;

		public AddMealFragment() { }

		/// <summary>
		/// The date is kept in Arguments as a Posix string so that it survives recreation of the
		/// fragment, whereas the field is rebuilt in OnCreate.
		/// </summary>
		public AddMealFragment(DateTime? date)
		{
			Arguments = new Bundle();
			Arguments.PutString("date", Date.ToPosix(date));
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			date = Date.FromPosix(Arguments?.GetString("date"));
			// The last used type is the default; a saved choice wins.
			Type = Repository.MealTypes.FindByUid(savedInstanceState?.GetString("type")) ?? MealManager.Shared.GetLastUsedMealType();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// Only a non-null type is written to the saved state.
			if (Type != null)
			{
				outState.PutString("type", Type.Uid);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_add_meal, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			SetNavigationMode(NavigationMode.Close);
			toolbar.SetTitle(Resource.String.AddMeal);
			toolbar.InflateMenu(Resource.Menu.menu_dialog_save);

			// The child fragment manager makes the pages children of this wizard, which lets them
			// reach it through ParentFragment to report their choices.
			PagerAdapter = new AddMealPagerAdapter(ChildFragmentManager);
			SetupFragments();

			pager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
			pager.Adapter = PagerAdapter;
			// Save visibility is checked again on every page change.
			pager.PageSelected += (sender, e) => UpdateSaveButton();
			UpdateSaveButton();
		}

		protected virtual void SetupFragments()
		{
			// Page order is kind, then recipe, menu or note, then type; the method is virtual so
			// that subclasses can supply other pages. Passing true offers the menu option.
			PagerAdapter.Fragments.Add(new ChooseMealKindFragment(true));
			PagerAdapter.Fragments.Add(new ChooseMealRecipeFragment());
			// The type page is preset with the current Type.
			PagerAdapter.Fragments.Add(new ChooseMealTypeFragment(Type, false));
		}

		void UpdateSaveButton()
		{
			// With three pages, Save shows only when CurrentItem is 2, which is Count 3 minus 1.
			toolbar.Menu.FindItem(Resource.Id.saveButton)?.SetVisible(pager.CurrentItem == PagerAdapter.Count - 1);
		}

		#region Pages

		public void KindSelected(Meal.Kind kind)
		{
			Kind = kind;
			// The second page needs the kind to know what to show, and SetKind stores it even
			// before that page has a view.
			PagerAdapter.Fragments.OfType<ChooseMealRecipeFragment>().FirstOrDefault()?.SetKind(kind);
			NavigateForward();
		}

		public void RecipeSelected(Recipe recipe)
		{
			Recipe = recipe;
			NavigateForward();
		}

		public void MenuSelected(Paprika.Shared.Models.Menu menu)
		{
			this.menu = menu;
			NavigateForward();
		}

		public void NoteEntered(string note)
		{
			Note = note;
			NavigateForward();
		}

		public void TypeSelected(MealType type)
		{
			Type = type;
			NavigateForward();
		}

		public void NavigateForward()
		{
			pager.CurrentItem = pager.CurrentItem + 1;
		}

		/// <summary>
		/// Back on the first page leaves the wizard.
		/// </summary>
		public void NavigateBack()
		{
			if (pager.CurrentItem > 0)
			{
				pager.CurrentItem = pager.CurrentItem - 1;
			}
			else
			{
				Dismiss();
			}
		}

		#endregion

		protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.saveButton)
			{
				SaveClicked();
			}
		}

		/// <summary>
		/// The request code is ignored; once the date is stored, the retried save passes the date
		/// check.
		/// </summary>
		public void DateSelected(DateTime date, int requestCode)
		{
			this.date = date;
			SaveClicked();
		}

		/// <summary>
		/// A menu's day 1 falls on the chosen date, day 2 on the next, and so on; its items keep
		/// their own meal type, and items without one take the chosen type.
		/// </summary>
		protected virtual void SaveClicked()
		{
			if (date == null)
			{
				var picker = new DatePickerFragment();
				picker.Arguments = new Bundle();
				picker.SetTargetFragment(this, 0);
				picker.Show(FragmentManager, "choose_date");
				return;
			}

			if (Kind == Meal.Kind.Menu)
			{
				// Item Day 1 lands on the chosen date; for example, with a chosen date of the
				// 10th, an item on Day 3 lands on the 12th.
				foreach (var item in Repository.MenuItems.FetchMenuItemsForMenu(menu.Uid))
				{
					AddMeal(item.Name, item.RecipeUid, MealManager.Shared.GetType(item) ?? Type, date.Value.AddDays(item.Day - 1));
				}
			}
			else
			{
				// The conditionals read only the field that belongs to the kind, so a note never
				// touches Recipe and only a recipe meal gets a recipe uid.
				AddMeal(Kind == Meal.Kind.Note ? Note : Recipe.DisplayName, Kind == Meal.Kind.Recipe ? Recipe.Uid : null, Type, date.Value);
			}

			// Records the type as last used, which OnCreate reads as the default for the next
			// wizard.
			if (Type != null)
			{
				Repository.MealTypes.UpdateLastUsed(Type);
			}

			Dismiss();
		}

		void AddMeal(string name, string recipeUid, MealType type, DateTime day)
		{
			var meal = new Meal();
			meal.Name = name;
			meal.RecipeUid = recipeUid;
			meal.TypeUid = type?.Uid;
			meal.OriginalType = MealManager.Shared.GetOriginalType(type);
			meal.Date = day;
			// The order flag is requested for that day just before saving, so for a menu each meal
			// is saved before the next one asks for its flag.
			meal.OrderFlag = Repository.Meals.NextOrderFlag(day);

			Repository.Meals.Save(meal);
			Messenger.Shared.Send(new EntityUpdated(meal, ChangeType.Add), typeof(Meal));
		}
	}

	public class AddMealPagerAdapter : FragmentStatePagerAdapter
	{
		/// <summary>
		/// Filled by SetupFragments before the adapter is set on the pager; Count and GetItem both
		/// read this list.
		/// </summary>
		public List<Fragment> Fragments = new List<Fragment>();

		public AddMealPagerAdapter(FragmentManager fm) : base(fm) { }

		public override int Count => Fragments.Count;

		public override Fragment GetItem(int position)
		{
			// Returns the instances held in the list rather than creating new pages.
			return Fragments[position];
		}
	}

	/// <summary>
	/// Single-choice rows for the wizard's pages; the chosen row shows a checked box.
	/// </summary>
	public class OptionAdapter : RecyclerAdapter
	{
		readonly List<object> items;
		readonly Func<object, string> title;

		public OptionAdapter(List<object> items, Func<object, string> title)
		{
			this.items = items;
			this.title = title;
			// One false flag per item, so no row is checked at first.
			selection = new List<bool>(new bool[items.Count]);
		}

		public override int ItemCount => items.Count;

		public override object GetItem(int position)
		{
			return items[position];
		}

		public void SelectOnly(int position)
		{
			for (var i = 0; i < items.Count; i++)
			{
				// Checks the given row and unchecks every other row, so at most one row is
				// checked.
				if (i == position) SelectItem(i); else DeselectItem(i);
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// Reuses the day row holder from Menus for its name and checkbox.
			var vh = holder as Menus.DayViewHolder;
			vh.Name.Text = title(items[position]);
			vh.Checkbox.Checked = IsSelected(position);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return new Menus.DayViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recycler_cell_so_option, parent, false), Callback);
		}
	}
}
