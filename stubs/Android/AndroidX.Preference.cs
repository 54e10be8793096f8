// Stand-in for AndroidX.Preference: the preference tree is read from Resources/xml/<name>.xml; values go through the
// fragment's data store; tapping a preference (PerformClick) opens what Android opens (list or text dialogs, switches).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Preference
{
	public abstract class PreferenceDataStore : Java.Lang.Object
	{
		public virtual bool GetBoolean(string key, bool defValue) => defValue;
		public virtual float GetFloat(string key, float defValue) => defValue;
		public virtual int GetInt(string key, int defValue) => defValue;
		public virtual long GetLong(string key, long defValue) => defValue;
		public virtual string GetString(string key, string defValue) => defValue;
		public virtual ICollection<string> GetStringSet(string key, ICollection<string> defValues) => defValues;
		public virtual void PutBoolean(string key, bool value) => throw new NotSupportedException("Not implemented on this data store");
		public virtual void PutFloat(string key, float value) => throw new NotSupportedException("Not implemented on this data store");
		public virtual void PutInt(string key, int value) => throw new NotSupportedException("Not implemented on this data store");
		public virtual void PutLong(string key, long value) => throw new NotSupportedException("Not implemented on this data store");
		public virtual void PutString(string key, string value) => throw new NotSupportedException("Not implemented on this data store");
		public virtual void PutStringSet(string key, ICollection<string> values) => throw new NotSupportedException("Not implemented on this data store");
	}
	public class PreferenceManager : Java.Lang.Object
	{
		internal PreferenceManager(Context context) { Context = context; }
		internal Context Context;
		public PreferenceDataStore PreferenceDataStore { get; set; }
	}

	public class Preference : Java.Lang.Object
	{
		internal PreferenceManager Manager; internal string DefaultValue;
		public Preference(Context context) { Context = context; }
		public Preference(Context context, Android.Util.IAttributeSet attrs) : this(context)
		{
			Key = attrs.Attr("key"); Title = attrs.Text("title"); Summary = attrs.Text("summary"); DefaultValue = attrs.Attr("defaultValue");
			Visible = attrs.Attr("isPreferenceVisible") != "false"; Enabled = attrs.Attr("enabled") != "false"; Persistent = attrs.Attr("persistent") != "false";
			if (attrs.Attr("widgetLayout") is string w) WidgetLayoutResource = Android.Content.Res.Resources.IdOfReference(w);
		}
		public Context Context { get; }
		public string Key { get; set; }
		public string Title { get; set; }
		public virtual string Summary { get; set; }
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public bool Persistent { get; set; } = true;
		public int WidgetLayoutResource { get; set; }
		public void SetTitle(int titleResId) => Title = Context.GetString(titleResId);
		public PreferenceDataStore PreferenceDataStore => Manager?.PreferenceDataStore;
		/// <summary>
		/// Without a data store nothing is read or saved, so values stay at the XML default.
		/// AndroidX instead falls back to the app's default SharedPreferences.
		/// </summary>
		protected bool Persisting => Persistent && Key != null && PreferenceDataStore != null;
		public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
		public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
		// Stand-in addition: the user taps the preference's row.
		public void PerformClick()
		{
			if (!Enabled || !Visible) return;
			var e = new PreferenceClickEventArgs(false, this);
			PreferenceClick?.Invoke(this, e);
			if (!e.Handled) OnClick();
		}
		protected internal virtual void OnClick() { }
		internal virtual void LoadValue() { }
		public bool CallChangeListener(Java.Lang.Object newValue)
		{
			if (PreferenceChange == null) return true;
			var e = new PreferenceChangeEventArgs(true, this, newValue);
			PreferenceChange(this, e);
			return e.Handled;
		}
		public override string ToString() => Title;
		public class PreferenceClickEventArgs : EventArgs { public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; } public bool Handled { get; set; } public Preference Preference { get; } }
		public class PreferenceChangeEventArgs : EventArgs
		{
			public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
			public bool Handled { get; set; } public Preference Preference { get; } public Java.Lang.Object NewValue { get; }
		}
	}
	public class PreferenceGroup : Preference
	{
		readonly List<Preference> children = new List<Preference>();
		public PreferenceGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public int PreferenceCount => children.Count;
		public Preference GetPreference(int index) => children[index];
		public bool AddPreference(Preference preference) { children.Add(preference); preference.Manager = Manager; preference.LoadValue(); return true; }
		public Preference FindPreference(string key)
		{
			// Only children and their descendants are searched. Unlike AndroidX, a group whose own
			// key matches does not return itself, and a null key is not rejected.
			foreach (var p in children) { if (p.Key == key) return p; if (p is PreferenceGroup g && g.FindPreference(key) is Preference found) return found; }
			return null;
		}
	}
	public class PreferenceScreen : PreferenceGroup { public PreferenceScreen(Context c, Android.Util.IAttributeSet a) : base(c, a) { } }
	public class PreferenceCategory : PreferenceGroup { public PreferenceCategory(Context c, Android.Util.IAttributeSet a) : base(c, a) { } }
	public class EditTextPreference : Preference
	{
		public EditTextPreference(Context c, Android.Util.IAttributeSet a) : base(c, a) { }
		public string Text { get; set; }
		internal override void LoadValue() => Text = Persisting ? PreferenceDataStore.GetString(Key, DefaultValue) : DefaultValue;
		protected internal override void OnClick()
		{
			var edit = new EditText(Context) { Id = Android.Resource.Id.Edit, Text = Text ?? "" };
			new Android.App.AlertDialog.Builder(Context).SetTitle(Title).SetView(edit)
				.SetPositiveButton("OK", (s, e) => { if (!CallChangeListener(edit.Text)) return; Text = edit.Text; if (Persisting) PreferenceDataStore.PutString(Key, edit.Text); })
				.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null).Show();
		}
	}
	public class ListPreference : Preference
	{
		public ListPreference(Context c, Android.Util.IAttributeSet a) : base(c, a)
		{
			if (a.Attr("entries") is string e) Entries = c.Resources.GetStringArray(Android.Content.Res.Resources.IdOfReference(e));
			if (a.Attr("entryValues") is string v) EntryValues = c.Resources.GetStringArray(Android.Content.Res.Resources.IdOfReference(v));
		}
		public string[] Entries { get; private set; }
		public string[] EntryValues { get; private set; }
		public string Value { get; set; }
		public void SetEntries(string[] entries) => Entries = entries;
		internal override void LoadValue() => Value = Persisting ? PreferenceDataStore.GetString(Key, DefaultValue) : DefaultValue;
		protected internal override void OnClick()
		{
			// Missing entries or entryValues arrays are not checked here. AndroidX throws
			// IllegalStateException when the list dialog opens without both.
			new Android.App.AlertDialog.Builder(Context).SetTitle(Title)
				.SetSingleChoiceItems(Entries, Array.IndexOf(EntryValues ?? Array.Empty<string>(), Value), (s, e) =>
				{
					((Android.App.Dialog)s).Dismiss();
					var value = EntryValues[e.Which];
					if (!CallChangeListener(value)) return;
					Value = value;
					if (Persisting) PreferenceDataStore.PutString(Key, value);
				})
				.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null).Show();
		}
	}

	public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
	{
		PreferenceManager manager;
		public PreferenceManager PreferenceManager => manager ??= new PreferenceManager(Context);
		public PreferenceScreen PreferenceScreen { get; set; }
		public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);
		public override void OnCreate(Bundle savedInstanceState) => OnCreatePreferences(savedInstanceState, Arguments?.GetString("androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT"));
		// An app layout named preference_list_fragment replaces the library's (a plain vertical list), as in Android.
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			int layout = Android.Content.Res.Resources.IdOf("layout", "preference_list_fragment");
			return layout != 0 ? inflater.Inflate(layout, container, false) : new LinearLayout(Context) { Orientation = Orientation.Vertical };
		}
		public void SetPreferencesFromResource(int preferencesResId, string key)
		{
			var root = XDocument.Load(Android.Content.Res.Resources.FilePath(preferencesResId, "xml")).Root;
			var screen = (PreferenceScreen)Build(root);
			PreferenceScreen = key == null ? screen : screen.FindPreference(key) as PreferenceScreen ?? throw new Java.Lang.IllegalArgumentException($"Preference object with key {key} is not a PreferenceScreen");
		}
		Preference Build(XElement e)
		{
			var name = e.Name.LocalName.Substring(e.Name.LocalName.LastIndexOf('.') + 1);
			// Only the part after the last dot is used, so a package name never matters. An
			// element whose class is not found here becomes a plain Preference, where AndroidX's
			// inflater fails with an InflateException.
			var type = typeof(Preference).Assembly.GetType("AndroidX.Preference." + name) ?? typeof(Preference);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
			var p = (Preference)ctor.Invoke(new object[] { Context, new XmlAttributeSet(e) });
			p.Manager = PreferenceManager;
			p.LoadValue();
			if (p is PreferenceGroup g) foreach (var child in e.Elements()) g.AddPreference(Build(child));
			return p;
		}
		public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);
	}
}
