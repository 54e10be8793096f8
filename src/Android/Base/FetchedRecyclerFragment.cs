using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Base
{
	/// <summary>
	/// List screen whose rows come from a view model. Subclasses call SetupViewModel in
	/// OnViewCreated and may set the view model's inputs afterwards: the first load starts in
	/// OnStart. FetchComplete runs after every load, and subclasses build their adapter there. A
	/// long press starts editing, shown by the action bar, where taps select rows.
	/// </summary>
	public class FetchedRecyclerFragment<TAdapter, TViewModel> : RecyclerFragment, AlertFragment.Callback, ObservableRecyclerAdapter.CollectionCallback
		where TAdapter : RecyclerAdapter
		where TViewModel : ViewModel, new()
	{
		/// <summary>
		/// Kept apart from the request codes that subclasses use for their own alerts.
		/// </summary>
		const int CONFIRM_DELETE = 1000;

		protected TAdapter adapter;
		protected TViewModel vm;
		protected TextView emptyTitle, emptyDescription;

		bool fetchOnStart;

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			emptyTitle = view.FindViewById<TextView>(Resource.Id.empty_title_label);
			emptyDescription = view.FindViewById<TextView>(Resource.Id.empty_description_label);
		}

		public override void OnStart()
		{
			base.OnStart();

			// A view model kept from an earlier view already holds data, so only the adapter is
			// rebuilt.
			if (fetchOnStart)
			{
				fetchOnStart = false;
				if (vm.IsLoaded && !vm.IsLoading)
					Completed();
				else
					Fetch();
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			adapter?.Destroy();
			adapter = null;
		}

		/// <summary>
		/// Finds the view model kept from an earlier view, or adds a new one.
		/// </summary>
		protected void SetupViewModel()
		{
			vm = ChildFragmentManager.FindFragmentByTag("vm") as TViewModel;
			if (vm == null)
			{
				vm = new TViewModel();
				ChildFragmentManager.BeginTransaction()
					.Add(vm, "vm")
					.CommitNow();
			}

			fetchOnStart = true;
		}

		protected void Fetch()
		{
			vm.Load(Completed);
		}

		void Completed()
		{
			// A view destroyed while loading gets its data when the next view starts.
			if (View == null)
				return;

			FetchComplete();
			CollectionChanged();
		}

		/// <summary>
		/// The old adapter is destroyed here; subclasses then set a new one.
		/// </summary>
		protected virtual void FetchComplete()
		{
			adapter?.Destroy();
		}

		/// <summary>
		/// Shows the empty labels while the list has no rows.
		/// </summary>
		public void CollectionChanged()
		{
			var isEmpty = adapter == null || adapter.ItemCount == 0;
			emptyTitle?.SetVisible(isEmpty);
			emptyDescription?.SetVisible(isEmpty);
		}

		#region Editing

		public override void ShowActionBar()
		{
			base.ShowActionBar();
			StartEditing();
		}

		public override void HideActionBar()
		{
			base.HideActionBar();
			EndEditing();
		}

		public virtual void StartEditing()
		{
			if (adapter != null)
			{
				adapter.IsEditing = true;
				UpdateActionBarTitle();
			}
		}

		public virtual void EndEditing()
		{
			if (adapter != null)
			{
				adapter.ClearSelectedItems();
				adapter.IsEditing = false;
			}
		}

		protected virtual void UpdateActionBarTitle()
		{
			if (actionbar != null)
				actionbar.Title = string.Format(Localized.NumSelected, adapter.SelectedItemCount);
		}

		protected virtual void AddClicked()
		{
		}

		/// <summary>
		/// Deletes the selected entities in the background and announces each removal.
		/// </summary>
		public virtual void DeleteSelectedItems()
		{
			var items = adapter.SelectedItems.OfType<SyncEntity>().ToList();
			Task.Run(() =>
			{
				foreach (var item in items)
				{
					item.DeleteEntity();
					Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, true), item.GetType());
				}
			});
		}

		#endregion

		#region Events

		protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			base.MenuItemClicked(sender, e);

			if (e.Item.ItemId == Resource.Id.add)
				AddClicked();
		}

		protected override void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			base.ActionItemClicked(sender, e);

			if (e.Item.ItemId == Resource.Id.add)
			{
				AddClicked();
			}
			else if (e.Item.ItemId == Resource.Id.delete && adapter.SelectedItemCount > 0)
			{
				var message = adapter.SelectedItemCount == 1 ? Localized.ConfirmDeleteItem : Localized.ConfirmDeleteMultipleItems;
				var alert = new AlertFragment(Localized.Delete, message, Localized.Delete, Localized.Cancel);
				alert.SetTargetFragment(this, CONFIRM_DELETE);
				alert.Show(FragmentManager, "alert");
			}
		}

		public virtual void AlertAcknowledged(int requestCode, DialogButtonType button)
		{
			if (requestCode == CONFIRM_DELETE && button == DialogButtonType.Positive)
			{
				DeleteSelectedItems();
				HideActionBar();
			}
		}

		/// <summary>
		/// While editing, a tap selects or deselects the row.
		/// </summary>
		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			if (adapter != null && adapter.IsEditing)
			{
				adapter.ToggleSelection(position);
				UpdateActionBarTitle();
			}
		}

		/// <summary>
		/// A long press starts editing with the pressed row selected.
		/// </summary>
		public override void ItemLongClicked(int position, RecyclerView.ViewHolder vh)
		{
			if (adapter == null || !(adapter.AllowSelection || adapter.AllowEditing))
				return;

			if (!adapter.IsEditing)
				ShowActionBar();

			adapter.SelectItem(position);
			UpdateActionBarTitle();
		}

		public override void ItemDragged(int position, RecyclerView.ViewHolder vh)
		{
			adapter?.TouchHelper?.StartDrag(vh);
		}

		#endregion
	}
}
