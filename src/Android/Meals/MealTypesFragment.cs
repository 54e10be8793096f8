/*
 * Lists meal types in a reorderable recycler view. The view model fetches them from the repository
 * with its MealTypeQuery and wraps the results in a FetchedCollection. When a fetch completes, the
 * fragment builds an adapter over that collection. Rows are always bound in editing and dragging
 * mode, and row moves are written back through Repository.MealTypes. Adding or editing a row opens
 * an EditMealTypeFragment dialog.
 */
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;

using Paprika.Android.Base;
using Paprika.Android.Views;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

using AndroidX.RecyclerView.Widget;

using System;
using System.Collections.Generic;

namespace Paprika.Android.Meals
{
	public class MealTypesFragment : FetchedRecyclerFragment<MealTypesAdapter, MealTypesViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{                     
			return inflater.Inflate(Resource.Layout.fragment_meal_types, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.label_meal);
			SetNavigationMode(NavigationMode.Back);
			toolbar.InflateMenu(Resource.Menu.settings);
			actionbar.InflateMenu(Resource.Menu.add);

			SetupViewModel();
		}

		protected override void FetchComplete()
		{
			base.FetchComplete();

			// A new adapter is built on every completed fetch and replaces the earlier one. It
			// routes row callbacks such as ItemEdited back to this fragment and sets up dragging
			// on the recycler view.
			adapter = new MealTypesAdapter(vm.Collection);
			adapter.AllowEditing = true;
			adapter.Callback = this;
			adapter.ConfigureForDragging(recyclerView);

			recyclerView.SetAdapter(adapter);
		}

		protected override void AddClicked()
		{
			// The dialog is shown without arguments, unlike the edit path in ItemEdited, which
			// passes an id.
			new EditMealTypeFragment().Show(FragmentManager, "edit_meal_type");
		}

		public override void ItemEdited(int position, RecyclerView.ViewHolder vh)
		{
			// The row's meal type id goes into the "id" argument of the same dialog used for
			// adding.
			MealType mealType = (MealType)adapter.GetItem(position);

			Bundle args = new Bundle();
			args.PutLong("id", mealType.Id);
			EditMealTypeFragment fragment = new EditMealTypeFragment();
			fragment.Arguments = args;
			
			fragment.Show(FragmentManager, "edit_meal_type");
		}
	}

	public class MealTypesViewModel : FetchedViewModel<MealType>
	{
		public MealTypeQuery Query { get; set; } = new MealTypeQuery();

		protected override void PerformLoad()
		{
			// Fetched rows go through ProcessResults before being published as Collection.
			List<MealType> results = Repository.MealTypes.Fetch(Query);
			FetchedCollection<MealType> collection = new FetchedCollection<MealType>(Query);

			collection.ProcessResults(results);

			Collection = collection;
		}
	}

	public class MealTypesAdapter : ObservableRecyclerAdapter
	{
		public MealTypesAdapter(FetchedCollection<MealType> types) : base(types)
		{
		}

		public override bool CanSelectRow(int position)
		{
			// Only meal types that can be deleted are selectable rows.
			MealType model = (MealType)collection[position];

			return model.CanBeDeleted;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);

			// The cast holds because OnCreateViewHolder always creates a MealTypeViewHolder.
			MealTypeViewHolder typeHolder = holder as MealTypeViewHolder;
			MealType mealType = (MealType)collection[position];

			typeHolder.Name.Text = mealType.DisplayName;
			typeHolder.SetEditing(true);
			typeHolder.SetDragging(true);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_meal_type, parent, false);
			return new MealTypeViewHolder(itemView, Callback);
		}

		public override void OnItemMove(int fromPosition, int toPosition)
		{
			base.OnItemMove(fromPosition, toPosition);

			// After the base class moves the row, the new order is persisted through the meal type
			// repository.
			this.ProcessItemMove<MealType>(fromPosition, toPosition, Repository.MealTypes);
		}
	}

	public class MealTypeViewHolder : RecyclerViewHolder
	{
		public TextView Name { get; private set; }

		public MealTypeViewHolder(View view, Callback callback) : base(view, callback)
		{
			Name = view.FindViewById<TextView>(Resource.Id.tvName);
		}
	}
}
