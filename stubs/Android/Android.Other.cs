// Stand-in for small parts of Mono.Android: Android.Animation, Android.Provider and the framework resources (Android.Resource).
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Animation
{
	public class Animator : Java.Lang.Object
	{
		public interface IAnimatorListener
		{
			void OnAnimationCancel(Animator animation); void OnAnimationEnd(Animator animation);
			void OnAnimationRepeat(Animator animation); void OnAnimationStart(Animator animation);
		}
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst(); int GetColumnIndex(string columnName); string GetString(int columnIndex);
	}
	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns; readonly System.Collections.Generic.IList<System.Collections.Generic.Dictionary<string, object>> rows; int position = -1;
		/// <summary>
		/// Android's MatrixCursor has no constructor that takes rows; rows are added one by one
		/// with AddRow. In this stub the rows arrive as dictionaries keyed by column name, and a
		/// row with no entry for a column reads as null.
		/// </summary>
		public MatrixCursor(string[] columns, System.Collections.Generic.IList<System.Collections.Generic.Dictionary<string, object>> rows) { this.columns = columns; this.rows = rows; }
		public bool MoveToFirst() { position = 0; return rows.Count > 0; }
		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
		public string GetString(int columnIndex) => rows[position].TryGetValue(columns[columnIndex], out var v) ? v?.ToString() : null;
	}
}

namespace Android.Provider
{
	public static class Settings { public const string ActionRequestScheduleExactAlarm = "android.settings.REQUEST_SCHEDULE_EXACT_ALARM"; }
	public static class OpenableColumns { public const string DisplayName = "_display_name", Size = "_size"; }
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
		public static class Images { public static class Media { public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media"); } }
	}
}

namespace Android
{
	public static class Manifest { public static class Permission { public const string PostNotifications = "android.permission.POST_NOTIFICATIONS"; } }
	// The framework's own resources (android.R), with the platform's numbers.
	public sealed class Resource
	{
		public sealed class Layout
		{
			public const int SimpleListItem1 = 0x01090003, SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009, SimpleDropDownItem1Line = 0x0109000a;
			// These layouts are a single TextView with id text1.
			internal static View Framework(Context context, int id) =>
				id is SimpleListItem1 or SimpleSpinnerItem or SimpleSpinnerDropDownItem or SimpleDropDownItem1Line ? new TextView(context) { Id = Resource.Id.Text1 } : null;
		}
		public sealed class Id { public const int Text1 = 0x01020014, Edit = 0x01020003; /* the date picker's wheels (stand-in numbers) */ public const int Year = 0x010203f0, Month = 0x010203f1, Day = 0x010203f2; }
		public sealed class Attribute { public const int SelectableItemBackground = 0x0101030e; }
	}
}
