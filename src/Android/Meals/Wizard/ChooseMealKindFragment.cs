/*
 * Lists the meal kinds as single-choice rows. A tap checks that row and passes the kind to the
 * parent AddMealFragment, which then moves to the next page. The menu option is removed when the
 * "shows_menu" argument is false.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals.Wizard
{
	/// <summary>
	/// First wizard page: plan a recipe, a whole menu (only where offered) or a note.
	/// </summary>
	public class ChooseMealKindFragment : RecyclerFragment
	{
		private OptionAdapter adapter;

		public ChooseMealKindFragment() { }

		/// <summary>
		/// The flag is kept in Arguments so that it survives recreation of the fragment.
		/// </summary>
		public ChooseMealKindFragment(bool showsMenu)
		{
			Arguments = new Bundle();
			Arguments.PutBoolean("shows_menu", showsMenu);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.card_option, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// The list order fixes the row positions, and ItemClicked maps a position back to its
			// kind through GetItem.
			var kinds = new List<object> { Meal.Kind.Recipe, Meal.Kind.Menu, Meal.Kind.Note };
			if (!Arguments.GetBoolean("shows_menu"))
			{
				kinds.Remove(Meal.Kind.Menu);
			}

			adapter = new OptionAdapter(kinds, o => (Meal.Kind)o == Meal.Kind.Recipe ? Localized.Recipe : (Meal.Kind)o == Meal.Kind.Menu ? Localized.Menu : Localized.Note);
			adapter.Callback = this;
			recyclerView.SetAdapter(adapter);
		}

		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			// The row is checked before the parent is told, so the choice stays visible when the
			// user comes back to this page.
			adapter.SelectOnly(position);
			(ParentFragment as AddMealFragment)?.KindSelected((Meal.Kind)adapter.GetItem(position));
		}
	}
}
