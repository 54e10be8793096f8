// Stand-in for AndroidX.Fragment: fragments run their lifecycle in Android's order; transactions (added, replaced, detached,
// back stack) run on the main looper, or at once for CommitNow.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public class Fragment : Java.Lang.Object
	{
		internal FragmentManager Manager; internal int State; internal bool Added; FragmentManager child;
		public Fragment() { }
		public Bundle Arguments { get; set; }
		public FragmentActivity Activity => Manager?.Activity;
		public Context Context => Activity;
		public FragmentManager FragmentManager => Manager;
		public FragmentManager ChildFragmentManager => child ??= new FragmentManager(() => Activity, this);
		internal FragmentManager ChildManagerIfAny => child;
		public Fragment ParentFragment => Manager?.Parent;
		public Fragment TargetFragment { get; private set; }
		public int TargetRequestCode { get; private set; }
		public void SetTargetFragment(Fragment fragment, int requestCode) { TargetFragment = fragment; TargetRequestCode = requestCode; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public View View { get; internal set; }
		public bool IsAdded => Manager != null && Added;
		public bool IsDetached { get; internal set; }
		public bool IsRemoving { get; internal set; }
		/// <summary>
		/// This stub only stores the flag and never reads it, while AndroidX uses it to keep the
		/// fragment instance across activity recreation.
		/// </summary>
		public bool RetainInstance { get; set; }
		public Android.Content.Res.Resources Resources => (Context ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.")).Resources;
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
		/// <summary>
		/// Both transitions are only stored in this stub and are never played during transactions,
		/// unlike AndroidX.
		/// </summary>
		public Java.Lang.Object ExitTransition { get; set; }
		public Java.Lang.Object ReenterTransition { get; set; }
		public string GetString(int resId) => Resources.GetString(resId);
		public void StartActivity(Intent intent) => Activity.StartActivity(intent);
		public void StartActivityForResult(Intent intent, int requestCode) => Activity.RequestResult(intent, requestCode, (code, result, data) => OnActivityResult(code, (int)result, data));
		// The system asks the user (a dialog: Allow / Don't allow), then hands the answer to OnRequestPermissionsResult.
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var ask = new AlertDialog(Activity);
			ask.SetTitle("Allow " + string.Join(", ", permissions) + "?");
			void Answer(bool allow)
			{
				if (allow) AndroidX.Core.Content.ContextCompat.Granted.UnionWith(permissions);
				OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Context, p)).ToArray());
			}
			ask.SetButton(-1, "Allow", (s, e) => Answer(true));
			ask.SetButton(-2, "Don't allow", (s, e) => Answer(false));
			ask.Show();
		}
		public void RegisterForContextMenu(View view) => view.ContextMenuFactory = menu =>
		{
			var m = (ContextMenuBuilder)menu;
			OnCreateContextMenu(m, view, null);
			m.OnItemSelected = OnContextItemSelected;
			ContextMenuBuilder.Open = m;
		};

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		internal virtual LayoutInflater GetLayoutInflater(Bundle savedInstanceState) => LayoutInflater.From(Context);
		internal virtual void ViewReady(View view) { }
		internal virtual void ViewDestroying() { }
		public override string ToString() => $"{GetType().Name}{(Tag != null ? " tag=" + Tag : "")}";
	}

	public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;
		bool dismissed, viewDestroyed;
		public Dialog Dialog { get; private set; }
		public bool ShowsDialog { get; set; } = true;
		public bool Cancelable { get; set; } = true;
		public int Theme { get; private set; }
		/// <summary>
		/// The style argument is ignored in this stub, so StyleNoTitle, StyleNoFrame and
		/// StyleNoInput change nothing and only the theme is kept, unlike AndroidX, which stores
		/// the style and applies it to the dialog it builds.
		/// </summary>
		public void SetStyle(int style, int theme) => Theme = theme;
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context, Theme);
		public override void OnCreate(Bundle savedInstanceState) => ShowsDialog = Id == 0;
		public void Show(FragmentManager manager, string tag)
		{
			dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}
		public void Dismiss() => DismissInternal(false);
		/// <summary>
		/// In this stub this is the same as Dismiss, because removal here never checks whether
		/// state was saved; in AndroidX only this path allows state loss.
		/// </summary>
		public void DismissAllowingStateLoss() => DismissInternal(false);
		void DismissInternal(bool fromOnDismiss)
		{
			if (dismissed) return;
			dismissed = true;
			if (Dialog != null && !fromOnDismiss) { var d = Dialog; d.FragmentDismiss = null; d.Dismiss(); }
			viewDestroyed = true;
			if (Manager != null) Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
		}
		public virtual void OnCancel(IDialogInterface dialog) { }
		public virtual void OnDismiss(IDialogInterface dialog) { if (!viewDestroyed) DismissInternal(true); }
		internal override LayoutInflater GetLayoutInflater(Bundle savedInstanceState)
		{
			if (ShowsDialog && Dialog == null)
			{
				viewDestroyed = false; dismissed = false;
				Dialog = OnCreateDialog(savedInstanceState);
				Dialog.SetCancelable(Cancelable);
				var d = Dialog;
				d.FragmentCancel = () => OnCancel(d);
				d.FragmentDismiss = () => OnDismiss(d);
			}
			return base.GetLayoutInflater(savedInstanceState);
		}
		internal override void ViewReady(View view) { if (Dialog != null && view != null && view.Parent == null) Dialog.SetContentView(view); }
		public override void OnStart() { Dialog?.Show(); }
		public override void OnStop() { Dialog?.Hide(); }
		internal override void ViewDestroying()
		{
			if (Dialog == null) return;
			viewDestroyed = true;
			var d = Dialog; Dialog = null;
			d.FragmentDismiss = null; d.FragmentCancel = null;
			d.Dismiss();
		}
	}

	public class FragmentActivity : Activity
	{
		FragmentManager manager;
		public FragmentManager SupportFragmentManager => manager ??= new FragmentManager(() => this, null);
		internal override void Dispatch(int state) => SupportFragmentManager.MoveTo(state);
		public override void OnBackPressed()
		{
			if (SupportFragmentManager.BackStackEntryCount > 0) SupportFragmentManager.PopBackStackImmediate();
			else base.OnBackPressed();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Func<FragmentActivity> activity;
		internal readonly Fragment Parent;
		internal int State;
		readonly List<Fragment> added = new List<Fragment>(), active = new List<Fragment>();
		readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
		readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
		bool executing;
		internal FragmentManager(Func<FragmentActivity> activity, Fragment parent) { this.activity = activity; Parent = parent; State = parent?.State ?? 0; }
		internal FragmentActivity Activity => activity();
		public IList<Fragment> Fragments => added.ToList();
		public int BackStackEntryCount => backStack.Count;
		public event EventHandler BackStackChanged;
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
		public Fragment FindFragmentById(int id) =>
			added.LastOrDefault(f => f.Id == id) ?? active.LastOrDefault(f => f.Id == id);
		public Fragment FindFragmentByTag(string tag) =>
			tag == null ? null : added.LastOrDefault(f => f.Tag == tag) ?? active.LastOrDefault(f => f.Tag == tag);
		// A pop waits in the same queue as committed transactions, so it runs in the order it was asked for.
		public void PopBackStack() => Enqueue(new FragmentTransaction(this) { IsPop = true });
		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			return Pop();
		}
		bool Pop()
		{
			if (backStack.Count == 0) return false;
			var tx = backStack[^1];
			backStack.RemoveAt(backStack.Count - 1);
			tx.Reverse();
			BackStackChanged?.Invoke(this, EventArgs.Empty);
			return true;
		}
		public bool ExecutePendingTransactions()
		{
			if (executing) return false;
			bool any = false;
			executing = true;
			try
			{
				while (true)
				{
					FragmentTransaction next;
					lock (pending) { if (pending.Count == 0) break; next = pending[0]; pending.RemoveAt(0); }
					Run(next); any = true;
				}
			}
			finally { executing = false; }
			return any;
		}
		internal void Enqueue(FragmentTransaction tx)
		{
			lock (pending) pending.Add(tx);
			new Handler().Post(() => ExecutePendingTransactions());
		}
		internal void Run(FragmentTransaction tx)
		{
			if (tx.IsPop) { Pop(); return; }
			tx.Execute();
			if (tx.ToBackStack) { backStack.Add(tx); BackStackChanged?.Invoke(this, EventArgs.Empty); }
		}

		internal void Add(Fragment f)
		{
			if (added.Contains(f)) throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
			if (f.Manager != null && f.Manager != this) throw new Java.Lang.IllegalStateException("Fragment already active in another manager: " + f);
			f.Manager = this; f.Added = true; f.IsRemoving = false;
			added.Add(f);
			if (!active.Contains(f)) active.Add(f);
			if (!f.IsDetached) Move(f, State);
		}
		internal void Remove(Fragment f, bool keep)
		{
			added.Remove(f); f.Added = false; f.IsRemoving = true;
			if (keep) Move(f, Math.Min(State, 1));
			else { Move(f, 0); active.Remove(f); f.Manager = null; }
		}
		internal void Detach(Fragment f) { if (f.IsDetached) return; f.IsDetached = true; added.Remove(f); f.Added = false; Move(f, Math.Min(State, 1)); }
		internal void Attach(Fragment f)
		{
			if (!f.IsDetached) return;
			f.IsDetached = false; f.Added = true;
			if (!added.Contains(f)) added.Add(f);
			Move(f, State);
		}

		// The host (activity or parent fragment) reached a state: 0 gone, 1 created, 2 view created, 3 started, 4 resumed.
		internal void MoveTo(int state)
		{
			bool up = state >= State;
			State = state;
			if (state >= 2) ExecutePendingTransactions();
			foreach (var f in (up ? active : active.AsEnumerable().Reverse()).ToList())
				Move(f, f.Added && !f.IsDetached ? state : Math.Min(state, 1));
		}

		void Move(Fragment f, int target)
		{
			target = Math.Min(target, State);
			while (f.State < target)
			{
				switch (f.State)
				{
					case 0:
						f.OnAttach(Activity);
						// Every lifecycle callback in this stub gets a null savedInstanceState,
						// and OnSaveInstanceState is never called, whereas AndroidX passes the
						// saved Bundle when a fragment is recreated.
						f.OnCreate(null);
						break;
					case 1:
						var inflater = f.GetLayoutInflater(null);
						ViewGroup container = null;
						if (f.Id != 0)
						{
							var host = Parent == null ? Activity.Window.DecorView : Parent.View;
							container = host?.FindViewById(f.Id) as ViewGroup ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{f.Id:x} ({Android.Content.Res.Resources.NameOf(f.Id)}) for fragment {f}");
						}
						var view = f.OnCreateView(inflater, container, null);
						if (view != null)
						{
							f.View = view;
							if (container != null && view.Parent == null) container.AddView(view);
							f.OnViewCreated(view, null);
						}
						f.ViewReady(view);
						f.OnActivityCreated(null);
						break;
					case 2: f.OnStart(); break;
					case 3: f.OnResume(); break;
				}
				f.State++;
				f.ChildManagerIfAny?.MoveTo(f.State);
			}
			while (f.State > target)
			{
				f.ChildManagerIfAny?.MoveTo(f.State - 1);
				switch (f.State)
				{
					case 4: f.OnPause(); break;
					case 3: f.OnStop(); break;
					case 2:
						f.OnDestroyView();
						f.ViewDestroying();
						if (f.View?.Parent is ViewGroup parent) parent.RemoveView(f.View);
						f.View = null;
						break;
					case 1:
						f.OnDestroy();
						f.OnDetach();
						break;
				}
				f.State--;
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		enum Op { Add, Remove, Replace, Detach, Attach }
		readonly FragmentManager manager;
		readonly List<(Op op, Fragment f, List<Fragment> replaced)> ops = new List<(Op, Fragment, List<Fragment>)>();
		internal bool ToBackStack, IsPop;
		bool committed;
		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }
		FragmentTransaction Do(Op op, Fragment f) { ops.Add((op, f, null)); return this; }
		FragmentTransaction DoAdd(Op op, int containerViewId, Fragment f, string tag)
		{
			if (f.Tag != null && tag != null && f.Tag != tag) throw new Java.Lang.IllegalStateException($"Can't change tag of fragment {f}: was {f.Tag} now {tag}");
			if (tag != null) f.Tag = tag;
			f.Id = containerViewId;
			return Do(op, f);
		}
		public FragmentTransaction Add(Fragment fragment, string tag) => DoAdd(Op.Add, 0, fragment, tag);
		public FragmentTransaction Add(int containerViewId, Fragment fragment) => DoAdd(Op.Add, containerViewId, fragment, null);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => DoAdd(Op.Add, containerViewId, fragment, tag);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => DoAdd(Op.Replace, containerViewId, fragment, null);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => DoAdd(Op.Replace, containerViewId, fragment, tag);
		public FragmentTransaction Remove(Fragment fragment) => Do(Op.Remove, fragment);
		public FragmentTransaction Detach(Fragment fragment) => Do(Op.Detach, fragment);
		public FragmentTransaction Attach(Fragment fragment) => Do(Op.Attach, fragment);
		/// <summary>
		/// The name is ignored in this stub, while AndroidX keeps it on the back stack entry for
		/// lookup and named pops.
		/// </summary>
		public FragmentTransaction AddToBackStack(string name) { ToBackStack = true; return this; }
		/// <summary>
		/// This stub always returns 0 and never checks for saved state, unlike AndroidX, which
		/// returns the back stack entry id (or a negative number when the transaction is not on the
		/// back stack) and throws when called after the host saved its state.
		/// </summary>
		public int Commit() { Seal(); manager.Enqueue(this); return 0; }
		public int CommitAllowingStateLoss() => Commit();
		public void CommitNow() { Seal(); if (ToBackStack) throw new Java.Lang.IllegalStateException("This transaction is already being added to the back stack"); manager.Run(this); }
		public void CommitNowAllowingStateLoss() => CommitNow();
		void Seal() { if (committed) throw new Java.Lang.IllegalStateException("commit already called"); committed = true; }

		internal void Execute()
		{
			for (int i = 0; i < ops.Count; i++)
			{
				var (op, f, _) = ops[i];
				switch (op)
				{
					case Op.Add: manager.Add(f); break;
					case Op.Replace:
						var replaced = manager.Fragments.Where(x => x.Id == f.Id && x != f).ToList();
						ops[i] = (op, f, replaced);
						foreach (var r in replaced) manager.Remove(r, ToBackStack);
						manager.Add(f);
						break;
					case Op.Remove: manager.Remove(f, ToBackStack); break;
					case Op.Detach: manager.Detach(f); break;
					case Op.Attach: manager.Attach(f); break;
				}
			}
		}
		internal void Reverse()
		{
			foreach (var (op, f, replaced) in Enumerable.Reverse(ops))
				switch (op)
				{
					case Op.Add: manager.Remove(f, false); break;
					case Op.Replace: manager.Remove(f, false); replaced?.ForEach(manager.Add); break;
					case Op.Remove: manager.Add(f); break;
					case Op.Detach: manager.Attach(f); break;
					case Op.Attach: manager.Detach(f); break;
				}
		}
	}

	public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
	{
		readonly FragmentManager manager; FragmentTransaction tx;
		public FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
		public abstract Fragment GetItem(int position);
		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var f = GetItem(position);
			(tx ??= manager.BeginTransaction()).Add(container.Id, f);
			return f;
		}
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) => (tx ??= manager.BeginTransaction()).Remove((Fragment)obj);
		public override bool IsViewFromObject(View view, Java.Lang.Object obj) => ((Fragment)obj).View == view;
		public override void FinishUpdate(ViewGroup container) { if (tx != null) { var t = tx; tx = null; t.CommitNowAllowingStateLoss(); } }
	}
}
