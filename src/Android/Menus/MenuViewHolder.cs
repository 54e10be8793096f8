/*
 * Holds the name label of a menu list row, found once when the row is created.
 */
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Menus
{
    public class MenuViewHolder : RecyclerViewHolder
    {
        public TextView Name { get; private set; }

        public MenuViewHolder(View view, Callback callback) : base(view, callback)
        {
            Name = view.FindViewById<TextView>(Resource.Id.name);
        }
    }
}
