/*
 * Lists the meals of the day chosen in the month view, reusing the week view's cell layout and
 * holder and passing the fragment to them as the callback. The fragment replaces Meals, then calls
 * ResetSelection and NotifyDataSetChanged.
 */
using System.Collections.Generic;

using Android.Views;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;

using Paprika.Android.Base;
using Paprika.Android.Meals.Week;
using Paprika.Shared.Meals;
using Paprika.Shared.Models;
using Paprika.Android.Utils;

namespace Paprika.Android.Meals.Month
{
    public class MealMonthSelectedDayAdapter : RecyclerAdapter
    {
        private RecyclerViewHolder.Callback callback;

        public List<Meal> Meals { get; set; } = new List<Meal>();
        public override int ItemCount
        {
            get { return Meals.Count; }
        }

        public MealMonthSelectedDayAdapter(RecyclerViewHolder.Callback callback)
        {
            this.callback = callback;
        }

        public void ResetSelection()
        {
            // Rebuilds the inherited selection as one false entry per current meal, so it has to
            // follow any change to Meals.
            selection = new List<bool>(new bool[ItemCount]);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            var h = holder as MealWeekViewHolder;
            var meal = Meals[position];
            var type = MealManager.Shared.GetType(meal);
            var color = Colors.Parse(type.Color);

            h.RecipeText.Text = meal.DisplayName;
            // Meals with no RecipeUid are shown in italics, and the type name takes the meal
            // type's colour.
            h.RecipeText.SetTypeface(null, meal.RecipeUid == null ? TypefaceStyle.Italic : TypefaceStyle.Normal);
            h.TypeText.Text = type.DisplayName;
            h.TypeText.SetTextColor(color);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_meal_week_cell, parent, false);
            return new MealWeekViewHolder(itemView, callback);
        }

        public override object GetItem(int position)
        {
            return Meals[position];
        }
    }
}
