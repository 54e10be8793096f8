// Stand-in for the Java.* bindings of Mono.Android (no Java VM here): plain .NET objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
	public interface ICharSequence : IEnumerable<char> { int Length(); }
	public interface IIterable : IEnumerable { }
	public class Object : IDisposable
	{
		public bool IsDisposed { get; private set; }
		public void Dispose() { Dispose(true); IsDisposed = true; }
		protected virtual void Dispose(bool disposing) { }
		public static implicit operator Object(string s) => s == null ? null : new String(s);
	}
	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value ?? ""; }
		public int Length() => value.Length;
		public override string ToString() => value;
		public override bool Equals(object o) => o is String s && s.value == value;
		public override int GetHashCode() => value.GetHashCode();
		public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
	/// <summary>
	/// This runs the .NET garbage collector, while Mono.Android's JavaSystem.Gc asks the Java VM to
	/// collect.
	/// </summary>
	public static class JavaSystem { public static void Gc() => GC.Collect(); }
	public static class IIterableExtensions
	{
		public static IEnumerable<T> ToEnumerable<T>(this IIterable source) => source.Cast<object>().Select(o => o is T t ? t : (T)(object)o?.ToString());
	}
}

namespace Java.Util
{
	public class ArrayList : Java.Lang.Object, Java.Lang.IIterable
	{
		readonly List<object> items;
		public ArrayList(ICollection collection) { items = collection.Cast<object>().ToList(); }
		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public static File CreateTempFile(string prefix, string suffix, File directory)
		{
			var dir = directory?.Path ?? System.IO.Path.GetTempPath();
			System.IO.Directory.CreateDirectory(dir);
			string path;
			// Unlike java.io.File.createTempFile, which throws IllegalArgumentException for a
			// prefix shorter than three characters, this stub accepts any prefix.
			do path = System.IO.Path.Combine(dir, prefix + Random.Shared.NextInt64(1_000_000_000L, long.MaxValue) + (suffix ?? ".tmp"));
			while (System.IO.File.Exists(path));
			System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
			return new File(path);
		}
		public override string ToString() => Path;
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute { }
}
