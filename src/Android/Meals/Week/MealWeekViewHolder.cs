/*
 * Holds the recipe and meal-type text views of one meal row, looked up once when the holder is
 * built; the base holder keeps the callback.
 */
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Android.Meals.Week
{
  public class MealWeekViewHolder : RecyclerViewHolder
  {
    public TextView RecipeText { get; private set; }
    public TextView TypeText { get; private set; }

    public MealWeekViewHolder (View view, RecyclerViewHolder.Callback callback) : base (view, callback)
    {
      RecipeText = view.FindViewById<TextView> (Resource.Id.recipe_text);
      TypeText = view.FindViewById<TextView> (Resource.Id.type_text);
    }
  }
}
