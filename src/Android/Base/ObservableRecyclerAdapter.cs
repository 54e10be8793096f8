/*
 * Keeps a RecyclerView in step with an ObservableCollection. Each collection change becomes a
 * matching selection update and item notification, shifted by offset adapter positions that come
 * before the collection items. ProcessItemMove persists a drag reorder by rewriting the order
 * flags of the affected entities and broadcasting updates. RecyclerFragment finds and configures
 * the RecyclerView. SectionedRecyclerAdapter splits items into SectionInfo headers and rows, and
 * only rows can be edited, selected or dragged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Paprika.Shared.Models;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Android.Base
{
	public interface IItemTouchHelperAdapter
    {
        void OnItemMove(int fromPosition, int toPosition);
        void OnClear();
    }

	public abstract class ObservableRecyclerAdapter : RecyclerAdapter
	{
		/// <summary>
		/// Checked on the adapter's Callback after every collection change, once selection and
		/// notifications are processed.
		/// </summary>
		public interface CollectionCallback
		{
			void CollectionChanged();
		}

		protected ObservableCollection<object> collection;
		/// <summary>
		/// Number of adapter positions ahead of the first collection item; for example, 5 items
		/// with offset 1 give an ItemCount of 6.
		/// </summary>
		protected int offset;

		public override int ItemCount => collection.Count + offset;



		public ObservableRecyclerAdapter(ObservableCollection<object> collection)
		{
			this.collection = collection;
			this.collection.CollectionChanged += CollectionChanged;

			// Starts with one unselected entry per collection item.
			selection = new List<bool>(new bool[collection.Count]);
		}

		public override void Destroy()
		{
			base.Destroy();

			// Unsubscribing stops the collection from calling this adapter. Afterwards collection
			// is null, so ItemCount and GetItem must not be used.
			collection.CollectionChanged -= CollectionChanged;
            collection = null;
            
        }

		public override object GetItem(int position)
		{
			// Uses position as a collection index directly, without subtracting offset.
			return collection[position];
        }





		protected virtual void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ProcessCollectionChangedEvent(e);

			(Callback as CollectionCallback)?.CollectionChanged();
		}

		protected virtual void ProcessCollectionChangedEvent(NotifyCollectionChangedEventArgs e)
		{
			// The first pass keeps selection aligned with adapter positions. Replace keeps the
			// existing flag, and Reset hands off to ClearSelectedItems.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
                        // Example: an Add at collection index 2 with offset 1 inserts an
                        // unselected flag at position 3 and later notifies position 3.
                        selection.Insert(e.NewStartingIndex + offset, false);
                        break;
					}
				case NotifyCollectionChangedAction.Remove:
					{
                        selection.RemoveAt(e.OldStartingIndex + offset);
                        break;
					}
				case NotifyCollectionChangedAction.Move:
					{
                        // Reads the flag before removing it, so the selection travels with the
                        // moved item.
                        bool wasSelected = selection[e.OldStartingIndex + offset];
                        selection.RemoveAt(e.OldStartingIndex + offset);
                        selection.Insert(e.NewStartingIndex + offset, wasSelected);
                        break;
					}
				case NotifyCollectionChangedAction.Reset:
					{
                        ClearSelectedItems();
                        break;
					}
			
			}

            // While IsUserDragging is set, selection is still kept aligned but the RecyclerView is
            // not notified.
            if (IsUserDragging)
                return;
            
            switch (e.Action)
			{
                case NotifyCollectionChangedAction.Add:
                    NotifyItemInserted(e.NewStartingIndex + offset);
                    break;

				case NotifyCollectionChangedAction.Remove:
					NotifyItemRemoved(e.OldStartingIndex + offset);
					break;

				case NotifyCollectionChangedAction.Move:
					NotifyItemMoved(e.OldStartingIndex + offset, e.NewStartingIndex + offset);
					break;

				// Replace refreshes one position, using OldStartingIndex.
				case NotifyCollectionChangedAction.Replace:
					NotifyItemChanged(e.OldStartingIndex + offset);
					break;

				case NotifyCollectionChangedAction.Reset:
					NotifyDataSetChanged();
					break;
			}
		}

		protected virtual void ProcessItemMove<T>(int fromPosition, int toPosition, BaseRepository<T> repository) where T : SyncEntity, OrderableEntity, new()
		{
			// -1 is RecyclerView's no-position value, so such a move is ignored.
			if (fromPosition == -1 || toPosition == -1)
				return;

			Log.Debug($"Item was moved from {fromPosition} to {toPosition}");
			// Works on a copy, so the observable collection is not reordered and raises no Move
			// event here.
			List<object> data = new List<object>(collection);
			// The from and to values are adapter positions; subtracting offset gives collection
			// indices.
			data.Move(fromPosition - offset, toPosition - offset);

			List<T> items = new List<T>();
			for (int i = 0; i < data.Count; i++)
			{
				// Every element is cast to T, so the collection must hold only T items, with no
				// section headers.
				T item = (T)data[i];
				// Only items whose stored OrderFlag differs from their new index are written.
				// Example: if the reordered list holds flags 0, 3, 1, 2, the first item is skipped
				// and the rest become 1, 2, 3.
				if (item.OrderFlag == i)
					continue;

				// Each changed item is marked Modified and rehashed before its order flag is
				// saved.
				item.OrderFlag = i;
				item.Status = SyncEntityStatus.Modified;
				item.SyncHash = item.GenerateHash();
				repository.UpdateOrderFlag(item);

				items.Add(item);
			}

			// Messages are sent only after all order flags are saved: one EntityUpdated per
			// changed item, sent for type T.
			foreach (T item in items)
			{
				Messenger.Shared.Send(new Paprika.Shared.Messages.EntityUpdated(item, Paprika.Shared.Messages.ChangeType.Update, loadedFromDb:true), typeof(T));
			}

			// Uses the original adapter positions, which already include offset.
			NotifyItemMoved(fromPosition, toPosition);
		}
	}

	public class RecyclerFragment : BaseFragment, RecyclerViewHolder.Callback
	{
		protected RecyclerView recyclerView;

		/// <summary>
		/// Read by SetupRecyclerView during OnViewCreated, so any change must be made before then.
		/// </summary>
		protected bool showDividers = true;

		public override void OnViewCreated(global::Android.Views.View view, global::Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			// A layout without a recyclerView view skips setup and leaves recyclerView null.
			if (recyclerView != null)
			{
				SetupRecyclerView();
			}
		}

		protected virtual void SetupRecyclerView()
		{
			// Builds a vertical linear list, with a line divider between items when showDividers
			// is true.
			LinearLayoutManager layoutManager = new LinearLayoutManager(recyclerView.Context);
			recyclerView.SetLayoutManager(layoutManager);

			if (showDividers)
            {
                Paprika.Android.Views.LineItemDecoration itemDecoration = new Paprika.Android.Views.LineItemDecoration(AndroidX.Core.Content.ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_decoration));
				recyclerView.AddItemDecoration(itemDecoration);
			}
		}





		/// <summary>
		/// The click, long-click, drag and edit hooks are empty, for subclasses to fill.
		/// </summary>
		public virtual void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
		}

		public virtual void ItemLongClicked(int position, RecyclerView.ViewHolder vh)
		{
		}

		public virtual void ItemDragged(int position, RecyclerView.ViewHolder vh)
		{
		}

		public virtual void ItemEdited(int position, RecyclerView.ViewHolder vh)
		{
		}
	}

	public class SectionedRecyclerAdapter : ObservableRecyclerAdapter
	{
		public const int HEADER = 0;
		public const int ROW = 1;
		/// <summary>
		/// Aliases: every row name equals ROW (1), and TypeSection equals HEADER (0).
		/// </summary>
		public const int TYPE_ITEM = ROW, ITEM_TYPE = ROW, TypeItem = ROW, TypeSection = HEADER;

		/// <summary>
		/// When set, adding or removing an item also refreshes the header just above it.
		/// </summary>
		public bool ShowsEmptySections { get; set; }

		public SectionedRecyclerAdapter(ObservableCollection<object> collection) : base(collection)
        {
        }



		public override int GetItemViewType(int position)
		{
			// SectionInfo items are headers and everything else is a row; position indexes the
			// collection without offset.
			if (collection[position] is Paprika.Shared.Database.SectionInfo)
				return HEADER;

			return ROW;
		}

		/// <summary>
		/// Headers cannot be edited, selected or dragged; the two methods below follow the same
		/// rule.
		/// </summary>
		public override bool CanEditRow(int position)
		{
			if (GetItemViewType(position) == ROW)
				return true;

			return false;
		}

		public override bool CanSelectRow(int position)
		{
			if (GetItemViewType(position) == ROW)
				return true;

			return false;
		}

		public override bool CanDragRow(int position)
		{
			if (GetItemViewType(position) == ROW)
				return true;

			return false;
        }



		public override RecyclerView.ViewHolder OnCreateViewHolder(global::Android.Views.ViewGroup parent, int viewType)
		{
			// Only header holders are created here; any other view type returns null, so row
			// holders come from a subclass override.
			if (viewType == HEADER)
			{
				var v = global::Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_section_header, parent, false);
				return new SectionHeaderViewHolder(v);
			}

			return null;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);

			// Base binding runs first for every holder, and headers then get their section name.
			if (holder.ItemViewType == HEADER)
			{
				SectionHeaderViewHolder vh = holder as SectionHeaderViewHolder;
				Paprika.Shared.Database.SectionInfo info = (Paprika.Shared.Database.SectionInfo)collection[position];

				vh.Name.Text = info.Name;
			}
		}

		protected override void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.CollectionChanged(sender, e);

			if (!ShowsEmptySections)
				return;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						// Example: an item added at index 4 under a header at index 3 triggers
						// NotifyItemChanged(3); an item at index 0 has nothing above it.
						int previousPosition = e.NewStartingIndex - 1;
						if (previousPosition >= 0 && GetItemViewType(previousPosition) == HEADER)
							NotifyItemChanged(previousPosition);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					{
						// A removal uses the old index the same way and refreshes the header that
						// sat just above the removed item.
						int previousPosition = e.OldStartingIndex - 1;
						if (previousPosition >= 0 && GetItemViewType(previousPosition) == HEADER)
							NotifyItemChanged(previousPosition);
					}
					break;
			}
		}
	}

	class SectionHeaderViewHolder : RecyclerView.ViewHolder
	{
		public global::Android.Widget.TextView Name { get; private set; }

		public SectionHeaderViewHolder(global::Android.Views.View view) : base(view)
		{
			// Looked up once, from the nameView id.
			Name = view.FindViewById<global::Android.Widget.TextView>(Resource.Id.nameView);
		}
	}
}
