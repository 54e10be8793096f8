/*
 * Sectioned recycler adapter for one menu's items, where each day is a header row followed by its
 * items. Item rows show the recipe name and the meal type in the type's color, or "none" in black
 * when the item has no type. After a drag, every item whose day or order no longer matches its row
 * is saved, and an update message is sent for each saved item.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Utils;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Meals;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using AView = Android.Views.View;

namespace Paprika.Android.Menus
{
    internal class MenuItemAdapter : SectionedRecyclerAdapter
    {
        public MenuItemAdapter(FetchedCollection<MenuItem> items) : base(items)
        {

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Header rows are bound by the base class; only item rows are filled in here.
            if (holder.ItemViewType == ROW) {
                var vh = holder as MenuItemViewHolder;
                var menuItem = (MenuItem)collection[position];

                var type = MealManager.Shared.GetType(menuItem);

                vh.Recipe.Text = menuItem.Name;
                // With no type the label reads Localized.None, and the color branch below falls
                // back to black.
                vh.Type.Text = type?.DisplayName ?? Localized.None;

                if (type != null)
                {
                    var color = Colors.Parse(type.Color);
                    vh.Type.SetTextColor(color);
                }
                else
                {
                    var context = vh.Type.Context;
                    vh.Type.SetTextColor(context.GetColorObj(Resource.Color.black));
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == ROW)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.menu_item_row, parent, false);
                return new MenuItemViewHolder(view, Callback);
            }

            // Other view types, such as day headers, are built by the base class.
            return base.OnCreateViewHolder(parent, viewType);
        }

        /// <summary>
        /// Saves what the moved rows show: each item takes the day of the header above it and its
        /// row index as order (within a day meal types still come first, as MenuItemQuery sorts).
        /// Nothing goes above Day 1's header (row 0).
        /// </summary>
        public override void OnItemMove(int fromPosition, int toPosition)
        {
            base.OnItemMove(fromPosition, toPosition);
            // A negative source position or a drop onto row 0 leaves the data unchanged.
            if (fromPosition < 0 || toPosition < 1)
                return;

            // The loop walks a local list with the move applied, so it sees the rows in their new
            // order.
            var rows = new List<object>(collection);
            rows.Move(fromPosition, toPosition);
            var moved = new List<MenuItem>();
            // Counts headers as they pass, so rows after the first header get day 1. Example: rows
            // [Day 1 header, A, B, Day 2 header, C]; moving C from 4 to 2 gives [header, A, C, B,
            // header], so C is saved as day 1 with order 2 and B as order 3, while A keeps day 1
            // with order 1 and is not saved.
            long day = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                // Items whose day and order already match are skipped, so only changed rows reach
                // the repository.
                if (rows[i] is SectionInfo)
                    day++;
                else if (rows[i] is MenuItem item && (item.Day != day || item.OrderFlag != i))
                {
                    item.Day = day;
                    item.OrderFlag = i;
                    Repository.MenuItems.Save(item, true);
                    moved.Add(item);
                }
            }

            // As in ProcessItemMove, messages go out once every item is saved.
            foreach (var item in moved)
                Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, loadedFromDb: true), typeof(MenuItem));
            // The recycler view is told about the move only after all the saves and messages.
            NotifyItemMoved(fromPosition, toPosition);
        }
    }
}
