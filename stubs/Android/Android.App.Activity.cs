// Stand-in for Mono.Android's Android.App activities and dialogs: the start program drives the lifecycle; open dialogs are
// listed so it can show them and press their buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; } public bool MainLauncher { get; set; } public LaunchMode LaunchMode { get; set; } public bool Exported { get; set; }
		public string Theme { get; set; } public ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Activity : ContextWrapper
	{
		public Activity() { Window = new Window(this); }
		public Intent Intent { get; set; }
		public Window Window { get; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		// Stand-in addition: a request for a result (a picture, a file …) that the host answers with DeliverResult.
		public Intent PendingRequest { get; private set; }
		int pendingCode; Action<int, Result, Intent> pendingTarget;

		public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
		public void SetContentView(View view) { var decor = (ViewGroup)Window.DecorView; decor.RemoveAllViews(); decor.AddView(view); }
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		public View CurrentFocus => Window.DecorView.FindFocus();
		/// <summary>
		/// Here Finish only marks the activity and logs. On Android the system then pauses, stops
		/// and destroys a finishing activity, which in this stub happens only when the host calls
		/// the Perform methods.
		/// </summary>
		public void Finish() { IsFinishing = true; Console.WriteLine($"[activity] {GetType().Name} finished"); }
		public virtual void OnBackPressed() => Finish();
		internal void RequestResult(Intent intent, int requestCode, Action<int, Result, Intent> target)
		{
			PendingRequest = intent; pendingCode = requestCode; pendingTarget = target;
			Console.WriteLine("[waiting for result] " + intent);
		}
		public void DeliverResult(Result resultCode, Intent data)
		{
			var target = pendingTarget; PendingRequest = null; pendingTarget = null;
			target?.Invoke(pendingCode, resultCode, data);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }

		// Stand-in addition: the host's lifecycle calls, in Android's order.
		public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); Dispatch(1); }
		public void PerformStart() { OnStart(); Dispatch(3); }
		public void PerformResume() { OnResume(); Dispatch(4); }
		public void PerformPause() { Dispatch(3); OnPause(); }
		public void PerformStop() { Dispatch(2); OnStop(); }
		public void PerformDestroy() { Dispatch(0); OnDestroy(); IsDestroyed = true; }
		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		public Bundle PerformSaveInstanceState() { var b = new Bundle(); OnSaveInstanceState(b); return b; }
		internal virtual void Dispatch(int state) { }
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		static readonly List<Dialog> open = new List<Dialog>();
		// Stand-in addition: the dialogs on screen, the last one on top.
		public static IReadOnlyList<Dialog> Open { get { lock (open) return open.ToList(); } }
		bool created, cancelable = true;
		IDialogInterfaceOnCancelListener cancelListener; IDialogInterfaceOnDismissListener dismissListener;
		internal Action FragmentCancel, FragmentDismiss;
		public Dialog(Context context) : this(context, 0) { }
		public Dialog(Context context, int themeResId) { Context = context; Window = new Window(context); }
		public Context Context { get; }
		public Window Window { get; }
		public bool IsShowing { get; private set; }
		public string Title { get; private set; }
		public View ContentView => ((ViewGroup)Window.DecorView).GetChildAt(0);
		public event EventHandler CancelEvent, DismissEvent, ShowEvent;
		public void SetContentView(View view) { var decor = (ViewGroup)Window.DecorView; decor.RemoveAllViews(); decor.AddView(view); }
		public virtual void SetTitle(string title) => Title = title;
		public void SetCancelable(bool flag) => cancelable = flag;
		/// <summary>
		/// Ignored here. On Android, with this set, a touch outside the dialog window cancels the
		/// dialog.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual void Show()
		{
			if (IsShowing) return;
			if (!created) { created = true; OnCreate(null); }
			IsShowing = true;
			lock (open) open.Add(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}
		public void Hide() { IsShowing = false; lock (open) open.Remove(this); }
		public virtual void Dismiss()
		{
			bool was; lock (open) was = open.Remove(this);
			if (!was && !IsShowing) return;
			IsShowing = false;
			DismissEvent?.Invoke(this, EventArgs.Empty);
			dismissListener?.OnDismiss(this);
			FragmentDismiss?.Invoke();
		}
		public void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			cancelListener?.OnCancel(this);
			FragmentCancel?.Invoke();
			Dismiss();
		}
		public virtual void OnBackPressed() { if (cancelable) Cancel(); }
	}

	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
		public AlertDialog(Context context) : base(context)
		{
			foreach (var which in new[] { -1, -2, -3 }) buttons[which] = new Button(context) { Visibility = ViewStates.Gone };
		}
		public string Message { get; private set; }
		public View View { get; private set; }
		public string[] Items { get; internal set; }
		public bool[] CheckedItems { get; internal set; }
		public int CheckedItem { get; internal set; } = -1;
		internal Action<int> ItemClicked;
		internal bool SingleChoice;
		internal Action<int, bool> MultiChoiceClicked;
		/// <summary>
		/// This stub returns a hidden button for -1, -2 and -3 even before Create or Show. On
		/// Android GetButton gives null until the dialog has been created, and for a button that
		/// was never set.
		/// </summary>
		public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;
		public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener) => SetButton(whichButton, text, listener == null ? null : (s, e) => listener.OnClick(this, e.Which));
		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var b = buttons[whichButton];
			b.Text = text; b.Visibility = ViewStates.Visible;
			b.DefaultClick = () => { handler?.Invoke(this, new DialogClickEventArgs(whichButton)); Dismiss(); };
		}
		public void SetMessage(string message) => Message = message;
		public void SetView(View view) { View = view; SetContentView(view); }
		// Stand-in addition: the user taps item `which` of the dialog's list.
		public void PerformItemClick(int which)
		{
			if (CheckedItems != null) { CheckedItems[which] = !CheckedItems[which]; MultiChoiceClicked?.Invoke(which, CheckedItems[which]); return; }
			if (SingleChoice) { CheckedItem = which; ItemClicked?.Invoke(which); return; }
			ItemClicked?.Invoke(which);
			Dismiss();
		}

		public class Builder : AlertDialogBuilder<Builder, AlertDialog>
		{
			public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
		}
	}

	// The builder both AlertDialog kinds share: it keeps what it is given and applies it on Create.
	public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object where TBuilder : AlertDialogBuilder<TBuilder, TDialog> where TDialog : AlertDialog
	{
		readonly Func<Context, TDialog> make;
		readonly List<Action<TDialog>> steps = new List<Action<TDialog>>();
		protected AlertDialogBuilder(Context context, Func<Context, TDialog> make) { Context = context; this.make = make; }
		public Context Context { get; }
		TBuilder Step(Action<TDialog> step) { steps.Add(step); return (TBuilder)this; }
		static EventHandler<DialogClickEventArgs> Wrap(IDialogInterfaceOnClickListener l) => l == null ? null : (s, e) => l.OnClick((IDialogInterface)s, e.Which);
		string S(int id) => Context.GetString(id);
		public TBuilder SetTitle(string title) => Step(d => d.SetTitle(title));
		public TBuilder SetTitle(int titleId) => SetTitle(S(titleId));
		public TBuilder SetMessage(string message) => Step(d => d.SetMessage(message));
		public TBuilder SetMessage(int messageId) => SetMessage(S(messageId));
		public TBuilder SetView(View view) => Step(d => d.SetView(view));
		public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-1, text, handler));
		public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
		public TBuilder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Wrap(listener));
		public TBuilder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => SetPositiveButton(S(textId), Wrap(listener));
		public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-2, text, handler));
		public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
		public TBuilder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Wrap(listener));
		public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-3, text, handler));
		public TBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(S(textId), handler);
		public TBuilder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, Wrap(listener));
		public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) =>
			Step(d => { d.Items = items; d.ItemClicked = w => handler?.Invoke(d, new DialogClickEventArgs(w)); });
		public TBuilder SetItems(string[] items, IDialogInterfaceOnClickListener listener) => SetItems(items, Wrap(listener));
		public TBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) =>
			Step(d => { d.Items = items; d.SingleChoice = true; d.CheckedItem = checkedItem; d.ItemClicked = w => handler?.Invoke(d, new DialogClickEventArgs(w)); });
		public TBuilder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) =>
			Step(d => { d.Items = items; d.CheckedItems = checkedItems ?? new bool[items.Length]; d.MultiChoiceClicked = (w, c) => handler?.Invoke(d, new DialogMultiChoiceClickEventArgs(w, c)); });
		public TDialog Create() { var d = make(Context); steps.ForEach(s => s(d)); return d; }
		public TDialog Show() { var d = Create(); d.Show(); return d; }
	}

	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }
	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public bool Indeterminate { get; set; }
		public int Progress { get; set; }
		public ProgressDialogStyle Style { get; private set; }
		public void SetProgressStyle(ProgressDialogStyle style) => Style = style;
		/// <summary>
		/// Both number-format setters ignore their argument here. On Android they change how the
		/// horizontal progress text is shown.
		/// </summary>
		public void SetProgressNumberFormat(string format) { }
		public void SetProgressPercentFormat(Java.Text.NumberFormat format) { }
		public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, false, false);
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) => Show(context, title, message, indeterminate, false);
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var d = new ProgressDialog(context) { Indeterminate = indeterminate };
			d.SetTitle(title); d.SetMessage(message); d.SetCancelable(cancelable);
			d.Show();
			return d;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		public interface IOnDateSetListener { void OnDateSet(DatePicker view, int year, int month, int dayOfMonth); }
		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
		{
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, month, dayOfMonth);
			SetView(DatePicker);
			SetButton(-1, "OK", (s, e) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
			// The button texts are fixed English strings here, whereas Android takes localized OK
			// and Cancel labels from its own resources.
			SetButton(-2, "Cancel", (s, e) => Cancel());
		}
		public DatePicker DatePicker { get; }
	}
}

namespace Android.Content
{
	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
	public interface IDialogInterface { void Cancel(); void Dismiss(); }
	public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
	public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
	public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
	public class DialogClickEventArgs : EventArgs { public DialogClickEventArgs(int which) { Which = which; } public int Which { get; } }
	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
		public int Which { get; } public bool IsChecked { get; }
	}
}

namespace Java.Text
{
	public class NumberFormat : Java.Lang.Object { }
}
