// Stand-in for AndroidX (AppCompat, RecyclerView, DrawerLayout, ViewPager, Transitions, Lifecycle, Core, ExifInterface):
// plain views and state; a RecyclerView binds every row of its adapter on its next layout pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
	public class AlertDialog : Android.App.AlertDialog
	{
		public AlertDialog(Context context) : base(context) { }
		public new class Builder : Android.App.AlertDialogBuilder<Builder, AlertDialog>
		{
			public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { Menu = new MenuBuilder(context); }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Menu = new MenuBuilder(context);
			Title = attrs.Text("title");
			if (attrs.Attr("navigationIcon") is string icon) NavigationIcon = new Drawable(Android.Content.Res.Resources.IdOfReference(icon));
			if (attrs.Attr("menu") is string menu) InflateMenu(Android.Content.Res.Resources.IdOfReference(menu));
		}
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public IMenu Menu { get; }
		public string Title { get; set; }
		public Drawable NavigationIcon { get; set; }
		public void SetTitle(int resId) => Title = Context.GetString(resId);
		public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : new Drawable(resId);
		public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		public event EventHandler<NavigationClickEventArgs> NavigationClick;
		// Stand-in additions: the user taps the navigation icon or a menu item (an item with a collapsible action view expands it).
		public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
		public bool PerformMenuItemClick(IMenuItem item)
		{
			if (!item.IsEnabled) return false;
			var e = new MenuItemClickEventArgs(false, item);
			MenuItemClick?.Invoke(this, e);
			return item.ExpandActionView() | e.Handled;
		}
		public class MenuItemClickEventArgs : EventArgs { public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; } public bool Handled { get; set; } public IMenuItem Item { get; } }
		public class NavigationClickEventArgs : EventArgs { public NavigationClickEventArgs(View view) { View = view; } public View View { get; } }
	}
}

namespace AndroidX.Core.View
{
	public interface IOnApplyWindowInsetsListener { WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets); }
	public class WindowInsetsCompat : Java.Lang.Object
	{
		public int SystemWindowInsetTop { get; }
	}
	public static class ViewCompat
	{
		// No system bars here: the listener hears once, with empty insets, at the next layout pass (as on Android, not at once).
		public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener) { if (listener != null) v.Post(() => listener.OnApplyWindowInsets(v, new WindowInsetsCompat())); }
	}
}

namespace AndroidX.Core.Widget
{
	public class NestedScrollView : FrameLayout { public NestedScrollView(Context c) : base(c) { } public NestedScrollView(Context c, IAttributeSet a) : base(c, a) { } }
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int NoPosition = -1;
		Adapter adapter; LayoutManager layout; bool layoutPosted;
		readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
		readonly List<ViewHolder> holders = new List<ViewHolder>();
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// This OnLayout does nothing, so rows are never positioned. In AndroidX the layout manager
		/// places each row.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public void SetAdapter(Adapter a)
		{
			adapter?.Views.Remove(this);
			adapter = a;
			a?.Views.Add(this);
			foreach (var h in holders) h.Position = NoPosition;
			holders.Clear(); RemoveAllViews();
			RequestRelayout();
		}
		public Adapter GetAdapter() => adapter;
		public void SetLayoutManager(LayoutManager lm) { layout = lm; if (lm != null) lm.RecyclerView = this; RequestRelayout(); }
		/// <summary>
		/// Decorations are only kept in this list: the layout pass never calls GetItemOffsets or
		/// OnDraw. AndroidX applies their offsets and draws them.
		/// </summary>
		public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
		public void RemoveItemDecoration(ItemDecoration decor) => decorations.Remove(decor);
		public void RemoveItemDecorationAt(int index) => decorations.RemoveAt(index);
		public int ItemDecorationCount => decorations.Count;
		public ViewHolder GetChildViewHolder(View child) => holders.FirstOrDefault(h => h.ItemView == child);
		public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;
		/// <summary>
		/// Decoration offsets and margins are ignored, and the result is the view's own bounds.
		/// AndroidX widens the bounds by both.
		/// </summary>
		public void GetDecoratedBoundsWithMargins(View view, Rect outBounds) => outBounds.Set(view.Left, view.Top, view.Right, view.Bottom);
		internal void RequestRelayout()
		{
			if (layoutPosted) return;
			layoutPosted = true;
			Post(LayoutNow);
		}
		// Stand-in addition: the layout pass at once (the looper runs it after every change).
		public void LayoutNow()
		{
			layoutPosted = false;
			if (adapter != null && layout != null) layout.OnLayoutChildren(new Recycler(), new State(adapter.ItemCount));
		}
		internal void Fill()
		{
			int count = adapter.ItemCount;
			RemoveAllViews();
			for (int i = 0; i < count; i++)
			{
				int type = adapter.GetItemViewType(i);
				var holder = i < holders.Count && holders[i].ItemViewType == type ? holders[i] : null;
				if (holder == null)
				{
					holder = adapter.OnCreateViewHolder(this, type);
					holder.ItemViewType = type;
					if (i < holders.Count) { holders[i].Position = NoPosition; holders[i] = holder; } else holders.Add(holder);
				}
				holder.Position = i;
				holder.ItemId = adapter.GetItemId(i);
				if (holder.ItemView.Parent is ViewGroup p) p.RemoveView(holder.ItemView);
				AddView(holder.ItemView);
				adapter.OnBindViewHolder(holder, i);
			}
			for (int i = count; i < holders.Count; i++) holders[i].Position = NoPosition;
			if (holders.Count > count) holders.RemoveRange(count, holders.Count - count);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> Views = new List<RecyclerView>();
			public abstract int ItemCount { get; }
			public virtual int GetItemViewType(int position) => 0;
			public virtual long GetItemId(int position) => -1;
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			/// <summary>
			/// Every notify call, whatever positions it names, schedules one full layout that
			/// rebinds all rows. AndroidX rebinds or moves only the items named.
			/// </summary>
			void Changed() => Views.ForEach(v => v.RequestRelayout());
			public void NotifyDataSetChanged() => Changed();
			public void NotifyItemChanged(int position) => Changed();
			public void NotifyItemInserted(int position) => Changed();
			public void NotifyItemRemoved(int position) => Changed();
			public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();
		}
		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
			public View ItemView { get; }
			internal int Position = NoPosition;
			public int AdapterPosition => Position;
			public int LayoutPosition => Position;
			public int ItemViewType { get; internal set; }
			public long ItemId { get; internal set; } = -1;
		}
		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView RecyclerView;
			public int Width => RecyclerView?.Width ?? 0;
			public int ChildCount => RecyclerView?.ChildCount ?? 0;
			public virtual void OnLayoutChildren(Recycler recycler, State state) => RecyclerView?.Fill();
		}
		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
			public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
		}
		public class Recycler : Java.Lang.Object { }
		public class State : Java.Lang.Object { internal State(int itemCount) { ItemCount = itemCount; } public int ItemCount { get; } }
	}
	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context) { }
	}
	public class GridLayoutManager : LinearLayoutManager
	{
		/// <summary>
		/// SpanCount is only stored: rows are added one after another as in a list. AndroidX places
		/// them in that many columns.
		/// </summary>
		public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
		public int SpanCount { get; set; }
	}
	public class ItemTouchHelper : RecyclerView.ItemDecoration
	{
		public const int Up = 1, Down = 2, Left = 4, Right = 8;
		readonly Callback callback; RecyclerView recyclerView;
		public ItemTouchHelper(Callback callback) { this.callback = callback; }
		public void AttachToRecyclerView(RecyclerView recyclerView) { this.recyclerView?.RemoveItemDecoration(this); this.recyclerView = recyclerView; recyclerView?.AddItemDecoration(this); }
		// A drag needs a finger on the screen; there is none here, so a drag that starts also ends at once.
		public void StartDrag(RecyclerView.ViewHolder viewHolder) { if (recyclerView != null) callback.ClearView(recyclerView, viewHolder); }
		public abstract class Callback : Java.Lang.Object
		{
			public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
			public virtual bool IsLongPressDragEnabled => true;
			public virtual bool IsItemViewSwipeEnabled => true;
			public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
			public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (dragFlags | swipeFlags) | swipeFlags << 8 | dragFlags << 16;
		}
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	public class DrawerLayout : ViewGroup
	{
		public const int StateIdle = 0, StateDragging = 1, StateSettling = 2;
		readonly HashSet<int> open = new HashSet<int>();
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		static int Side(int gravity) => (gravity & 7) == 5 ? 5 : 3;
		public bool IsDrawerOpen(int drawerGravity) => open.Contains(Side(drawerGravity));
		/// <summary>
		/// No drawer child is looked up, so any gravity opens a side, where AndroidX throws
		/// IllegalArgumentException when no drawer view has that gravity. The events carry the
		/// layout itself rather than the drawer view.
		/// </summary>
		public void OpenDrawer(int gravity)
		{
			// As on Android, the drawer counts as open only once it has settled.
			if (IsDrawerOpen(gravity)) return;
			DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(StateSettling));
			open.Add(Side(gravity));
			DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(this));
			DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(StateIdle));
		}
		public void CloseDrawer(int gravity)
		{
			if (!open.Remove(Side(gravity))) return;
			DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(StateSettling));
			DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(this));
			DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(StateIdle));
		}
		public void CloseDrawers() { foreach (var side in open.ToList()) CloseDrawer(side); }
		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
		public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;
		public class DrawerOpenedEventArgs : EventArgs { public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; } }
		public class DrawerClosedEventArgs : EventArgs { public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; } }
		public class DrawerStateChangedEventArgs : EventArgs { public DrawerStateChangedEventArgs(int newState) { NewState = newState; } public int NewState { get; } }
	}
}

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1, PositionNone = -2;
		internal ViewPager Pager;
		public abstract int Count { get; }
		public abstract bool IsViewFromObject(View view, Java.Lang.Object obj);
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) => throw new NotSupportedException("Required method destroyItem was not overridden");
		public virtual int GetItemPosition(Java.Lang.Object obj) => PositionUnchanged;
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public void NotifyDataSetChanged() => Pager?.DataSetChanged();
	}
	// Only the current page is made (the pages beside it are not kept ready). As in Android, no page is made before the
	// pager's first layout, which comes on the next frame (the main-thread queue); a CurrentItem set before it is kept.
	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter; int current; Java.Lang.Object item; int itemPosition = -1; bool laidOut;
		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null) { Destroy(); adapter.Pager = null; }
				adapter = value; current = 0;
				if (adapter != null) { adapter.Pager = this; if (laidOut) Populate(); else Post(() => { laidOut = true; if (adapter != null) Populate(); }); }
			}
		}
		public int CurrentItem { get => current; set => SetCurrentItem(value, true); }
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count == 0) return;
			item = Math.Clamp(item, 0, adapter.Count - 1);
			bool changed = item != current;
			current = item;
			Populate();
			if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
		}
		public event EventHandler<PageSelectedEventArgs> PageSelected;
		void Destroy()
		{
			if (item == null) return;
			adapter.StartUpdate(this);
			adapter.DestroyItem(this, itemPosition, item);
			adapter.FinishUpdate(this);
			item = null; itemPosition = -1;
		}
		void Populate()
		{
			if (!laidOut || item != null && itemPosition == current) return;
			adapter.StartUpdate(this);
			if (item != null) adapter.DestroyItem(this, itemPosition, item);
			item = adapter.Count > 0 ? adapter.InstantiateItem(this, current) : null;
			itemPosition = item != null ? current : -1;
			adapter.FinishUpdate(this);
		}
		internal void DataSetChanged()
		{
			if (item != null && adapter.GetItemPosition(item) == PagerAdapter.PositionNone) Destroy();
			if (current >= adapter.Count) current = Math.Max(0, adapter.Count - 1);
			Populate();
		}
		public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int position) { Position = position; } public int Position { get; } }
	}
}

namespace AndroidX.Transitions
{
	public class Transition : Java.Lang.Object
	{
		public long Duration { get; private set; } = -1;
		public Transition SetDuration(long duration) { Duration = duration; return this; }
	}
	public class Visibility : Transition { public const int ModeIn = 1, ModeOut = 2; }
	public class Fade : Visibility { public Fade() { } public Fade(int fadingMode) { } }
	public class ChangeBounds : Transition { }
	public class ChangeImageTransform : Transition { }
	public class TransitionSet : Transition
	{
		public List<Transition> Transitions { get; } = new List<Transition>();
		public TransitionSet AddTransition(Transition transition) { Transitions.Add(transition); return this; }
	}
	// No frames here: changes after this call simply take effect.
	public static class TransitionManager { public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) { } }
}

namespace AndroidX.Lifecycle
{
	public interface ILifecycleObserver { }
	public interface ILifecycleOwner { Lifecycle Lifecycle { get; } }
	public class Lifecycle : Java.Lang.Object
	{
		readonly List<ILifecycleObserver> observers = new List<ILifecycleObserver>();
		internal bool Started;
		/// <summary>
		/// Only OnStart and OnStop markers exist here, so an observer added while started is given
		/// OnStart alone. AndroidX also delivers ON_CREATE first, and ON_RESUME when resumed.
		/// </summary>
		public void AddObserver(ILifecycleObserver observer) { observers.Add(observer); if (Started) Fire(observer, typeof(Event.OnStartAttribute)); }
		internal void Fire(Type attribute) { foreach (var o in observers.ToList()) Fire(o, attribute); }
		static void Fire(ILifecycleObserver o, Type attribute)
		{
			foreach (var m in o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(attribute)))
				m.Invoke(o, null);
		}
		public sealed class Event : Java.Lang.Object
		{
			[AttributeUsage(AttributeTargets.Method)] public sealed class OnStartAttribute : Attribute { }
			[AttributeUsage(AttributeTargets.Method)] public sealed class OnStopAttribute : Attribute { }
		}
	}
	public class ProcessLifecycleOwner : Java.Lang.Object, ILifecycleOwner
	{
		static readonly ProcessLifecycleOwner instance = new ProcessLifecycleOwner();
		public static ILifecycleOwner Get() => instance;
		public Lifecycle Lifecycle { get; } = new Lifecycle();
		// Stand-in addition: the host says the app came to the foreground or went to the background.
		public static void MoveToForeground() { if (instance.Lifecycle.Started) return; instance.Lifecycle.Started = true; instance.Lifecycle.Fire(typeof(Lifecycle.Event.OnStartAttribute)); }
		public static void MoveToBackground() { if (!instance.Lifecycle.Started) return; instance.Lifecycle.Started = false; instance.Lifecycle.Fire(typeof(Lifecycle.Event.OnStopAttribute)); }
	}
}

namespace AndroidX.ExifInterface.Media
{
	// Reads the orientation tag through SkiaSharp's decoder (EXIF orientation values 1–8).
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		const int OrientationUndefined = 0;
		readonly int orientation;
		public ExifInterface(Stream stream)
		{
			var copy = new MemoryStream(); stream.CopyTo(copy); copy.Position = 0;
			using var codec = SkiaSharp.SKCodec.Create(copy);
			// SkiaSharp reports TopLeft (1) when an image has no orientation tag, so
			// GetAttributeInt then returns 1 where AndroidX returns the caller's default. Any tag
			// other than orientation always gets the default here.
			orientation = codec == null ? OrientationUndefined : (int)codec.EncodedOrigin;
		}
		public ExifInterface(string filename) : this(File.OpenRead(filename)) { }
		public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation != OrientationUndefined ? orientation : defaultValue;
	}
}
