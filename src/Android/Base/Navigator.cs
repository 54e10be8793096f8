using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Container that shows a root fragment and pushes further screens onto its own child back
	/// stack, so each section keeps its own history.
	/// </summary>
	public class Navigator : BaseFragment
	{
		Fragment root;

		public Navigator()
		{
		}

		public Navigator(Fragment root)
		{
			this.root = root;
		}

		/// <summary>
		/// The fragment on top, or the root while the navigator is not added or its root is not
		/// shown yet, so callers can hand arguments to it right after creating the navigator.
		/// </summary>
		public Fragment ChildFragment => (IsAdded ? ChildFragmentManager.FindFragmentById(Resource.Id.navigator_container) : null) ?? root;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return new FrameLayout(inflater.Context) { Id = Resource.Id.navigator_container };
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// After recreation the child manager restores its fragments, so the root is added once.
			if (root != null && ChildFragmentManager.FindFragmentById(Resource.Id.navigator_container) == null)
			{
				ChildFragmentManager.BeginTransaction()
					.Add(Resource.Id.navigator_container, root)
					.Commit();
			}
		}

		public void ShowFragment(Fragment fragment, string tag = null)
		{
			ChildFragmentManager.BeginTransaction()
				.Replace(Resource.Id.navigator_container, fragment, tag)
				.AddToBackStack(tag)
				.Commit();
		}

		public void PopToRootImmediate()
		{
			while (ChildFragmentManager.BackStackEntryCount > 0)
			{
				ChildFragmentManager.PopBackStackImmediate();
			}
		}

		/// <summary>
		/// The shown child handles back first; then the child back stack is popped.
		/// </summary>
		public override bool BackPressed()
		{
			if (ChildFragment is BackButtonCallback callback && callback.BackPressed())
			{
				return true;
			}

			if (IsAdded && ChildFragmentManager.BackStackEntryCount > 0)
			{
				ChildFragmentManager.PopBackStackImmediate();
				return true;
			}

			return base.BackPressed();
		}
	}
}
