/*
 * Hosts the grocery screen in a master and detail layout. A GroceryListFragment always sits in the
 * detail frame, and a GroceryListsFragment goes in the master frame only when the inflated layout
 * has one. Existing child fragments are looked up first, so a recreated view reuses them instead
 * of adding duplicates.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Base;

namespace Paprika.Android.Groceries
{
	class GroceriesSplitFragment : Fragment, BackButtonCallback
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_split_master_detail, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			var transaction = ChildFragmentManager.BeginTransaction();

			var groceries = ChildFragmentManager.FindFragmentById(Resource.Id.frame_detail) as GroceryListFragment;
            if (groceries == null)
            {
                groceries = new GroceryListFragment();
                transaction.Add(Resource.Id.frame_detail, groceries);
            }

            var lists = view.FindViewById<FrameLayout>(Resource.Id.frame_master);
            if (lists != null)
            {
                var listManager = ChildFragmentManager.FindFragmentById(Resource.Id.frame_master) as GroceryListsFragment;
				if (listManager == null)
				{
					listManager = new GroceryListsFragment();
					// The lists fragment is given the grocery fragment as its target. This link is
					// made only when both fragments are created here.
					listManager.SetTargetFragment(groceries, 0);
					transaction.Add(Resource.Id.frame_master, listManager);
				}
            }

			// One transaction adds whichever fragments were missing. When both already exist, it
			// commits with nothing in it.
			transaction.Commit();
		}

        public bool BackPressed()
        {
            // The detail fragment gets the first chance to consume back, and the master fragment
            // is asked only if detail declines.
            if ((ChildFragmentManager.FindFragmentById(Resource.Id.frame_detail) as GroceryListFragment).BackPressed())
            {
                return true;
            }

            if (ChildFragmentManager.FindFragmentById(Resource.Id.frame_master) is GroceryListsFragment lists && lists.BackPressed())
            {
                return true;
            }

            return false;
        }
    }
}
