using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Utils;
using Paprika.Shared.Database;
using Paprika.Shared.Meals;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AView = Android.Views.View;

namespace Paprika.Android.Menus
{
    /// <summary>
    /// View type 1 is a menu item row. Other types, such as day headers, fall through to the base
    /// adapter.
    /// </summary>
    internal class MenuItemAdapter : SectionedRecyclerAdapter
    {
        public MenuItemAdapter(FetchedCollection<MenuItem> items) : base(items)
        {

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder.ItemViewType == 1) {
                var vh = holder as MenuItemViewHolder;
                var menuItem = (MenuItem)collection[position];

                var type = MealManager.Shared.GetType(menuItem);

                vh.Recipe.Text = menuItem.Name;
                // A type that cannot be resolved shows the localized None in black.
                vh.Type.Text = type?.DisplayName ?? Localized.None;

                if (type != null)
                {
                    var color = Colors.Parse(type.Color);
                    vh.Type.SetTextColor(color);
                }
                else
                {
                    var context = vh.Type.Context;
                    // The colour is set again on every bind. Otherwise a recycled row would keep
                    // the previous type's colour.
                    vh.Type.SetTextColor(context.GetColorObj(Resource.Color.black));
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == 1)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.menu_item_row, parent, false);
                return new MenuItemViewHolder(view, Callback);
            }

            return base.OnCreateViewHolder(parent, viewType);
        }
    }
}
