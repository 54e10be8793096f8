using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Extensions;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Adapter with a selection flag per adapter position, an editing mode that shows the rows'
	/// edit and drag controls, and drag reordering through an ItemTouchHelper.
	/// </summary>
	public abstract class RecyclerAdapter : RecyclerView.Adapter, IItemTouchHelperAdapter
	{
		protected List<bool> selection = new List<bool>();

		public RecyclerViewHolder.Callback Callback { get; set; }
		public ItemTouchHelper TouchHelper { get; set; }

		public bool AllowSelection { get; set; }
		public bool AllowEditing { get; set; }
		public bool AllowDragging { get; set; }
		public bool IsUserDragging { get; set; }

		bool isEditing;
		public bool IsEditing
		{
			get { return isEditing; }
			set
			{
				isEditing = value;
				NotifyDataSetChanged();
			}
		}

		public abstract object GetItem(int position);

		public virtual bool CanEditRow(int position) => true;
		public virtual bool CanSelectRow(int position) => true;
		public virtual bool CanDragRow(int position) => true;

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (holder is RecyclerViewHolder vh)
			{
				vh.SetSelected(IsSelected(position));
				vh.SetEditing(IsEditing && AllowEditing && CanEditRow(position));
				vh.SetDragging(IsEditing && AllowDragging && CanDragRow(position));
			}
		}

		#region Selection

		public bool IsSelected(int position)
		{
			return position >= 0 && position < selection.Count && selection[position];
		}

		public List<object> SelectedItems => Enumerable.Range(0, selection.Count).Where(IsSelected).Select(GetItem).ToList();

		public int SelectedItemCount => selection.Count(o => o);

		public void SelectItem(int position) => SetSelection(position, true);

		public void DeselectItem(int position) => SetSelection(position, false);

		public void ToggleSelection(int position) => SetSelection(position, !IsSelected(position));

		void SetSelection(int position, bool selected)
		{
			if (position < 0 || position >= ItemCount || (selected && !CanSelectRow(position)))
				return;

			while (selection.Count < ItemCount)
				selection.Add(false);

			selection[position] = selected;
			NotifyItemChanged(position);
		}

		/// <summary>
		/// Leaves one cleared flag per row.
		/// </summary>
		public void ClearSelectedItems()
		{
			selection = new List<bool>(new bool[ItemCount]);
		}

		#endregion

		#region Dragging

		public virtual void ConfigureForDragging(RecyclerView recyclerView)
		{
			AllowDragging = true;
			TouchHelper = new ItemTouchHelper(new ItemTouchHelperCallback(this));
			TouchHelper.AttachToRecyclerView(recyclerView);
		}

		/// <summary>
		/// The row is already moved on screen, so collection events during the drag do not move it
		/// again.
		/// </summary>
		public virtual void OnItemMove(int fromPosition, int toPosition)
		{
			IsUserDragging = true;
		}

		public virtual void OnClear()
		{
			IsUserDragging = false;
		}

		#endregion

		public virtual void Destroy()
		{
			TouchHelper?.AttachToRecyclerView(null);
			TouchHelper = null;
			Callback = null;
		}
	}

	/// <summary>
	/// Row holder that reports taps, long presses, its edit button (edit_button) and a touch on its
	/// drag handle (drag_handle) to the callback, with the row's current position.
	/// </summary>
	public class RecyclerViewHolder : RecyclerView.ViewHolder
	{
		public interface Callback
		{
			void ItemClicked(int position, RecyclerView.ViewHolder vh);
			void ItemLongClicked(int position, RecyclerView.ViewHolder vh);
			void ItemDragged(int position, RecyclerView.ViewHolder vh);
			void ItemEdited(int position, RecyclerView.ViewHolder vh);
		}

		public View EditButton { get; private set; }
		public View DragHandle { get; private set; }

		public RecyclerViewHolder(View view, Callback callback) : base(view)
		{
			view.Click += (sender, e) => callback?.ItemClicked(LayoutPosition, this);
			view.LongClick += (sender, e) => callback?.ItemLongClicked(LayoutPosition, this);

			EditButton = view.FindViewById(Resource.Id.edit_button);
			if (EditButton != null)
			{
				EditButton.Click += (sender, e) => callback?.ItemEdited(LayoutPosition, this);
			}

			DragHandle = view.FindViewById(Resource.Id.drag_handle);
			if (DragHandle != null)
			{
				DragHandle.Touch += (sender, e) =>
				{
					e.Handled = false;
					if (e.Event.Action == MotionEventActions.Down)
					{
						callback?.ItemDragged(LayoutPosition, this);
					}
				};
			}
		}

		public void SetSelected(bool selected)
		{
			ItemView.Activated = selected;
		}

		public void SetEditing(bool editing)
		{
			EditButton?.SetVisible(editing);
		}

		public void SetDragging(bool dragging)
		{
			DragHandle?.SetVisible(dragging);
		}
	}

	/// <summary>
	/// Drags rows up and down (and sideways when enabled) and hands each move to the adapter. Drags
	/// start from the holder's drag handle through StartDrag, not from a long press.
	/// </summary>
	public class ItemTouchHelperCallback : ItemTouchHelper.Callback
	{
		readonly RecyclerAdapter adapter;

		public bool IsLeftRightDragEnabled { get; set; }

		public ItemTouchHelperCallback(RecyclerAdapter adapter)
		{
			this.adapter = adapter;
		}

		public override bool IsLongPressDragEnabled => false;
		public override bool IsItemViewSwipeEnabled => false;

		public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			if (!adapter.AllowDragging || !adapter.CanDragRow(viewHolder.AdapterPosition))
				return MakeMovementFlags(0, 0);

			var flags = ItemTouchHelper.Up | ItemTouchHelper.Down;
			if (IsLeftRightDragEnabled)
				flags |= ItemTouchHelper.Left | ItemTouchHelper.Right;

			return MakeMovementFlags(flags, 0);
		}

		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			adapter.OnItemMove(viewHolder.AdapterPosition, target.AdapterPosition);
			return true;
		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
		}

		public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			base.ClearView(recyclerView, viewHolder);
			adapter.OnClear();
		}
	}
}
