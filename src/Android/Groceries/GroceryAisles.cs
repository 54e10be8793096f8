/*
 * Screen for viewing, adding, renaming and reordering grocery aisles. The view model fetches
 * aisles through GroceryAisleQuery into a FetchedCollection. When the fetch completes, the
 * fragment builds an adapter with editing and dragging enabled. Adding opens
 * EditGroceryAisleFragment with no arguments, and editing passes the aisle's id under "id", which
 * is the key that dialog reads. Drag moves are handed to ProcessItemMove with the aisle
 * repository.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;

namespace Paprika.Android.Groceries
{
	public class GroceryAislesFragment : FetchedRecyclerFragment<GroceryAisleAdapter, GroceryAislesViewModel>
	{
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_recyclerview, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.aisles_title);
			SetNavigationMode(NavigationMode.Back);
			toolbar.InflateMenu(Resource.Menu.groceries_aisles);
			actionbar.InflateMenu(Resource.Menu.action_confirm);

			// Called after the toolbar is set up. Data arrives later through FetchComplete.
			SetupViewModel();
		}

		protected override void FetchComplete()
		{
			base.FetchComplete();

            // A new adapter is created on every completed fetch and replaces the previous one on
            // the recycler view.
            adapter = new GroceryAisleAdapter(vm.Collection);
			adapter.AllowEditing = true;
			// The fragment receives the view holders' callbacks, including the ItemEdited call
			// below.
			adapter.Callback = this;
			adapter.ConfigureForDragging(recyclerView);
			recyclerView.SetAdapter(adapter);
		}

		protected override void AddClicked()
		{
			new EditGroceryAisleFragment().Show(FragmentManager, "edit_grocery_aisle");
		}

        public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
        {
			// Each position maps straight to an aisle, because this collection has no header rows
			// to skip.
			var aisle = (GroceryAisle)adapter.GetItem(position);
            var bundle = new Bundle();
            bundle.PutLong("id", aisle.Id);
			new EditGroceryAisleFragment{ Arguments = bundle }.Show(FragmentManager, "edit_grocery_aisle");
        }
    }
    
    #region View Model
    
    public class GroceryAislesViewModel : FetchedViewModel<GroceryAisle>
    {
        public GroceryAisleQuery Query { get; set; } = new GroceryAisleQuery();
        
        protected override void PerformLoad()
        {
            var results = Repository.GroceryAisles.Fetch(Query);
            // The collection is built from the same query that produced the results.
            var collection = new FetchedCollection<GroceryAisle>(Query);
            collection.ProcessResults(results);
            Collection = collection;
        }
    }
    
    #endregion

    #region Adapter

    public class GroceryAisleAdapter : ObservableRecyclerAdapter
	{
        public GroceryAisleAdapter(FetchedCollection<GroceryAisle> aisles) : base(aisles)
		{
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);
			var vh = holder as GroceryAisleViewHolder;
			var aisle = (GroceryAisle)collection[position];

			vh.Name.Text = aisle.DisplayName;
			// Every row is shown in editing and dragging mode, because this screen exists to
			// rename and reorder aisles.
			vh.SetEditing(true);
			vh.SetDragging(true);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
		{
			return new GroceryAisleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_grocery_aisle_cell, parent, false), Callback);
		}
		
		public override void OnItemMove(int fromPosition, int toPosition)
		{
			// The base class handles the move first. ProcessItemMove then gets the same positions
			// along with the aisle repository.
			base.OnItemMove(fromPosition, toPosition);
			ProcessItemMove<GroceryAisle>(fromPosition, toPosition, Repository.GroceryAisles);
		}
	}
    
    public class GroceryAisleViewHolder : RecyclerViewHolder
    {
        public TextView Name { get; private set; }

        public GroceryAisleViewHolder(View view, Callback callback) : base(view, callback)
        {
            Name = view.FindViewById<TextView>(Resource.Id.input_name);
        }
    }

    #endregion
}
