/*
 * Binds a week of meals, grouped into per-day sections, to a RecyclerView. Meal rows show the meal
 * name and its meal type in that type's color. Header rows show the day's date, in red for today.
 * A header's day is found from its position among the collection's sections, used as an index into
 * the collection's Dates list, so both lists must stay in the same order.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Paprika.Android.Base;
using Paprika.Android.Utils;
using Paprika.Android.Extensions;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Extensions;
using Paprika.Shared.Meals;
using Paprika.Shared.Models;
using System;

namespace Paprika.Android.Meals.Week
{
  public class MealWeekAdapter : SectionedRecyclerAdapter
  {
    public MealWeekAdapter (FetchedCollection<Meal> items) : base (items) { }

    public override void OnBindViewHolder (AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
    {
      base.OnBindViewHolder (holder, position);

      // Rows of any other view type get only the base binding.
      if (holder.ItemViewType == TypeItem) {
        var mealHolder = holder as MealWeekViewHolder;
        var meal = (Meal)collection [position];
        MealType mealType = MealManager.Shared.GetType (meal);
        Color mealColor = Colors.Parse (mealType.Color);
        mealHolder.RecipeText.Text = meal.DisplayName;
        // Italic marks a meal with no linked recipe.
        mealHolder.RecipeText.SetTypeface (null, meal.RecipeUid == null ? TypefaceStyle.Italic : TypefaceStyle.Normal);
        mealHolder.TypeText.Text = mealType.DisplayName;
        mealHolder.TypeText.SetTextColor (mealColor);
      } else if (holder.ItemViewType == TypeSection) {
        var section = holder as SectionHeaderViewHolder;
        SectionInfo info = (SectionInfo)collection [position];
        var fetchedCollection = collection as FetchedMealCollection;
        // Example: the third section header gives index 2 and shows the date at Dates[2].
        int sectionIndex = fetchedCollection.Sections.IndexOf (info);
        DateTime date = fetchedCollection.Dates [sectionIndex];
        Color sectionColor = section.Name.Context.GetColorObj (DateTime.Today.IsSameDay (date) ? Resource.Color.material_red : Resource.Color.material_black);
        section.Name.Text = date.ToWeekdayMonthAndDayString ();
        section.Name.SetTextColor (sectionColor);
      }
    }

    public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
    {
      // Only meal rows get the custom holder, built with this adapter's Callback; every other view
      // type, section headers among them, falls to the base adapter.
      return viewType switch
      {
        TypeItem => new MealWeekViewHolder (LayoutInflater.From (parent.Context).Inflate (Resource.Layout.item_meal_week, parent, false), Callback),
        _ => base.OnCreateViewHolder (parent, viewType),
      };
    }
  }
}
