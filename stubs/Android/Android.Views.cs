// Stand-in for Mono.Android's Android.Views: a plain view tree (ids, visibility, events), menus and the layout inflater
// that builds views from Resources/layout/<name>.xml beside the assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum DescendantFocusability { BeforeDescendants = 0x20000, AfterDescendants = 0x40000, BlockDescendants = 0x60000 }
	[Flags] public enum GravityFlags { Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, Start = 0x800003, End = 0x800005 }
	[Flags] public enum StatusBarVisibility { Visible = 0 }
	[Flags] public enum SystemUiFlags { Visible = 0, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024 }
	[Flags] public enum WindowManagerFlags { TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000, DrawsSystemBarBackgrounds = int.MinValue }
	[Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2, StateVisible = 4 }
	public interface IViewParent { void RequestDisallowInterceptTouchEvent(bool disallowIntercept); }

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs == null) return;
			var id = attrs.Attr("id"); if (id != null) Id = Content.Res.Resources.IdOfReference(id);
			Visibility = attrs.Attr("visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
			Enabled = attrs.Attr("enabled") != "false";
			LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.Size(attrs.Attr("layout_width")), ViewGroup.LayoutParams.Size(attrs.Attr("layout_height")));
			var tag = attrs.Attr("tag"); if (tag != null) Tag = Content.Res.Resources.Text(tag);
		}
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

		public Context Context { get; }
		public int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public virtual ViewStates Visibility { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Selected { get; set; }
		public virtual bool Activated { get; set; }
		public bool IsFocused { get; private set; }
		public float Alpha { get; set; } = 1;
		public float Rotation { get; set; }
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public View RootView => Parent is View p ? p.RootView : this;
		/// <summary>
		/// A view with no parent counts as shown in this stub, while Android also needs the view
		/// attached to a window.
		/// </summary>
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent is View p && p.IsShown);
		public Drawable Background { get; set; }
		public Drawable Foreground { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		/// <summary>
		/// Each view gets its own token from construction in this stub, unlike Android, where the
		/// views of one window share its token and a detached view has none.
		/// </summary>
		public IBinder WindowToken { get; } = new Binder();

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<KeyEventArgs> KeyPress;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		// What a click does when no Click handler replaced it (e.g. a dialog's buttons); adding a handler replaces it, as in Android.
		internal Action DefaultClick;
		internal Action<IMenu> ContextMenuFactory;

		public virtual bool PerformClick()
		{
			if (Click != null) { Click(this, EventArgs.Empty); return true; }
			if (DefaultClick != null) { DefaultClick(); return true; }
			return false;
		}
		public virtual bool PerformLongClick()
		{
			if (LongClick != null) { var e = new LongClickEventArgs(true); LongClick(this, e); if (e.Handled) return true; }
			if (ContextMenuFactory != null) { var menu = new ContextMenuBuilder(); ContextMenuFactory(menu); return true; }
			return false;
		}
		// Stand-in addition: the host delivers a key press or touch as Android would.
		public bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress != null) { var a = new KeyEventArgs(true, e.KeyCode, e); KeyPress(this, a); if (a.Handled) return true; }
			return OnKeyEvent(e);
		}
		internal virtual bool OnKeyEvent(KeyEvent e) => false;
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null) { var a = new TouchEventArgs(true, e); Touch(this, a); if (a.Handled) return true; }
			return OnTouchEvent(e);
		}
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		/// <summary>
		/// Always succeeds in this stub, even for a hidden or unfocusable view, while Android
		/// returns false for a view that cannot take focus.
		/// </summary>
		public bool RequestFocus() { SetFocus(true); return true; }
		public void ClearFocus() => SetFocus(false);
		void SetFocus(bool focus)
		{
			if (IsFocused == focus) return;
			if (focus && RootView is View root) foreach (var v in root.Descendants().Where(v => v.IsFocused && v != this)) v.SetFocus(false);
			IsFocused = focus;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focus));
		}
		internal virtual IEnumerable<View> Descendants() { yield return this; }

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => id == -1 ? null : Descendants().FirstOrDefault(v => v.Id == id);
		public View FindFocus() => Descendants().FirstOrDefault(v => v.IsFocused);

		public bool Post(Action action) => new Handler().Post(action);
		/// <summary>
		/// Schedules no redraw in this stub, so OnDraw is never called, unlike Android, which draws
		/// the view again on a later frame.
		/// </summary>
		public virtual void Invalidate() { }
		public void SetWillNotDraw(bool willNotDraw) { }
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetBackgroundResource(int resid) => Background = new Drawable(resid);
		public void Layout(int l, int t, int r, int b)
		{
			int ol = Left, ot = Top, or = Right, ob = Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			bool changed = l != ol || t != ot || r != or || b != ob;
			OnLayout(changed, l, t, r, b);
			if (changed) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
		}
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnDraw(Canvas canvas) { }
		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

		public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
		public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
		public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool handled, bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; } public Keycode KeyCode { get; } public KeyEvent Event { get; }
		}
		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int l, int t, int r, int b, int ol, int ot, int or, int ob) { Left = l; Top = t; Right = r; Bottom = b; OldLeft = ol; OldTop = ot; OldRight = or; OldBottom = ob; }
			public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
			public int OldLeft { get; } public int OldTop { get; } public int OldRight { get; } public int OldBottom { get; }
		}
	}
	class Binder : Java.Lang.Object, IBinder { }

	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public int ChildCount => children.Count;
		public bool ClipToPadding { get; set; } = true;
		public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		public int IndexOfChild(View child) => children.IndexOf(child);
		public virtual void AddView(View child) => AddView(child, -1);
		public void AddView(View child, int index)
		{
			if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
			child.Parent = this;
		}
		public void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child); }
		public virtual void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
		public virtual void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }
		/// <summary>
		/// Ignored in this stub, since touches never reach children here.
		/// </summary>
		public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		/// <summary>
		/// In this stub a touch goes only to the group's own Touch handlers and OnTouchEvent.
		/// OnInterceptTouchEvent is never asked and no child receives the touch, unlike Android,
		/// which routes it to the child under the pointer unless the group intercepts.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e) => base.DispatchTouchEvent(e);
		protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
		internal override IEnumerable<View> Descendants()
		{
			yield return this;
			foreach (var c in children.ToList()) foreach (var d in c.Descendants()) yield return d;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
			public int Width { get; set; }
			public int Height { get; set; }
			internal static int Size(string value) => value switch
			{
				null or "wrap_content" => WrapContent, "match_parent" or "fill_parent" => MatchParent,
				_ => int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : WrapContent
			};
		}
		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; } public int TopMargin { get; set; } public int RightMargin { get; set; } public int BottomMargin { get; set; }
		}
	}

	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view; readonly List<Action> changes = new List<Action>(); Android.Animation.Animator.IAnimatorListener listener; bool started;
		internal ViewPropertyAnimator(View view) { this.view = view; }
		public ViewPropertyAnimator Alpha(float value) => Change(() => view.Alpha = value);
		public ViewPropertyAnimator Rotation(float value) => Change(() => view.Rotation = value);
		public ViewPropertyAnimator TranslationY(float value) => Change(() => view.TranslationY = value);
		public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener) { this.listener = listener; return this; }
		// As in Android, an animation not started by Start() starts by itself on the next frame (the main-thread queue).
		ViewPropertyAnimator Change(Action change) { if (changes.Count == 0) view.Post(Start); changes.Add(change); return this; }
		// No frames here: the end values apply at once and the listener hears start and end.
		public void Start()
		{
			if (started) return;
			started = true;
			var animator = new Android.Animation.Animator();
			listener?.OnAnimationStart(animator);
			changes.ForEach(c => c());
			listener?.OnAnimationEnd(animator);
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		public static ViewConfiguration Get(Context context) => new ViewConfiguration();
		/// <summary>
		/// Fixed at 24 pixels in this stub, unlike Android, where the slop scales with the display
		/// density.
		/// </summary>
		public int ScaledTouchSlop => 24;
	}

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6, Mask = 255 }
	public class MotionEvent : Java.Lang.Object
	{
		float x, y;
		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public long EventTime { get; private set; }
		public int PointerCount { get; private set; } = 1;
		public float GetX() => x;
		public float GetY() => y;
		/// <summary>
		/// In this stub downTime and metaState are not kept and the event always has one pointer,
		/// while Android stores them on the event.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
			new MotionEvent { EventTime = eventTime, Action = action, x = x, y = y };
	}
	public enum KeyEventActions { Down = 0, Up = 1 }
	public enum Keycode { Back = 4, Del = 67, Enter = 66 }
	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e); bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e); bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e); bool OnSingleTapUp(MotionEvent e);
		}
		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
		readonly IOnGestureListener listener; MotionEvent down;
		public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }
		// A down followed by an up further than the touch slop is a fling; a short one is a tap.
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.ActionMasked == MotionEventActions.Down) { down = e; return listener.OnDown(e); }
			if (e.ActionMasked != MotionEventActions.Up || down == null) return false;
			float dx = e.GetX() - down.GetX(), dy = e.GetY() - down.GetY(), dt = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
			var d = down; down = null;
			return Math.Sqrt(dx * dx + dy * dy) > 24 ? listener.OnFling(d, e, dx / dt, dy / dt) : listener.OnSingleTapUp(e);
		}
	}
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener { bool OnScale(ScaleGestureDetector detector); bool OnScaleBegin(ScaleGestureDetector detector); void OnScaleEnd(ScaleGestureDetector detector); }
		/// <summary>
		/// The listener is not kept in this stub, so none of its callbacks are ever called.
		/// </summary>
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
		// One pointer only here, so no pinch is ever in progress.
		public bool OnTouchEvent(MotionEvent e) => false;
		public bool IsInProgress => false;
		public float ScaleFactor => 1;
		public float FocusX => 0;
		public float FocusY => 0;
	}

	public class Window : Java.Lang.Object
	{
		internal Window(Context context) { DecorView = new Android.Widget.FrameLayout(context); }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public View DecorView { get; }
		public Color StatusBarColor { get; set; }
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = Attributes.Flags & ~mask | flags & mask;
		public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
		public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
		public void SetStatusBarColor(Color color) => StatusBarColor = color;
	}
	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerFlags Flags { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public int CopyFrom(WindowManagerLayoutParams o) { Width = o.Width; Height = o.Height; Flags = o.Flags; SoftInputMode = o.SoftInputMode; return 0; }
	}
	public interface IWindowManager { Display DefaultDisplay { get; } }
	public class WindowManager : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
	public class Display : Java.Lang.Object
	{
		public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(Android.App.Application.Context.Resources.DisplayMetrics);
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		void RemoveItem(int id);
		void Clear();
		int Size();
		void SetGroupVisible(int group, bool visible);
	}
	public interface ISubMenu : IMenu { IMenuItem Item { get; } }
	public interface IContextMenu : IMenu { }
	public interface IContextMenuContextMenuInfo { }
	public interface IMenuItemOnActionExpandListener { bool OnMenuItemActionCollapse(IMenuItem item); bool OnMenuItemActionExpand(IMenuItem item); }
	public interface IMenuItem
	{
		int ItemId { get; }
		int GroupId { get; }
		int Order { get; }
		string TitleFormatted { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		bool IsChecked { get; }
		bool IsActionViewExpanded { get; }
		View ActionView { get; }
		ISubMenu SubMenu { get; }
		int IconResource { get; }
		IMenuItem SetTitle(string title);
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetChecked(bool isChecked);
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetActionView(int resId);
		IMenuItem SetActionView(View view);
		IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener);
		bool ExpandActionView();
		bool CollapseActionView();
	}

	public class MenuBuilder : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
		internal readonly Context Context;
		internal MenuBuilder(Context context) { Context = context; }
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItemImpl(this, groupId, itemId, order, title);
			int at = Items.FindIndex(i => i.Order > order);
			if (at < 0) Items.Add(item); else Items.Insert(at, item);
			return item;
		}
		public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
		{
			var item = (MenuItemImpl)Add(groupId, itemId, order, title);
			return item.Sub = new SubMenuBuilder(Context, item);
		}
		public IMenuItem FindItem(int id)
		{
			foreach (var i in Items) { if (i.ItemId == id) return i; if (i.Sub?.FindItem(id) is IMenuItem found) return found; }
			return null;
		}
		public IMenuItem GetItem(int index) => Items[index];
		/// <summary>
		/// Removes every item with that id in this stub, while Android's MenuBuilder removes only
		/// the first match.
		/// </summary>
		public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
		public void Clear() => Items.Clear();
		public int Size() => Items.Count;
		public void SetGroupVisible(int group, bool visible) { foreach (var i in Items.Where(i => i.GroupId == group)) i.SetVisible(visible); }
		// Stand-in addition: every item, sub-menu items included (for the host).
		public IEnumerable<IMenuItem> AllItems => Items.SelectMany(i => i.Sub == null ? new IMenuItem[] { i } : new IMenuItem[] { i }.Concat(i.Sub.AllItems));
	}
	public class SubMenuBuilder : MenuBuilder, ISubMenu { internal SubMenuBuilder(Context context, IMenuItem item) : base(context) { Item = item; } public IMenuItem Item { get; } }
	public class ContextMenuBuilder : MenuBuilder, IContextMenu
	{
		// Stand-in addition: the context menu now open, and who answers its items.
		public static ContextMenuBuilder Open { get; internal set; }
		internal Func<IMenuItem, bool> OnItemSelected;
		internal ContextMenuBuilder() : base(Android.App.Application.Context) { }
		public bool PerformItemSelected(IMenuItem item) { Open = null; return OnItemSelected?.Invoke(item) ?? false; }
	}
	public class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		readonly MenuBuilder menu; IMenuItemOnActionExpandListener expandListener;
		internal SubMenuBuilder Sub;
		internal MenuItemImpl(MenuBuilder menu, int groupId, int itemId, int order, string title) { this.menu = menu; GroupId = groupId; ItemId = itemId; Order = order; TitleFormatted = title; }
		public int ItemId { get; }
		public int GroupId { get; }
		public int Order { get; }
		public string TitleFormatted { get; private set; }
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public bool IsChecked { get; private set; }
		public bool IsActionViewExpanded { get; private set; }
		public View ActionView { get; private set; }
		public ISubMenu SubMenu => Sub;
		public int IconResource { get; private set; }
		public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
		public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }
		public IMenuItem SetActionView(int resId) => SetActionView(LayoutInflater.From(menu.Context).Inflate(resId, null));
		public IMenuItem SetActionView(View view) { ActionView = view; return this; }
		public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener) { expandListener = listener; return this; }
		public bool ExpandActionView()
		{
			if (ActionView == null || IsActionViewExpanded || expandListener?.OnMenuItemActionExpand(this) == false) return false;
			IsActionViewExpanded = true;
			(ActionView as Android.Widget.SearchView)?.SetIconifiedQuietly(false);
			return true;
		}
		public bool CollapseActionView()
		{
			if (!IsActionViewExpanded || expandListener?.OnMenuItemActionCollapse(this) == false) return false;
			IsActionViewExpanded = false;
			(ActionView as Android.Widget.SearchView)?.SetIconifiedQuietly(true);
			return true;
		}
		public override string ToString() => TitleFormatted;
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;
		public MenuInflater(Context context) { this.context = context; }
		// Reads Resources/menu/<name>.xml: items, groups and sub-menus with their ids, titles, icons, visibility and action views.
		public void Inflate(int menuRes, IMenu menu) => Fill((MenuBuilder)menu, System.Xml.Linq.XDocument.Load(Content.Res.Resources.FilePath(menuRes, "menu")).Root, 0);
		void Fill(MenuBuilder menu, System.Xml.Linq.XElement element, int groupId)
		{
			foreach (var e in element.Elements())
			{
				var attrs = new XmlAttributeSet(e);
				int id = Content.Res.Resources.IdOfReference(attrs.Attr("id"));
				if (e.Name.LocalName == "group") { Fill(menu, e, id); if (attrs.Attr("visible") == "false") menu.SetGroupVisible(id, false); continue; }
				if (e.Name.LocalName != "item") continue;
				int.TryParse(attrs.Attr("orderInCategory"), out var order);
				var title = Content.Res.Resources.Text(attrs.Attr("title"));
				var sub = e.Element("menu");
				var item = sub != null ? (MenuItemImpl)((SubMenuBuilder)menu.AddSubMenu(groupId, id, order, title)).Item : (MenuItemImpl)menu.Add(groupId, id, order, title);
				if (sub != null) Fill(item.Sub, sub, 0);
				item.SetVisible(attrs.Attr("visible") != "false").SetEnabled(attrs.Attr("enabled") != "false")
					.SetChecked(attrs.Attr("checked") == "true").SetIcon(Content.Res.Resources.IdOfReference(attrs.Attr("icon")));
				if (attrs.Attr("actionLayout") is string layout) item.SetActionView(Content.Res.Resources.IdOfReference(layout));
				else if (attrs.Attr("actionViewClass") is string cls) item.SetActionView(LayoutInflater.Create(context, cls, new XmlAttributeSet(new System.Xml.Linq.XElement("view")), false));
			}
		}
	}

	// The attributes of one layout element; names are matched without their prefix (android:, app:).
	public class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly List<(string name, string value)> attrs;
		internal readonly System.Xml.Linq.XElement Element;
		public XmlAttributeSet(System.Xml.Linq.XElement element) { Element = element; attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => (a.Name.LocalName, a.Value)).ToList(); }
		/// <summary>
		/// The namespace argument is ignored in this stub, so the first attribute with that local
		/// name wins, whatever its prefix. Android's AttributeSet matches the namespace as well.
		/// </summary>
		public string GetAttributeValue(string ns, string name) => attrs.FirstOrDefault(a => a.name == name).value;
	}
	static class AttributeSetExtensions
	{
		internal static string Attr(this IAttributeSet attrs, string name) => attrs?.GetAttributeValue(null, name);
		internal static string Text(this IAttributeSet attrs, string name) => Content.Res.Resources.Text(attrs.Attr(name));
	}

	public class LayoutInflater : Java.Lang.Object
	{
		static Dictionary<string, Type> viewTypes;
		public Context Context { get; }
		LayoutInflater(Context context) { Context = context; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);
		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view;
			if (Android.Resource.Layout.Framework(Context, resource) is View framework) view = framework;
			else
			{
				var e = System.Xml.Linq.XDocument.Load(Content.Res.Resources.FilePath(resource, "layout")).Root;
				if (e.Name.LocalName == "merge")
				{
					if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
					AddChildren(root, e);
					return root;
				}
				view = Build(e);
			}
			if (root != null && attachToRoot) { root.AddView(view); return root; }
			return view;
		}
		View Build(System.Xml.Linq.XElement e)
		{
			if (e.Name.LocalName == "include")
			{
				// In this stub only the include's id overrides the included root, while Android
				// also applies the include's layout_width, layout_height and visibility.
				var included = Inflate(Content.Res.Resources.IdOfReference(new XmlAttributeSet(e).Attr("layout")), null, false);
				var id = new XmlAttributeSet(e).Attr("id"); if (id != null) included.Id = Content.Res.Resources.IdOfReference(id);
				return included;
			}
			var name = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
			var view = Create(Context, name, new XmlAttributeSet(e), e.HasElements);
			if (view is ViewGroup group) AddChildren(group, e);
			return view;
		}
		void AddChildren(ViewGroup parent, System.Xml.Linq.XElement e)
		{
			// In this stub <requestFocus> elements are skipped without giving focus, unlike
			// Android, where they focus the enclosing view.
			foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
				if (parent is Google.Android.Material.Tabs.TabLayout tabs && child.Name.LocalName.EndsWith("TabItem")) tabs.AddTab(tabs.NewTab().SetText(new XmlAttributeSet(child).Text("text")));
				else parent.AddView(Build(child));
		}
		// Element name → class: framework short names, AndroidX/Material/own classes by full name (Java package names match
		// the C# namespaces when lower-cased, less a leading "com.").
		internal static View Create(Context context, string name, IAttributeSet attrs, bool hasChildren)
		{
			if (viewTypes == null)
				viewTypes = typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
					.GroupBy(t => t.FullName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
			var key = name.ToLowerInvariant();
			if (key.StartsWith("com.")) key = key.Substring(4);
			if (!viewTypes.TryGetValue(key, out var type))
				type = new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => viewTypes.GetValueOrDefault(p + Regex.Replace(key.Substring(key.LastIndexOf('.') + 1), "^(appcompat|material)", ""))).FirstOrDefault(t => t != null);
			// In this stub an unknown class becomes a FrameLayout (with children) or a plain View
			// after a warning, where Android throws an InflateException.
			if (type == null)
			{
				Log.Warn("LayoutInflater", $"no view class for <{name}>, using {(hasChildren ? "FrameLayout" : "View")}");
				type = hasChildren ? typeof(Android.Widget.FrameLayout) : typeof(View);
			}
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) ?? throw new InflateException($"{type.FullName} has no (Context, IAttributeSet) constructor");
			try { return (View)ctor.Invoke(new object[] { context, attrs }); }
			catch (System.Reflection.TargetInvocationException x) { throw new InflateException($"Error inflating class {name}", x.InnerException); }
		}
	}
	public class InflateException : Exception { public InflateException(string message, Exception inner = null) : base(message, inner) { } }
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
	[Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsKeyboardShown { get; private set; }
		/// <summary>
		/// In this stub only a flag is kept: the window token and flags are ignored, and no
		/// keyboard is shown or hidden.
		/// </summary>
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var was = IsKeyboardShown; IsKeyboardShown = false; return was; }
		public bool ShowSoftInput(View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
	}
}

namespace Java.Lang
{
	/// <summary>
	/// Derives directly from System.Exception in this stub, not from Java.Lang.RuntimeException as
	/// in Mono.Android, so a catch of that base type will not catch it.
	/// </summary>
	public class IllegalStateException : System.Exception { public IllegalStateException(string message) : base(message) { } }
}
