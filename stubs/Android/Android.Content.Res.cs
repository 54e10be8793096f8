// Stand-in for Mono.Android's Android.Content.Res: values are read from the Android resource files copied beside the
// assembly (Resources/values/*.xml, lower-cased file names); ids come from the generated class Paprika.Android.Resource.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Shared = new Resources();
		static readonly Dictionary<string, string> classNames = new Dictionary<string, string>
			{ ["string"] = "String", ["bool"] = "Boolean", ["attr"] = "Attribute", ["dimen"] = "Dimension" };
		static Dictionary<string, Dictionary<string, int>> ids;
		static Dictionary<int, (string type, string name)> names;
		static Dictionary<(string type, string name), XElement> values;
		static readonly object gate = new object();

		public static string Folder
		{
			get
			{
				var dir = Path.GetDirectoryName(typeof(Resources).Assembly.Location);
				return Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "Resources");
			}
		}

		internal static string PackageName
		{
			get
			{
				var manifest = Path.Combine(Path.GetDirectoryName(Folder), "AndroidManifest.xml");
				var pkg = File.Exists(manifest) ? (string)XDocument.Load(manifest).Root.Attribute("package") : null;
				return pkg ?? typeof(Resources).Assembly.GetName().Name.ToLowerInvariant();
			}
		}

		static void Load()
		{
			lock (gate)
			{
				if (ids != null) return;
				var i = new Dictionary<string, Dictionary<string, int>>();
				var n = new Dictionary<int, (string, string)>();
				var asm = typeof(Resources).Assembly;
				var generated = asm.GetType("Paprika.Android.Resource") ?? asm.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.Namespace != "Android" && !t.IsNested);
				foreach (var nested in generated?.GetNestedTypes() ?? Type.EmptyTypes)
				{
					var map = i[nested.Name] = new Dictionary<string, int>();
					foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						var id = (int)f.GetValue(null);
						map[f.Name] = id;
						if (nested.Name != "Styleable") n.TryAdd(id, (nested.Name, f.Name));
					}
				}
				var v = new Dictionary<(string, string), XElement>();
				var valuesDir = Path.Combine(Folder, "values");
				if (Directory.Exists(valuesDir))
					foreach (var file in Directory.GetFiles(valuesDir, "*.xml"))
						foreach (var e in XDocument.Load(file).Root.Elements())
						{
							var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName.Replace("string-array", "array").Replace("integer-array", "array");
							var name = (string)e.Attribute("name");
							if (type != null && name != null) v[(type, name)] = e;
						}
				names = n; values = v; ids = i;
			}
		}

		static string ClassName(string type) => classNames.TryGetValue(type, out var c) ? c : char.ToUpperInvariant(type[0]) + type.Substring(1);
		static string TypeName(string className) => classNames.FirstOrDefault(kv => kv.Value == className).Key ?? className.ToLowerInvariant();

		// Stand-in helpers for the inflaters: id of a name, name of an id.
		internal static int IdOf(string type, string name)
		{
			Load();
			if (!ids.TryGetValue(ClassName(type), out var map)) return 0;
			if (map.TryGetValue(name, out var id)) return id;
			var key = map.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase) || string.Equals(k.Replace('_', '.'), name, StringComparison.OrdinalIgnoreCase));
			return key != null ? map[key] : 0;
		}
		internal static string NameOf(int id) { Load(); return names.TryGetValue(id, out var e) ? e.name : null; }
		internal static string TypeOf(int id) { Load(); return names.TryGetValue(id, out var e) ? TypeName(e.type) : null; }
		// "@string/x", "@android:string/x", "@+id/x" → id; anything else → 0.
		internal static int IdOfReference(string reference)
		{
			var m = Regex.Match(reference ?? "", @"^[@?]\+?(?:android:)?([a-z]+)/(.+)$");
			return m.Success ? IdOf(m.Groups[1].Value, m.Groups[2].Value) : 0;
		}
		internal static string FilePath(int id, string folder)
		{
			var name = NameOf(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return Path.Combine(Folder, folder, name.ToLowerInvariant() + ".xml");
		}

		XElement Value(int id, string type)
		{
			Load();
			if (names.TryGetValue(id, out var e) && values.TryGetValue((TypeName(e.type), e.name), out var x)) return x;
			if (e.name != null && values.TryGetValue((type, e.name), out x)) return x;
			throw new NotFoundException($"{type} resource ID #0x{id:x}");
		}
		// Text of a resource value or a literal from a layout: references are followed, Android escapes undone.
		internal static string Text(string raw)
		{
			if (raw == null) return null;
			var id = raw.StartsWith("@") ? IdOfReference(raw) : 0;
			if (id != 0) { var type = TypeOf(id); return Text(Shared.Value(id, type).Value); }
			if (raw.Length >= 2 && raw.StartsWith("\"") && raw.EndsWith("\"")) raw = raw.Substring(1, raw.Length - 2);
			else raw = Regex.Replace(raw.Trim(), @"\s+", " ");
			return Regex.Replace(raw, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Groups[1].Value switch
			{
				"n" => "\n", "t" => "\t", var u when u.Length == 5 => ((char)Convert.ToInt32(u.Substring(1), 16)).ToString(), var c => c
			});
		}
		// Java's String.format as Android strings use it (%s, %d, %1$s, %%).
		internal static string FormatJava(string format, object[] args)
		{
			int next = 0;
			return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*\d*(?:\.\d+)?)([sdfx%])", m =>
			{
				if (m.Groups[3].Value == "%") return "%";
				var arg = args[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++];
				return m.Groups[3].Value == "f" && m.Groups[2].Value.Contains('.') ? Convert.ToDouble(arg?.ToString(), CultureInfo.InvariantCulture).ToString("F" + m.Groups[2].Value.Split('.')[1]) : arg?.ToString();
			});
		}

		/// <summary>
		/// defPackage is ignored and only the app's own generated ids are searched, unlike Android,
		/// which looks the name up in the package it is given.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			Load();
			return ids.TryGetValue(ClassName(defType), out var map) && map.TryGetValue(name, out var id) ? id : 0;
		}
		public string GetString(int id) => Text(Value(id, "string").Value);
		public string GetString(int id, params Java.Lang.Object[] formatArgs) => FormatJava(GetString(id), formatArgs);
		public string[] GetStringArray(int id) => Value(id, "array").Elements("item").Select(e => Text(e.Value)).ToArray();
		public bool GetBoolean(int id) => bool.Parse(Text(Value(id, "bool").Value).Trim());
		public int GetColor(int id) => Android.Graphics.Color.ParseColor(Text(Value(id, "color").Value).Trim()).ToArgb();
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
		public class Theme : Java.Lang.Object
		{
			internal static readonly Theme Default = new Theme();
			/// <summary>
			/// This always reports success and hands back the attribute id itself as the resource,
			/// unlike Android, which resolves the attribute through the theme and returns false
			/// when the theme does not set it.
			/// </summary>
			public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs) { outValue.ResourceId = resid; return true; }
		}
	}

	public class Configuration : Java.Lang.Object
	{
		/// <summary>
		/// The mode is fixed with the NightNo bit set, unlike Android, where it follows the
		/// device's current configuration.
		/// </summary>
		public Android.Content.Res.UiMode UiMode { get; set; } = (UiMode)0x11;
	}
	[Flags] public enum UiMode { NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }
}
