/*
 * Lists grocery lists through GroceryListsViewModel, and each completed fetch builds a new
 * GroceryListsAdapter over the loaded collection with editing and dragging turned on. The fragment
 * is the adapter's callback, so taps, edits and moves all come back here. Outside editing mode, a
 * tap hands the list to the target fragment's Callback. Editing opens EditGroceryListFragment with
 * the list id in its arguments, while adding opens it with no arguments. Drag moves are written
 * back by the adapter through the grocery list repository.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Models;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Android.Groceries
{
	/// <summary>
	/// The grocery lists, as a dialog from the list's title button or beside the list in dual-pane
	/// layouts. A tap picks a list for the target fragment; add and edit open EditGroceryListFragment,
	/// dragging reorders and the action bar deletes.
	/// </summary>
	public class GroceryListsFragment : FetchedRecyclerFragment<GroceryListsAdapter, GroceryListsViewModel>
	{
		/// <summary>
		/// Implemented by the target fragment that receives the picked list.
		/// </summary>
		public interface Callback
		{
			void GroceryListSelected(GroceryList list);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_recyclerview, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.grocery_lists_title);
			// Only the dialog form gets a close button; in the side-by-side layout there is
			// nothing to close.
			if (IsDialog)
			{
				SetNavigationMode(NavigationMode.Close);
			}
			toolbar.InflateMenu(Resource.Menu.grocery_lists);
			actionbar.InflateMenu(Resource.Menu.action_confirm);

			SetupViewModel();
		}

		protected override void FetchComplete()
		{
			base.FetchComplete();

			// A new adapter is built on every fetch so that it wraps the newly loaded collection,
			// and dragging is configured again on the recycler for it.
			adapter = new GroceryListsAdapter(vm.Collection);
			adapter.AllowEditing = true;
			adapter.Callback = this;
			adapter.ConfigureForDragging(recyclerView);
			recyclerView.SetAdapter(adapter);
		}

		protected override void AddClicked()
		{
			new EditGroceryListFragment().Show(FragmentManager, "edit_grocery_list");
		}

		public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
		{
			// While editing, taps are left to the base class and no list is picked.
			if (adapter.IsEditing)
			{
				base.ItemClicked(position, vh);
				return;
			}

			(TargetFragment as Callback)?.GroceryListSelected((GroceryList)adapter.GetItem(position));
			// Only the dialog closes after a pick; the side-by-side pane stays on screen.
			if (IsDialog)
			{
				Dismiss();
			}
		}

		public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
		{
			var list = (GroceryList)adapter.GetItem(position);
			var bundle = new Bundle();
			// The id under "id" is what separates editing an existing list from the add path,
			// which passes no arguments.
			bundle.PutLong("id", list.Id);
			new EditGroceryListFragment { Arguments = bundle }.Show(FragmentManager, "edit_grocery_list");
		}
	}

	public class GroceryListsViewModel : FetchedViewModel<GroceryList>
	{
		public GroceryListQuery Query { get; set; } = new GroceryListQuery();

		protected override void PerformLoad()
		{
			// Each load replaces the collection rather than updating the old one.
			var collection = new FetchedCollection<GroceryList>(Query);
			collection.ProcessResults(Repository.GroceryLists.Fetch(Query));
			Collection = collection;
		}
	}

	public class GroceryListsAdapter : ObservableRecyclerAdapter
	{
		public GroceryListsAdapter(FetchedCollection<GroceryList> lists) : base(lists)
		{
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);
			(holder as GroceryListViewHolder).Name.Text = ((GroceryList)collection[position]).DisplayName;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return new GroceryListViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.menu_row, parent, false), Callback);
		}

		/// <summary>
		/// After the base adapter moves the row, the new order is written to the list repository.
		/// </summary>
		public override void OnItemMove(int fromPosition, int toPosition)
		{
			base.OnItemMove(fromPosition, toPosition);
			// Passes the grocery list repository so that the new order is saved for grocery lists.
			ProcessItemMove<GroceryList>(fromPosition, toPosition, Repository.GroceryLists);
		}
	}

	public class GroceryListViewHolder : RecyclerViewHolder
	{
		public TextView Name { get; private set; }

		public GroceryListViewHolder(View view, Callback callback) : base(view, callback)
		{
			Name = view.FindViewById<TextView>(Resource.Id.name);
		}
	}
}
