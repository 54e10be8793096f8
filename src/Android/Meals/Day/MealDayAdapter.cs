/*
 * Binds meals into a sectioned list, using a meal row layout for item rows and the base adapter
 * for every other view type.
 */
using Android.Runtime;
using Android.Views;
using Paprika.Android.Base;
using Paprika.Android.Utils;
using Paprika.Shared.Database;
using Paprika.Shared.Models;
using static Android.Views.View;

namespace Paprika.Android.Meals.Day
{
    public class MealDayAdapter : SectionedRecyclerAdapter
    {
        public MealDayAdapter(FetchedCollection<Meal> items) : base(items)
        {
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // Section headers and other types are fully handled by the base call above.
            if (holder.ItemViewType == ROW)
            {
                var vh = holder as MealDayViewHolder;
                // The shared collection is indexed by adapter position, so headers and meals share
                // one position space.
                var meal = (Meal)collection[position];
                vh.Recipe.Text = meal.DisplayName;
                // A meal with no linked recipe UID is shown in italics, one with a recipe in
                // normal style.
                vh.Recipe.SetTypeface(null, meal.RecipeUid == null ? global::Android.Graphics.TypefaceStyle.Italic : global::Android.Graphics.TypefaceStyle.Normal);
            }
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == ROW)
            {
                // Inflating without attaching lets the RecyclerView add the row itself; the
                // adapter's Callback is passed on for click handling.
                return new MealDayViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_meal, parent, false), Callback);
            }

            return base.OnCreateViewHolder(parent, viewType);
        }
    }
}
