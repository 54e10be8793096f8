/*
 * Container that lays out the menu list and, when the layout has a right pane, the menu detail. It
 * puts in the left MenusFragment, and in two-pane layouts an empty MenuFragment, only when none
 * were restored. ShowMenu either swaps the right pane or asks the parent Navigator to push a
 * detail screen. Back presses go to the detail first, then to the list.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Base;
using Paprika.Shared.Models;

namespace Paprika.Android.Menus
{
    public class MenusSplitFragment : AndroidX.Fragment.App.Fragment, BackButtonCallback
    {
        /// <summary>
        /// Read from resources in OnCreate, so it follows the current layout mode.
        /// </summary>
        private bool IsDualPane;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            IsDualPane = Resources.GetBoolean(Resource.Boolean.dual_pane);
        }

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_menu_master_detail, container, false);
        }

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // One transaction adds every missing pane together.
            var transaction = ChildFragmentManager.BeginTransaction();

            // Recreated fragments are restored by the child fragment manager, so a new list is
            // added only when none is found; this avoids stacking duplicates.
            var leftPane = ChildFragmentManager.FindFragmentById(Resource.Id.left_fragment) as MenusFragment;
            if (leftPane == null)
            {
                leftPane = new MenusFragment();
                transaction.Add(Resource.Id.left_fragment, leftPane);
            }

            // If this is null the view is in portrait mode and has only one
            // container that gets replaced. If it is not null the view is in
            // landscape mode and this fragment manages both the master and 
            // detail containers.
            if (view.FindViewById<FrameLayout>(Resource.Id.right_fragment) != null)
            {
                // The detail pane starts as a MenuFragment with no arguments, which shows its
                // empty state.
                var rightPane = ChildFragmentManager.FindFragmentById(Resource.Id.right_fragment) as MenuFragment;
                if (rightPane == null)
                {
                    rightPane = new MenuFragment();
                    transaction.Add(Resource.Id.right_fragment, rightPane);
                }
            }

            transaction.Commit();
        }


        /// <summary>
        /// Opens the given menu by id, using the same ID key that MenuFragment reads.
        /// </summary>
        public void ShowMenu(Menu menu)
        {
            var args = new Bundle();
            args.PutLong(MenuFragment.ID, menu.Id);

            var fragment = new MenuFragment();
            fragment.Arguments = args;

            // Dual pane replaces the right pane inside this fragment; single pane hands a
            // full-screen detail to the parent Navigator.
            if (IsDualPane)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.right_fragment, fragment);
                transaction.Commit();
            }
            else
            {
                (ParentFragment as Navigator)?.ShowFragment(fragment);
            }
        }


        /// <summary>
        /// Returns true when a child pane handled the press.
        /// </summary>
        public bool BackPressed()
        {
            // The detail pane gets the press first, so it can finish its own state before the list
            // is asked.
            var rightPane = ChildFragmentManager.FindFragmentById(Resource.Id.right_fragment) as MenuFragment;
            if (rightPane != null && rightPane.BackPressed())
            {
                return true;
            }

            var leftPane = ChildFragmentManager.FindFragmentById(Resource.Id.left_fragment) as MenusFragment;
            if (leftPane != null && leftPane.BackPressed())
            {
                return true;
            }

            // Neither pane handled it, so the caller deals with the back press.
            return false;
        }
    }
}
