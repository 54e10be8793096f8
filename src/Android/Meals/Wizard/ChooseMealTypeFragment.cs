/*
 * Shows the meal types as a one-choice list for the add-meal wizard and passes each pick to the
 * parent AddMealFragment. The current choice is kept in Arguments under "type" as a uid. It is
 * read when the view is built and rewritten on every click, so a rebuilt view selects the last
 * pick again.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals.Wizard
{
	/// <summary>
	/// Wizard page that picks the meal type, starting on the given one. Menu items may also have
	/// none, offered as a first "None" row.
	/// </summary>
	public class ChooseMealTypeFragment : RecyclerFragment
	{
		private OptionAdapter adapter;

		public ChooseMealTypeFragment() { }

		public ChooseMealTypeFragment(MealType type, bool allowsNone)
		{
			Arguments = new Bundle();
			Arguments.PutString("type", type?.Uid);
			Arguments.PutBoolean("allows_none", allowsNone);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.card_option, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);
			toolbar.Title = Localized.MealType;

			var types = Repository.MealTypes.FetchMealTypes().Cast<object>().ToList();
			if (Arguments.GetBoolean("allows_none"))
			{
				// The null entry stands for no type. The label lambda shows it as None, and the
				// click handler passes it on as a null MealType.
				types.Insert(0, null);
			}

			adapter = new OptionAdapter(types, o => (o as MealType)?.DisplayName ?? Localized.None);
			adapter.Callback = this;
			// A null "type" matches the None row, because null?.Uid is null, so index 0 is
			// selected. If no row matches, FindIndex gives -1.
			adapter.SelectOnly(types.FindIndex(o => (o as MealType)?.Uid == Arguments.GetString("type")));
			recyclerView.SetAdapter(adapter);
		}

		protected override void NavigationClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
		{
			(ParentFragment as AddMealFragment)?.NavigateBack();
		}

		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			adapter.SelectOnly(position);

			var type = adapter.GetItem(position) as MealType;
			// Writing the pick back to Arguments lets a recreated view select the same row again.
			Arguments.PutString("type", type?.Uid);
			(ParentFragment as AddMealFragment)?.TypeSelected(type);
		}
	}
}
