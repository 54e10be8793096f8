/*
 * Recycler adapter for the list of menus: each row shows a menu's name. Rows can be reordered by
 * dragging, and the new order is saved through the menus repository.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Menus
{
    public class MenuAdapter : ObservableRecyclerAdapter
    {
        public MenuAdapter(FetchedCollection<Menu> menus) : base(menus)
        {

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            var vh = holder as MenuViewHolder;
            // Reads from the fetched collection directly, since every row in this list is a Menu.
            var menu = (Menu)collection[position];
            vh.Name.Text = menu.Name;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The row is inflated without attaching it, as RecyclerView attaches rows itself.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.menu_row, parent, false);
            return new MenuViewHolder(view, Callback);
        }

        public override void OnItemMove(int fromPosition, int toPosition)
        {
            // The base handles the move first, then ProcessItemMove saves the new order through
            // Repository.Menus.
            base.OnItemMove(fromPosition, toPosition);
            ProcessItemMove<Menu>(fromPosition, toPosition, Repository.Menus);
        }
    }
}
