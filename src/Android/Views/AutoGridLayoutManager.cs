/*
 * Grid layout manager that picks its column count from its own width in dp on every layout pass:
 * below 411 gives 2, 411 to 600 gives 3, and wider gives 4.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Extensions;

namespace Paprika.Android.Views
{
	class AutoGridLayoutManager : GridLayoutManager
	{
		Context context;
		public AutoGridLayoutManager(Context context) : base(context, 2) {
			this.context = context;
		}

		public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state) {
			// Width is in pixels and is converted so the thresholds do not depend on density.
			var width = context.PxToDp(Width);
			if(width < 411) {
				SpanCount = 2;
			}else if(width <= 600) {
				SpanCount = 3;
			} else {
				SpanCount = 4;
			}
			base.OnLayoutChildren(recycler, state);
		}
	}
}
