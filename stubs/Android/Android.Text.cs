// Stand-in for Mono.Android's Android.Text: spanned text keeps its characters and spans; static layouts measure lines plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Graphics;

namespace Android.Text
{
	[Flags] public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17, InclusiveInclusive = 18 }
	public abstract class SpannedText : Java.Lang.Object, Java.Lang.ICharSequence
	{
		internal readonly StringBuilder Chars = new StringBuilder();
		public readonly List<(Java.Lang.Object span, int start, int end)> Spans = new List<(Java.Lang.Object, int, int)>();
		public int Length() => Chars.Length;
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > Chars.Length || start > end) throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {Chars.Length}");
			Spans.Add((what, start, end));
		}
		public override string ToString() => Chars.ToString();
		public IEnumerator<char> GetEnumerator() => ToString().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
	public class SpannableString : SpannedText { public SpannableString(string source) { Chars.Append(source); } }
	public class SpannableStringBuilder : SpannedText
	{
		public SpannableStringBuilder() { }
		public SpannableStringBuilder Append(string text) { Chars.Append(text); return this; }
		public SpannableStringBuilder Append(Java.Lang.ICharSequence text)
		{
			int at = Chars.Length;
			Chars.Append(text?.ToString());
			if (text is SpannedText s) Spans.AddRange(s.Spans.Select(x => (x.span, x.start + at, x.end + at)));
			return this;
		}
	}
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public Java.Lang.ICharSequence Text { get; } public int Start { get; } public int BeforeCount { get; } public int AfterCount { get; }
	}
	public class AfterTextChangedEventArgs : EventArgs { }

	public class TextPaint : Paint { }
	public static class TextUtils
	{
		public sealed class TruncateAt : Java.Lang.Object { TruncateAt() { } public static TruncateAt End { get; } = new TruncateAt(); }
	}
	public class Layout : Java.Lang.Object
	{
		public sealed class Alignment : Java.Lang.Object { Alignment() { } public static Alignment AlignNormal { get; } = new Alignment(); public static Alignment AlignCenter { get; } = new Alignment(); }
		internal readonly List<string> Lines = new List<string>();
		internal float LineHeight;
		public int Height => (int)Math.Ceiling(Lines.Count * LineHeight);
		/// <summary>
		/// Draws nothing in this stub, unlike Android, which paints the laid-out lines on the
		/// canvas.
		/// </summary>
		public void Draw(Canvas canvas) { }
	}
	// Lines are broken at spaces where a character (about half the text size wide) would pass the width; at most maxLines.
	public class StaticLayout : Layout
	{
		StaticLayout(string text, TextPaint paint, int width, float spacingMult, float spacingAdd, TextUtils.TruncateAt ellipsize, int maxLines)
		{
			LineHeight = paint.TextSize * 1.2f * spacingMult + spacingAdd;
			int perLine = Math.Max(1, (int)(width / Math.Max(1, paint.TextSize * 0.5f)));
			foreach (var paragraph in (text ?? "").Split('\n'))
			{
				var line = "";
				foreach (var word in paragraph.Split(' '))
				{
					if (line.Length > 0 && line.Length + 1 + word.Length > perLine) { Lines.Add(line); line = word; }
					else line = line.Length == 0 ? word : line + " " + word;
				}
				Lines.Add(line);
			}
			if (Lines.Count > maxLines) { Lines.RemoveRange(maxLines, Lines.Count - maxLines); if (ellipsize != null) Lines[maxLines - 1] += "…"; }
		}
		public StaticLayout(string source, int bufstart, int bufend, TextPaint paint, int outerwidth, Alignment align, float spacingmult, float spacingadd, bool includepad, TextUtils.TruncateAt ellipsize, int ellipsizedWidth)
			: this(source?.Substring(bufstart, bufend - bufstart), paint, outerwidth, spacingmult, spacingadd, ellipsize, int.MaxValue) { }
		public StaticLayout(Java.Lang.ICharSequence source, int bufstart, int bufend, TextPaint paint, int outerwidth, Alignment align, float spacingmult, float spacingadd, bool includepad, TextUtils.TruncateAt ellipsize, int ellipsizedWidth)
			: this(source?.ToString(), bufstart, bufend, paint, outerwidth, align, spacingmult, spacingadd, includepad, ellipsize, ellipsizedWidth) { }
		public sealed class Builder : Java.Lang.Object
		{
			string text; TextPaint paint; int width, maxLines = int.MaxValue; TextUtils.TruncateAt ellipsize;
			public static Builder Obtain(string source, int start, int end, TextPaint paint, int width) => new Builder { text = source?.Substring(start, end - start), paint = paint, width = width };
			public static Builder Obtain(Java.Lang.ICharSequence source, int start, int end, TextPaint paint, int width) => Obtain(source?.ToString(), start, end, paint, width);
			/// <summary>
			/// The alignment is dropped in this stub, unlike Android, where the builder's alignment
			/// decides where each line is placed.
			/// </summary>
			public Builder SetAlignment(Alignment alignment) => this;
			public Builder SetEllipsize(TextUtils.TruncateAt ellipsize) { this.ellipsize = ellipsize; return this; }
			public Builder SetMaxLines(int maxLines) { this.maxLines = maxLines; return this; }
			public StaticLayout Build() => new StaticLayout(text, paint, width, 1, 0, ellipsize, maxLines);
		}
	}
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Color color) { ForegroundColor = color; } public Color ForegroundColor { get; } }
	public class StyleSpan : Java.Lang.Object { public StyleSpan(TypefaceStyle style) { Style = style; } public TypefaceStyle Style { get; } }
}
