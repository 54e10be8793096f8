// Stand-in for Google.Android.Material (NavigationView, TabLayout): plain views that keep a menu, a header and tabs.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Navigation
{
	public class NavigationView : FrameLayout
	{
		readonly List<View> headers = new List<View>();
		public NavigationView(Context context) : base(context) { Menu = new MenuBuilder(context); }
		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Menu = new MenuBuilder(context);
			if (attrs.Attr("menu") is string menu) new MenuInflater(context).Inflate(global::Android.Content.Res.Resources.IdOfReference(menu), Menu);
			if (attrs.Attr("headerLayout") is string header) InflateHeaderView(global::Android.Content.Res.Resources.IdOfReference(header));
		}
		public IMenu Menu { get; }
		public IMenuItem CheckedItem { get; private set; }
		public View GetHeaderView(int index) => headers[index];
		/// <summary>
		/// The header view goes straight into this frame, whereas Material's NavigationView puts
		/// its headers at the top of its menu list; this stub shows no menu items at all.
		/// </summary>
		public View InflateHeaderView(int res) { var v = LayoutInflater.From(Context).Inflate(res, this, false); headers.Add(v); AddView(v); return v; }
		public void SetCheckedItem(int id)
		{
			var item = Menu.FindItem(id);
			if (item == null) return;
			CheckedItem?.SetChecked(false);
			CheckedItem = item.SetChecked(true);
		}
		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
		// Stand-in addition: the user taps a drawer item.
		public bool PerformItemSelected(IMenuItem item)
		{
			var e = new NavigationItemSelectedEventArgs(true, item);
			NavigationItemSelected?.Invoke(this, e);
			return e.Handled;
		}
		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
			public bool Handled { get; set; } public IMenuItem MenuItem { get; }
		}
	}
}

namespace Google.Android.Material.Tabs
{
	public class TabLayout : HorizontalScrollView
	{
		readonly List<Tab> tabs = new List<Tab>();
		Tab selected;
		public TabLayout(Context context) : base(context) { }
		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public int TabCount => tabs.Count;
		public int SelectedTabPosition => selected?.Position ?? -1;
		public Tab NewTab() => new Tab(this);
		/// <summary>
		/// Tabs here are data only, and no tab view is added, unlike Material's TabLayout, which
		/// adds a tab view to its strip for each tab; as in Material, the first tab added becomes
		/// the selected one.
		/// </summary>
		public void AddTab(Tab tab) { tabs.Add(tab); if (tabs.Count == 1) SelectTab(tab); }
		public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
		internal void SelectTab(Tab tab)
		{
			if (tab == selected) { TabReselected?.Invoke(this, new TabReselectedEventArgs(tab)); return; }
			var old = selected; selected = tab;
			if (old != null) TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old));
			TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
		}
		public event EventHandler<TabSelectedEventArgs> TabSelected;
		public event EventHandler<TabUnselectedEventArgs> TabUnselected;
		public event EventHandler<TabReselectedEventArgs> TabReselected;
		public class Tab : Java.Lang.Object
		{
			readonly TabLayout parent;
			internal Tab(TabLayout parent) { this.parent = parent; }
			public string Text { get; private set; }
			public Tab SetText(string text) { Text = text; return this; }
			public int Position => parent.tabs.IndexOf(this);
			public void Select() => parent.SelectTab(this);
		}
		public class TabSelectedEventArgs : EventArgs { public TabSelectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
		public class TabUnselectedEventArgs : EventArgs { public TabUnselectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
		public class TabReselectedEventArgs : EventArgs { public TabReselectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
	}
}
