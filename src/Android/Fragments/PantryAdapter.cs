/*
 * Binds pantry rows in a sectioned recycler list. The adapter inflates a pantry cell for row-type
 * views and passes every other view type, such as section headers, to the base adapter. When a row
 * is bound, it fills the cell's three text views from the PantryItem at that position. It also
 * builds one status line from the purchase date, the expiration state and the stock flag. The view
 * holder looks up those text views once, when the cell is created, so binding only sets text and
 * visibility.
 */
using Android.Views;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Database;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;

namespace Paprika.Android.Fragments
{
	internal class PantryAdapter : SectionedRecyclerAdapter
	{
		public PantryAdapter(FetchedCollection<PantryItem> items) : base(items)
		{ }

		public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
		{
			// The base call runs for every view type, so only row cells get the pantry fill below.
			base.OnBindViewHolder(holder, position);

			if (holder.ItemViewType == ROW)
			{
                var vh = holder as PantryItemViewHolder;
				// The position indexes the same collection the base adapter uses, so a ROW
				// position is taken to hold a PantryItem.
				var item = (PantryItem)collection[position];

				vh.Quantity.Text = item.Quantity;
				vh.Ingredient.Text = item.Ingredient;

                List<string> descriptions = new List<string>();
				if (item.PurchaseDate.HasValue)
				{
					descriptions.Add(Localized.Bought + ": " + item.PurchaseDate.Value.ToShortDateString());
				}
				if (item.ExpirationDate.HasValue)
				{
					// Only dates strictly before today count as expired, so an item expiring today
					// still reads as expires.
					if (item.ExpirationDate.Value < DateTime.Today)
					{
						descriptions.Add(Localized.Expired + ": " + item.ExpirationDate.Value.ToShortDateString());
                    }
					else
					{
						descriptions.Add(Localized.Expires + ": " + item.ExpirationDate.Value.ToShortDateString());
					}
                }

				if (!item.InStock)
				{
					descriptions.Add(Localized.OutOfStock);
				}

				// Parts are joined with two spaces. An in-stock item with no dates gets an empty
				// line, which is hidden below.
				vh.Date.Text = string.Join("  ", descriptions);

				vh.Quantity.SetVisible(vh.Quantity.Text.Length > 0);
				vh.Date.SetVisible(vh.Date.Text.Length > 0);
			}
		}

		public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			if (viewType == ROW)
			{
				var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_pantry_item, parent, false);
				// The adapter's Callback is handed to the base holder along with the inflated
				// cell.
				return new PantryItemViewHolder(view, Callback);
			}
			
			return base.OnCreateViewHolder(parent, viewType);
		}
	}

	internal class PantryItemViewHolder : RecyclerViewHolder
	{
		public PantryItemViewHolder(View view, Callback callback) : base(view, callback)
		{
			this.Ingredient = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.pantry_item_ingredient);
			this.Quantity = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.pantry_item_qty);
			this.Date = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.pantry_item_date);
		}

		public global::Android.Widget.TextView Ingredient { get; private set; }
		public global::Android.Widget.TextView Quantity { get; private set; }
		public global::Android.Widget.TextView Date { get; private set; }
	}
}
