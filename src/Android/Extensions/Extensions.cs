/*
 * Small extension helpers for Android code: showing or hiding views, clearing RecyclerView
 * decorations, resolving colours and converting between dp and px, detecting night mode, hiding or
 * showing the soft keyboard from a fragment, appending coloured spans, and reading content URIs.
 * The helpers share no state; each call works only on the object it extends and the arguments it
 * is given.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;
using Uri = Android.Net.Uri;

namespace Paprika.Android.Extensions
{
	public static class ViewExtensions
	{
		/// <summary>
		/// Hidden views are Gone, so they take no space.
		/// </summary>
		public static void SetVisible(this View view, bool visible)
		{
			view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		public static void RemoveItemDecorations(this RecyclerView recyclerView)
		{
			// Index 0 is removed on each pass because every removal shifts the remaining
			// decorations down; the loop stops at a count of 0 and does nothing when there are
			// none.
			while (recyclerView.ItemDecorationCount > 0)
			{
				recyclerView.RemoveItemDecorationAt(0);
			}
		}
	}

	public static class ContextExtensions
	{
		public static Color GetColorObj(this Context context, int colorResId)
		{
			// ContextCompat resolves the resource to a packed ARGB int, which Color then wraps.
			return new Color(ContextCompat.GetColor(context, colorResId));
		}

		/// <summary>
		/// 500 dp at density 2 gives 1000 px.
		/// </summary>
		public static int DpToPx(this Context context, int dp)
		{
			return (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);
		}

		public static int PxToDp(this Context context, int px)
		{
			// Divides by the density and rounds: 1000 px at density 2 gives 500 dp, and 3 px at
			// density 2 gives 1.5, which Math.Round's default to-even rounding turns into 2.
			return (int)Math.Round(px / context.Resources.DisplayMetrics.Density);
		}

		public static bool IsNightMode(this Context context)
		{
			// The mask keeps only the night bits, so the other flags in UiMode do not affect the
			// comparison.
			return (context.Resources.Configuration.UiMode & UiMode.NightMask) == UiMode.NightYes;
		}
	}

	public static class FragmentExtensions
	{
		public static void HideSoftKeyboard(this Fragment fragment)
		{
			// Falls back to the activity's focused view when the fragment has no view; if both are
			// null, the keyboard is left alone.
			var view = fragment.View ?? fragment.Activity?.CurrentFocus;
			var manager = fragment.Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
			if (view != null)
			{
				manager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
			}
		}

		public static void ShowSoftKeyboard(this Fragment fragment, View view)
		{
			// The view takes focus first so that the input method is shown for it.
			view.RequestFocus();
			var manager = fragment.Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
			manager?.ShowSoftInput(view, ShowFlags.Implicit);
		}
	}

	public static class SpannableExtensions
	{
		/// <summary>
		/// Appends text drawn in the given colour, and in bold when asked.
		/// </summary>
		public static SpannableStringBuilder Append(this SpannableStringBuilder builder, string text, Color color, bool bold = false)
		{
			// Start is taken before appending so the spans cover only the new text;
			// ExclusiveExclusive keeps text inserted later at either edge out of the span.
			var start = builder.Length();
			builder.Append(text);
			builder.SetSpan(new ForegroundColorSpan(color), start, builder.Length(), SpanTypes.ExclusiveExclusive);
			if (bold)
			{
				builder.SetSpan(new StyleSpan(TypefaceStyle.Bold), start, builder.Length(), SpanTypes.ExclusiveExclusive);
			}
			return builder;
		}
	}

	public static class UriExtensions
	{
		public static Stream OpenStream(this Uri uri, Context context)
		{
			return context.ContentResolver.OpenInputStream(uri);
		}

		/// <summary>
		/// The display name of a content URI, or the last path segment of any other URI.
		/// </summary>
		public static string GetFilename(this Uri uri, Context context)
		{
			// Only content URIs are queried; if the cursor is null or has no rows, the method
			// falls back to the last path segment.
			if (uri.Scheme == ContentResolver.SchemeContent)
			{
				using (var cursor = context.ContentResolver.Query(uri, new[] { OpenableColumns.DisplayName }, null, null, null))
				{
					if (cursor != null && cursor.MoveToFirst())
					{
						return cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName));
					}
				}
			}
			return uri.LastPathSegment;
		}
	}
}
