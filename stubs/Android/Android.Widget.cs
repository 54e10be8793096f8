// Stand-in for Mono.Android's Android.Widget: widgets keep their state (text, checked, selection, adapter) and raise events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		/// <summary>
		/// Positions no children in this stub, unlike Android's FrameLayout, which lays each child
		/// out within its own bounds; the RelativeLayout, LinearLayout and AdapterView here are
		/// just as empty.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}
	public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context c) : base(c) { } public HorizontalScrollView(Context c, IAttributeSet a) : base(c, a) { } }
	public class ScrollView : FrameLayout { public ScrollView(Context c) : base(c) { } public ScrollView(Context c, IAttributeSet a) : base(c, a) { } }
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context c) : base(c) { }
		public RelativeLayout(Context c, IAttributeSet a) : base(c, a) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		// As Android's generateLayoutParams: a child gets this layout's kind of layout params.
		public override void AddView(View child) { if (child.LayoutParameters != null && child.LayoutParameters is not LayoutParams) child.LayoutParameters = new LayoutParams(child.LayoutParameters.Width, child.LayoutParameters.Height); base.AddView(child); }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = attrs.Attr("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal; }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public Orientation Orientation { get; set; }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
	}

	public class TextView : View
	{
		string text = "";
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs.Attr("text") != null) text = attrs.Text("text");
			Hint = attrs.Text("hint");
			ImeOptions = attrs.Attr("imeOptions")?.Split('|')[0] switch { "actionGo" => ImeAction.Go, "actionSearch" => ImeAction.Search, "actionSend" => ImeAction.Send, "actionNext" => ImeAction.Next, "actionDone" => ImeAction.Done, _ => ImeAction.Unspecified };
		}
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public virtual string Text
		{
			get => text;
			set
			{
				var old = text; text = value ?? "";
				OnTextSet();
				TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), 0, old.Length, text.Length));
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}
		internal virtual void OnTextSet() { }
		internal Java.Lang.ICharSequence Formatted;
		public string Hint { get; set; }
		public ImeAction ImeOptions { get; set; }
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public Typeface Typeface { get; private set; }
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;
		public void SetText(int resid) => Text = Context.GetString(resid);
		public void SetText(Java.Lang.ICharSequence text, BufferType type) { Text = text?.ToString(); Formatted = text; }
		public void SetTextColor(Color color) => CurrentTextColor = color;
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
		public int Length() => text.Length;
		/// <summary>
		/// Only an EditText can have a selection in this stub, whereas in Android any TextView
		/// whose text carries a selection, such as a selectable one, can report it.
		/// </summary>
		public bool HasSelection => this is EditText e && e.SelectionStart != e.SelectionEnd;
		// The keyboard's action key (done, go, …) as Android delivers it: no key event.
		public void OnEditorAction(ImeAction actionCode)
		{
			var e = new EditorActionEventArgs(false, actionCode, null);
			EditorAction?.Invoke(this, e);
		}
		internal override bool OnKeyEvent(KeyEvent e)
		{
			if (e.KeyCode != Keycode.Enter || EditorAction == null) return false;
			var a = new EditorActionEventArgs(false, ImeAction.Unspecified, e);
			EditorAction(this, a);
			return a.Handled;
		}
		public override string ToString() => Text;
		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; } public ImeAction ActionId { get; } public KeyEvent Event { get; }
		}
		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
	}
	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }
		// As in Android, new text puts the cursor at its start.
		internal override void OnTextSet() => SelectionStart = SelectionEnd = 0;
		public void SetSelection(int index) => SetSelection(index, index);
		public void SetSelection(int start, int stop)
		{
			if (start < 0 || stop > Text.Length || start > stop) throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {stop}) ends beyond length {Text.Length}");
			SelectionStart = start; SelectionEnd = stop;
		}
	}
	public class AutoCompleteTextView : EditText
	{
		public AutoCompleteTextView(Context context) : base(context) { }
		public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public IListAdapter Adapter { get; set; }
		public int Threshold { get; set; } = 2;
		// Typing filters the adapter as Android does (the filter's results arrive on the main thread).
		internal override void OnTextSet() { base.OnTextSet(); if (Text.Length >= Threshold && Adapter is IFilterable f) f.Filter?.InvokeFilter(Text); }
	}
	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
	}
	public class CompoundButton : Button
	{
		bool isChecked;
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { isChecked = attrs.Attr("checked") == "true"; }
		public bool Checked
		{
			get => isChecked;
			set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
		}
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public void Toggle() => Checked = !Checked;
		public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }
		public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
	}
	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var src = attrs.Attr("src") ?? attrs.Attr("srcCompat");
			if (src != null) Drawable = new Drawable(Content.Res.Resources.IdOfReference(src));
		}
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public Drawable Drawable { get; private set; }
		public Matrix ImageMatrix { get; set; } = new Matrix();
		ScaleType scaleType = ScaleType.FitCenter;
		public ScaleType GetScaleType() => scaleType;
		public void SetScaleType(ScaleType type) => scaleType = type;
		public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public virtual void SetImageResource(int resId) => Drawable = new Drawable(resId);
		public virtual void SetImageURI(Android.Net.Uri uri) => SetImageBitmap(uri == null ? null : BitmapFactory.DecodeFile(ContentResolver.FilePath(uri), null));
		/// <summary>
		/// Only MATRIX and FIT_CENTER exist in this stub, unlike Android's ScaleType, which also
		/// has FIT_XY, FIT_START, FIT_END, CENTER, CENTER_CROP and CENTER_INSIDE.
		/// </summary>
		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name; ScaleType(string name) { this.name = name; }
			public static ScaleType Matrix { get; } = new ScaleType("MATRIX");
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
			public override string ToString() => name;
		}
	}
	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (int.TryParse(attrs.Attr("max"), out var max)) Max = max;
			Indeterminate = attrs.Attr("indeterminate") == "true" || attrs.Attr("style")?.Contains("Horizontal") != true;
		}
		/// <summary>
		/// Progress is stored just as given here, while Android's ProgressBar keeps it between its
		/// minimum and Max.
		/// </summary>
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
		public bool Indeterminate { get; set; }
	}

	public class Toast : Java.Lang.Object
	{
		// Stand-in addition: the last toast shown (for the host's screen).
		public static Toast Last { get; private set; }
		public string Text { get; }
		Toast(string text) { Text = text; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
		/// <summary>
		/// Only records the toast as Last and prints its text to the console; nothing is drawn, and
		/// the context and duration given to MakeText are ignored, unlike Android, which shows the
		/// toast on screen for that length.
		/// </summary>
		public void Show() { Last = this; Console.WriteLine("[toast] " + Text); }
	}
	public enum ToastLength { Short = 0, Long = 1 }

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}
	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
	}
	public class ArrayAdapter : BaseAdapter
	{
		internal readonly List<object> Items;
		readonly Context context; readonly int resource;
		/// <summary>
		/// The items are copied into a new list, so later changes to the caller's list never reach
		/// this adapter, unlike Android's ArrayAdapter, which keeps and shows the very list it is
		/// given.
		/// </summary>
		public ArrayAdapter(Context context, int resource, System.Collections.IList objects) { this.context = context; this.resource = resource; Items = objects.Cast<object>().ToList(); }
		public override int Count => Items.Count;
		public override Java.Lang.Object GetItem(int position) => Items[position] as Java.Lang.Object ?? new Java.Lang.String(Items[position]?.ToString());
		public override long GetItemId(int position) => position;
		public override View GetView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, resource);
		View Bind(int position, View convertView, ViewGroup parent, int layout)
		{
			var view = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
			var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
			text.Text = Items[position]?.ToString();
			return view;
		}
	}
	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects.ToList()) { }
		public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects.ToList()) { }
		public new T GetItem(int position) => (T)Items[position];
	}
	public interface IFilterable { Filter Filter { get; } }
	public abstract class Filter : Java.Lang.Object
	{
		protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
		protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);
		// Android filters on a worker thread and publishes on the main thread.
		public void InvokeFilter(string constraint)
		{
			var c = constraint == null ? null : new Java.Lang.String(constraint);
			System.Threading.Tasks.Task.Run(() => { var r = PerformFiltering(c); new Handler().Post(() => PublishResults(c, r)); });
		}
		public class FilterResults : Java.Lang.Object
		{
			public int Count { get; set; }
			public Java.Lang.Object Values { get; set; }
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		IAdapter adapter; int selected = -1, notified = -1; bool checkPosted;
		public AdapterView(Context context) : base(context) { }
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
		public IAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter is BaseAdapter old) old.Changed -= DataChanged;
				adapter = value;
				if (adapter is BaseAdapter b) b.Changed += DataChanged;
				selected = adapter != null && adapter.Count > 0 ? 0 : -1;
				notified = -1;
				PostSelectionCheck();
			}
		}
		void DataChanged() { if (selected >= adapter.Count) selected = adapter.Count - 1; if (selected < 0 && adapter.Count > 0) selected = 0; PostSelectionCheck(); }
		public int SelectedItemPosition => selected;
		public int Count => adapter?.Count ?? 0;
		public Java.Lang.Object SelectedItem => selected >= 0 ? adapter.GetItem(selected) : null;
		/// <summary>
		/// Builds a fresh view from the adapter on each call, unlike Android, which returns the
		/// child view already shown for the selection.
		/// </summary>
		public View SelectedView => selected >= 0 ? adapter.GetView(selected, null, this) : null;
		public void SetSelection(int position) { if (position >= 0 && position < Count) { selected = position; PostSelectionCheck(); } }
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		// Like Android, the listener hears about a new selection on the next layout pass (also for the first one).
		void PostSelectionCheck()
		{
			if (checkPosted) return;
			checkPosted = true;
			Post(() =>
			{
				checkPosted = false;
				if (selected == notified) return;
				notified = selected;
				// The event's view is always null in this stub; Android passes the view shown for
				// the selected item.
				if (selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, selected, adapter.GetItemId(selected)));
			});
		}
		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
		}
	}
	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs.Attr("entries") is string entries)
				Adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, context.Resources.GetStringArray(Content.Res.Resources.IdOfReference(entries)));
		}
	}

	public class NumberPicker : LinearLayout
	{
		int value;
		// Like Android's, the picker holds its input field as its first child.
		public NumberPicker(Context context) : base(context) { AddView(new EditText(context)); }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { AddView(new EditText(context)); }
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public bool WrapSelectorWheel { get; set; } = true;
		/// <summary>
		/// WrapSelectorWheel is never read here: Value always clamps into MinValue..MaxValue,
		/// whereas Android's NumberPicker wraps an out-of-range value around when the wheel wraps;
		/// setting MinValue or MaxValue also leaves Value as it is here, while Android pulls it
		/// into the new range.
		/// </summary>
		public int Value { get => value; set => this.value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue)); }
		IFormatter formatter;
		public void SetFormatter(IFormatter formatter) => this.formatter = formatter;
		public string DisplayedValue => formatter?.Format(value) ?? value.ToString();
		public event EventHandler<ValueChangeEventArgs> ValueChanged;
		// Stand-in addition: the user scrolls the wheel to a value (a change from code raises no event, as in Android).
		public void PickValue(int newValue)
		{
			int old = value; Value = newValue;
			if (old != value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, value));
		}
		public interface IFormatter { string Format(int value); }
		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal) { Picker = picker; OldVal = oldVal; NewVal = newVal; }
			public NumberPicker Picker { get; } public int OldVal { get; } public int NewVal { get; }
		}
	}
	public class DatePicker : FrameLayout
	{
		// The spinner-mode wheels (year, month 1-12, day) that the user turns.
		readonly NumberPicker year, month, day;
		public DatePicker(Context context) : this(context, null) { }
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			NumberPicker Wheel(int id, int min, int max) { var w = new NumberPicker(context) { Id = id, MinValue = min, MaxValue = max }; AddView(w); return w; }
			year = Wheel(Android.Resource.Id.Year, 1900, 2100); month = Wheel(Android.Resource.Id.Month, 1, 12); day = Wheel(Android.Resource.Id.Day, 1, 31);
			DateTime = DateTime.Today;
		}
		public DateTime DateTime
		{
			get => new DateTime(year.Value, month.Value, Math.Min(day.Value, DateTime.DaysInMonth(year.Value, month.Value)));
			set { year.Value = value.Year; month.Value = value.Month; day.Value = value.Day; }
		}
		public int Year => DateTime.Year;
		public int Month => DateTime.Month - 1;
		public int DayOfMonth => DateTime.Day;
		public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, month + 1, dayOfMonth);
	}

	public class SearchView : LinearLayout
	{
		string query = ""; bool iconified = true;
		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { QueryHint = attrs.Text("queryHint"); }
		public string Query => query;
		public string QueryHint { get; set; }
		public bool Iconified
		{
			get => iconified;
			set
			{
				if (value == iconified) return;
				if (value) { var e = new CloseEventArgs(false); Close?.Invoke(this, e); if (e.Handled) return; SetQuery("", false); }
				iconified = value;
			}
		}
		internal void SetIconifiedQuietly(bool value) => iconified = value;
		public void SetQuery(string query, bool submit)
		{
			var changed = query != this.query;
			this.query = query ?? "";
			if (changed) QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, this.query));
			if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, this.query));
		}
		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
		public event EventHandler<CloseEventArgs> Close;
		public class QueryTextChangeEventArgs : EventArgs { public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; } public bool Handled { get; set; } public string NewText { get; } }
		public class QueryTextSubmitEventArgs : EventArgs { public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; } public bool Handled { get; set; } public string Query { get; } }
		public class CloseEventArgs : EventArgs { public CloseEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
	}
}

namespace Java.Lang
{
	/// <summary>
	/// Derives straight from System.Exception in this stub, so a catch of
	/// Java.Lang.RuntimeException or Java.Lang.Throwable misses it, unlike Mono.Android, where it
	/// derives from RuntimeException.
	/// </summary>
	public class IndexOutOfBoundsException : System.Exception { public IndexOutOfBoundsException(string message) : base(message) { } }
}
