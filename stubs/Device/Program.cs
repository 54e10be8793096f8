// The start program: plays the phone. It starts the app through the stand-in's Host (the [Application] class, then the
// MainLauncher activity), then reads commands on stdin and prints the screen after each (ARCHITECTURE.md, "The start
// program's commands"). Views are named by their id names from the layouts; log lines go to stderr.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.Preference;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

static class Program
{
	static readonly Dictionary<int, string> names = typeof(Paprika.Android.Resource.Id).GetFields().Concat(typeof(Android.Resource.Id).GetFields())
		.GroupBy(f => (int)f.GetRawConstantValue()).ToDictionary(g => g.Key, g => g.First().Name);
	static Toast lastToast;

	static void Main()
	{
		// The phone's data folder always exists (SpecialFolder.Personal is $HOME/Documents here).
		Console.Error.WriteLine("[data folder] " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create));
		Looper.MainLooper.MarkMainThread();
		WebView.ScriptsWait = true; // the user answers the page's scripts (html, selection)
		SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
		Host.Start(typeof(Paprika.Android.Resource).Assembly);
		Host.Run();
		PrintScreen();
		for (string line; (line = Console.ReadLine()) != null;)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			var cmd = line.Split(' ', 2);
			if (cmd[0] == "quit") break;
			Try(() => { Do(cmd[0], cmd.Length > 1 ? cmd[1].Trim() : ""); Host.Run(); });
			if (Host.Activity.IsFinishing) { Console.WriteLine("[the app closed]"); break; }
			PrintScreen();
		}
		Try(() => { Host.Stop(); Host.Run(); });
	}

	// An exception in the app's code is shown and the program goes on (on a phone the app would crash).
	static void Try(Action action)
	{
		try { action(); }
		catch (Exception e) { Console.WriteLine($"[error] {e.GetBaseException().GetType().Name}: {e.GetBaseException().Message}"); Console.Error.WriteLine(e); }
	}

	static void Do(string cmd, string args)
	{
		var a = args.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		int? row = a.Length > 1 && int.TryParse(a[1], out var r) ? r : null;
		var dialog = Dialog.Open.LastOrDefault(d => d.IsShowing);
		switch (cmd)
		{
			case "show": break;
			case "tap" or "longtap" or "check":
				var v = Find(a[0], row);
				if (v == null && cmd == "tap" && Preferences().Select(p => p.FindPreference(a[0])).FirstOrDefault(p => p != null) is Preference pref) pref.PerformClick();
				else if (v is Toolbar t && cmd == "tap") t.PerformNavigationClick();
				// As a touch on Android, it goes to the nearest view up the tree that handles it (a row's picture: the row).
				else for (var h = Need(v, args); h != null && !(cmd == "longtap" ? h.PerformLongClick() : h.PerformClick()); h = h.Parent as View) { }
				break;
			case "type":
				var field = Need(Find(a[0], null), a[0]);
				if (field is SearchView sv) sv.SetQuery(a.Length > 1 ? a[1] : "", false);
				else { field.RequestFocus(); ((TextView)field).Text = a.Length > 1 ? a[1].Replace("\\n", "\n") : ""; (field as EditText)?.SetSelection(((TextView)field).Text.Length); } // "\n" types a line break; the cursor ends after the typed text
				break;
			case "enter":
				var tv = Need(Find(a[0], null), a[0]);
				if (tv is SearchView s) s.SetQuery(s.Query, true);
				else ((TextView)tv).OnEditorAction(((TextView)tv).ImeOptions is ImeAction.Unspecified ? ImeAction.Done : ((TextView)tv).ImeOptions);
				break;
			case "select":
				int i = int.Parse(a[1]);
				switch (Need(Find(a[0], null), a[0]))
				{
					case Spinner sp: sp.SetSelection(i); break;
					case TabLayout tl: tl.GetTabAt(i).Select(); break;
					case ViewPager vp: vp.CurrentItem = i; break;
					case NumberPicker np: np.PickValue(i); break;
					default: throw new InvalidOperationException(a[0] + " is not a spinner, tabs, pager or picker");
				}
				break;
			case "menu":
				if (ContextMenuBuilder.Open is ContextMenuBuilder cm && Item(cm, args) is IMenuItem ci) { cm.PerformItemSelected(ci); break; }
				// Within a window a later toolbar lies over an earlier one (a selection action bar over the toolbar).
				var bar = Windows().SelectMany(w => Walk(w).OfType<Toolbar>().Reverse()).FirstOrDefault(b => Item(b.Menu, args) != null) ?? throw new InvalidOperationException("no menu item " + args);
				bar.PerformMenuItemClick(Item(bar.Menu, args));
				break;
			case "drawer":
				var nav = All(Host.Activity.Window.DecorView).OfType<NavigationView>().First();
				nav.PerformItemSelected(Item(nav.Menu, args) ?? throw new InvalidOperationException("no drawer item " + args));
				break;
			case "button":
				var which = args switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => throw new ArgumentException("positive, negative or neutral") };
				((dialog as AlertDialog)?.GetButton(which) ?? throw new InvalidOperationException("no dialog button")).PerformClick();
				break;
			case "item": ((dialog as AlertDialog) ?? throw new InvalidOperationException("no dialog")).PerformItemClick(int.Parse(args)); break;
			case "back":
				if (ContextMenuBuilder.Open != null) Host.CloseContextMenu();
				else if (dialog != null) dialog.OnBackPressed();
				else Host.Activity.OnBackPressed();
				break;
			case "intent":
				var p = a.Length > 1 ? a[1] : "";
				var intent = new Intent(Host.Application, Host.Activity.GetType());
				if (a[0] == "send") { intent.Action = Intent.ActionSend; intent.SetType("text/plain").PutExtra(Intent.ExtraText, p); }
				else if (a[0] == "view")
				{
					var pm = p.Split(' ', 2);
					intent.Action = Intent.ActionView;
					intent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(pm[0])))).SetType(pm.Length > 1 ? pm[1] : null);
				}
				else throw new ArgumentException("intent send TEXT | intent view PATH [MIME]");
				Host.Application.StartActivity(intent);
				break;
			// The page's part, as a renderer's: the pending script answers with the page's HTML or with text selected in it; a tap on a
			// link; a long press on a picture; the page's script calls a method of the app's script object (script PAGE METHOD [ARG…]).
			case "html" or "selection" or "link" or "picture" or "script":
				var page = Page(a[0]);
				switch (cmd)
				{
					case "html": page.AnswerScript(System.Text.Json.JsonSerializer.Serialize(new { styles = "", html = page.Html })); break;
					case "selection":
						var text = a.Length > 1 ? a[1] : "";
						if (!PageText(page.Html).Contains(text)) throw new InvalidOperationException("the page shows no " + Q(text));
						page.AnswerScript(System.Text.Json.JsonSerializer.Serialize(text));
						break;
					case "link":
						var link = Regex.Matches(page.Html ?? "", @"<a\b[^>]*?\bhref\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
							.Select(m => (href: System.Net.WebUtility.HtmlDecode(m.Groups[1].Value), text: PageText(m.Groups[2].Value))).FirstOrDefault(l => l.text == a[1] || l.href == a[1]);
						page.TapLink(Resolve(page, link.href ?? throw new InvalidOperationException("no link " + a[1] + " in the page")));
						break;
					case "picture":
						var src = Regex.Matches(page.Html ?? "", @"<img\b[^>]*?\bsrc\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase).Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value))
							.FirstOrDefault(x => x.EndsWith(a[1])) ?? throw new InvalidOperationException("no picture " + a[1] + " in the page");
						page.LastHit = new WebView.HitTestResult { Type = HitTestResult.Image, Extra = Resolve(page, src) };
						page.PerformLongClick();
						break;
					case "script":
						var call = a[1].Split(' ');
						var target = page.JavascriptInterfaces.Values.First(o => o.GetType().GetMethod(call[0]) != null);
						var method = target.GetType().GetMethod(call[0]);
						method.Invoke(target, method.GetParameters().Select((q, i) => Convert.ChangeType(call[i + 1], q.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
						break;
				}
				break;
			case "pick": Host.Pick(args.Length > 0 ? args : null); break;
			case "wait": Host.Run((int)(double.Parse(args.Length > 0 ? args : "1", System.Globalization.CultureInfo.InvariantCulture) * 1000)); break;
			default: Console.WriteLine("commands: show · tap ID [ROW] · longtap ID [ROW] · type ID TEXT · enter ID · check ID [ROW] · select ID INDEX · menu ID · drawer ID · button positive|negative|neutral · item N · back · intent send TEXT · intent view PATH [MIME] · pick PATH · wait [SECONDS] · html PAGE · selection PAGE [TEXT] · link PAGE TEXT|URL · picture PAGE SRC · script PAGE METHOD [ARG…] · quit"); break;
		}
	}

	static View Need(View v, string name) => v ?? throw new InvalidOperationException("no view " + name + " on screen");
	// A page by its WebView's id name, "page" (the last WebView on screen, top window first) or "last" (the WebView that loaded
	// a page last, also one on no screen such as a print page).
	static WebView Page(string name) => (WebView)Need(name == "last" ? WebView.LastLoaded : name != "page" ? Find(name, null) : Windows().Select(w => Walk(w).OfType<WebView>().LastOrDefault()).FirstOrDefault(v => v != null), name);
	static string Resolve(WebView page, string href) => Regex.IsMatch(href, "^[a-zA-Z][a-zA-Z0-9+.-]*:") ? href : new System.Uri(new System.Uri(page.Url), href).AbsoluteUri;

	// Views by id name, in the top window first (dialogs, then the activity). With a row: the list's row, or the view in that row.
	static View Find(string name, int? row)
	{
		foreach (var w in Windows())
		{
			var hits = Walk(w).Where(v => Name(v.Id) == name).ToList();
			if (hits.Count == 0) continue;
			if (row is not int r) return hits[0];
			return (hits[0] as RecyclerView ?? Walk(hits[0]).OfType<RecyclerView>().FirstOrDefault()) is RecyclerView rv ? rv.GetChildAt(r) : hits.FirstOrDefault(h => RowOf(h) == r);
		}
		return null;
	}
	static int RowOf(View v)
	{
		for (; v.Parent is View p; v = p) if (p is RecyclerView rv) return rv.IndexOfChild(v);
		return -1;
	}

	// A menu item by id name, number or title.
	static IMenuItem Item(IMenu menu, string key) => ((MenuBuilder)menu).AllItems.FirstOrDefault(i => i.IsVisible &&
		(Name(i.ItemId) == key || i.ItemId.ToString() == key || string.Equals(i.TitleFormatted, key, StringComparison.OrdinalIgnoreCase)));

	static IEnumerable<View> Windows() => Dialog.Open.Where(d => d.IsShowing).Reverse().Select(d => d.Window.DecorView).Append(Host.Activity.Window.DecorView);

	// What is on screen below a view: its shown children (a closed drawer hides its navigation view) and a toolbar's expanded action views.
	static IEnumerable<View> Children(View v)
	{
		if (v is Toolbar t) foreach (var i in ((MenuBuilder)t.Menu).AllItems.Where(i => i.IsActionViewExpanded && i.ActionView != null)) yield return i.ActionView;
		if (v is not ViewGroup g) yield break;
		for (int i = 0; i < g.ChildCount; i++)
		{
			var c = g.GetChildAt(i);
			// A NavigationView is left out whenever the DrawerLayout's left drawer is closed,
			// whichever side the view itself sits on, and is printed and searched only while that
			// drawer is open; on Android each drawer is judged by its own gravity.
			if (c.Visibility == ViewStates.Visible && !(c is NavigationView && g is AndroidX.DrawerLayout.Widget.DrawerLayout d && !d.IsDrawerOpen((int)GravityFlags.Left))) yield return c;
		}
	}
	static IEnumerable<View> Walk(View v) => Children(v).SelectMany(Walk).Prepend(v);
	static IEnumerable<View> All(View v) => (v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : Enumerable.Empty<View>()).Prepend(v);

	static IEnumerable<Fragment> Fragments(AndroidX.Fragment.App.FragmentManager fm) => fm.Fragments.SelectMany(f => Fragments(f.ChildFragmentManager).Prepend(f));
	static IEnumerable<PreferenceFragmentCompat> Preferences() =>
		Fragments(((AndroidX.Fragment.App.FragmentActivity)Host.Activity).SupportFragmentManager).OfType<PreferenceFragmentCompat>().Where(f => f.View?.Parent != null && f.View.IsShown);

	// The words a page shows: no head, styles or scripts, tags become spaces.
	static string PageText(string html) => html == null ? null : System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html,
		@"<(head|style|script)\b.*?</\1>", " ", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase), @"<[^>]*>|\s+", " ")).Trim();
	static string Name(int id) => names.GetValueOrDefault(id);
	static string Q(string s) => s == null ? null : "\"" + (s.Length > 200 ? s.Substring(0, 200) + "…" : s).Replace("\n", "\\n") + "\"";
	static void Line(int depth, string text) => Console.WriteLine(new string(' ', 2 * depth) + text);

	// One view: class, id name, text or value, state. Null for plain layouts without text.
	static string Describe(View v, bool brief = false)
	{
		var type = v.GetType().Name;
		string text = v switch
		{
			SearchView s => Q(s.Query) + (s.QueryHint != null ? " hint " + Q(s.QueryHint) : ""),
			EditText e => Q(e.Text) + (string.IsNullOrEmpty(e.Hint) ? "" : " hint " + Q(e.Hint)),
			TextView t => t.Text.Length > 0 ? Q(t.Text) : v.GetType() == typeof(TextView) ? "" : null,
			Spinner sp => sp.SelectedItemPosition >= 0 ? $"= {Q(Walk(sp.Adapter.GetView(sp.SelectedItemPosition, null, sp)).OfType<TextView>().FirstOrDefault()?.Text)} ({sp.SelectedItemPosition + 1} of {sp.Count})" : "(empty)",
			NumberPicker np => "= " + np.DisplayedValue,
			Toolbar tb => (Q(tb.Title) + (tb.NavigationIcon != null ? $" [{tb.NavigationIcon}]" : "")).Trim() is { Length: > 0 } x ? x : null,
			TabLayout tl => string.Join(" ", Enumerable.Range(0, tl.TabCount).Select(i => (tl.SelectedTabPosition == i ? "*" : "") + Q(tl.GetTabAt(i).Text))),
			RecyclerView rv => $"({rv.ChildCount} rows)",
			WebView w => w.Url + (PageText(w.Html) is { Length: > 0 } page ? " \"" + (page.Length > 600 ? page.Substring(0, 600) + "…" : page) + "\"" : ""),
			ProgressBar p => p.Indeterminate ? "(busy)" : $"{p.Progress}/{p.Max}",
			ImageView i when i.Drawable != null => $"[{i.Drawable}]",
			_ => null
		};
		var id = Name(v.Id);
		if (text == "" || text == null && (id == null || type is "View" or "FrameLayout" or "LinearLayout" or "RelativeLayout" or "ScrollView" or "HorizontalScrollView" or "NestedScrollView" or "DrawerLayout")) return null;
		var state = (v is CompoundButton cb ? (cb.Checked ? " [x]" : " [ ]") : "") + (v.Enabled ? "" : " (disabled)") + (v.Selected || v.Activated ? " (selected)" : "");
		return string.Join(" ", new[] { brief ? null : type, id, text }.Where(x => !string.IsNullOrEmpty(x))) + state;
	}

	static void Print(View v, int depth, Dictionary<View, PreferenceFragmentCompat> prefs)
	{
		var line = Describe(v);
		if (line != null) Line(depth++, line);
		if (v is NumberPicker) return; // the wheel shows its value on its line; its input field is part of it
		if (v is RecyclerView rv) { for (int i = 0; i < rv.ChildCount; i++) Line(depth, $"#{i} " + string.Join("  ", Walk(rv.GetChildAt(i)).Select(c => Describe(c, true)).Where(s => s != null))); return; }
		if (v is Toolbar t) PrintMenu(t.Menu, depth, "menu");
		foreach (var c in Children(v)) Print(c, depth, prefs);
		if (prefs.TryGetValue(v, out var pf) && pf.PreferenceScreen != null) for (int i = 0; i < pf.PreferenceScreen.PreferenceCount; i++) PrintPreference(pf.PreferenceScreen.GetPreference(i), depth);
		if (v is NavigationView n) PrintMenu(n.Menu, depth, "drawer");
	}

	static void PrintMenu(IMenu menu, int depth, string verb)
	{
		for (int i = 0; i < menu.Size(); i++)
		{
			var item = menu.GetItem(i);
			if (!item.IsVisible) continue;
			Line(depth, $"{verb} {Name(item.ItemId) ?? item.ItemId.ToString()} {Q(item.TitleFormatted)}{(item.IsChecked ? " (checked)" : "")}{(item.IsEnabled ? "" : " (disabled)")}{(item.ActionView is TextView av && av.Text.Length > 0 ? " " + Q(av.Text) : "")}");
			if (item.SubMenu != null) PrintMenu(item.SubMenu, depth + 1, verb);
		}
	}

	static void PrintPreference(Preference p, int depth)
	{
		if (!p.Visible) return;
		var value = p switch { ListPreference l => l.Value, EditTextPreference e => e.Text, _ => null };
		Line(depth, string.Join(" ", new[] { p.GetType().Name, p.Key, Q(p.Title) }.Where(x => x != null)) + (string.IsNullOrEmpty(p.Summary) ? "" : " — " + p.Summary)
			+ (value != null ? " = " + Q(value) : "") + (p.Enabled ? "" : " (disabled)"));
		if (p is PreferenceGroup g) for (int i = 0; i < g.PreferenceCount; i++) PrintPreference(g.GetPreference(i), depth + 1);
	}

	static void PrintScreen()
	{
		var prefs = Preferences().Where(f => f.View != null).ToDictionary(f => f.View);
		Console.WriteLine("== screen");
		Print(Host.Activity.Window.DecorView, 1, prefs);
		foreach (var d in Dialog.Open.Where(d => d.IsShowing))
		{
			Console.WriteLine($"== dialog {d.GetType().Name} {Q(d.Title)}".TrimEnd());
			if (d is AlertDialog a)
			{
				if (a is ProgressDialog pd) Line(1, pd.Indeterminate ? "progress (busy)" : $"progress {pd.Progress}");
				if (a.Message != null) Line(1, "message " + Q(a.Message));
				for (int i = 0; i < (a.Items?.Length ?? 0); i++) Line(1, $"item {i} {(a.CheckedItems != null ? (a.CheckedItems[i] ? "[x] " : "[ ] ") : a.CheckedItem == i ? "(*) " : "")}{Q(a.Items[i])}");
				foreach (var (which, name) in new[] { (-1, "positive"), (-2, "negative"), (-3, "neutral") })
					if (a.GetButton(which) is Button b && b.Visibility == ViewStates.Visible) Line(1, $"button {name} {Q(b.Text)}{(b.Enabled ? "" : " (disabled)")}");
			}
			Print(d.Window.DecorView, 1, prefs);
		}
		if (ContextMenuBuilder.Open is ContextMenuBuilder m) { Console.WriteLine("== context menu"); PrintMenu(m, 1, "menu"); }
		if (Host.Activity.PendingRequest is Intent request) Console.WriteLine("== waiting for a file (pick PATH): " + request);
		// A toast is printed once, on the first screen after it was shown, because only a new
		// Toast.Last differs from lastToast; on Android a toast stays on screen for a few seconds
		// whatever the user does meanwhile.
		if (Toast.Last != null && Toast.Last != lastToast) Console.WriteLine("== toast " + Q((lastToast = Toast.Last).Text));
	}

	// Like Android's main thread, awaits made on it continue on it (through the main looper).
	class MainThreadContext : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object state) => new Handler(Looper.MainLooper).Post(() => d(state));
		public override void Send(SendOrPostCallback d, object state)
		{
			if (Looper.MyLooper() == Looper.MainLooper) { d(state); return; }
			using var done = new ManualResetEventSlim();
			Post(s => { try { d(s); } finally { done.Set(); } }, state);
			done.Wait();
		}
		public override SynchronizationContext CreateCopy() => this;
	}
}
