/*
 * Holds a menu item row's two labels, the recipe name and the meal type, found once when the row
 * is created.
 */
using System;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Menus
{
    internal class MenuItemViewHolder : RecyclerViewHolder
    {
        public TextView Recipe { get; private set; }
        public TextView Type { get; private set; }

        public MenuItemViewHolder(View view, Callback callback) : base(view, callback)
        {
            Recipe = view.FindViewById<TextView>(Resource.Id.menu_item_recipe);
            Type = view.FindViewById<TextView>(Resource.Id.menu_item_type);
        }
    }
}
