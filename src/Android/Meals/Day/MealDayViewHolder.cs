/*
 * Row holder for a meal that keeps the name label found in its layout.
 */
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Meals.Day
{
    public class MealDayViewHolder : RecyclerViewHolder
    {
        public TextView Recipe { get; private set; }
        public MealDayViewHolder(View view, RecyclerViewHolder.Callback callback) : base(view, callback)
        {
            Recipe = view.FindViewById<TextView>(Resource.Id.mealName);
        }
    }
}
