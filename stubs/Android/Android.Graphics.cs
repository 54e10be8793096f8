// Stand-in for Mono.Android's Android.Graphics: bitmaps are real, decoded, scaled, rotated, cropped and encoded by SkiaSharp.
using System;
using System.Globalization;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Sk;
		internal Bitmap(SKBitmap sk) { Sk = sk; }
		public int Width => Sk.Width;
		public int Height => Sk.Height;
		public void Recycle() { Sk?.Dispose(); Sk = null; }
		protected override void Dispose(bool disposing) => Recycle();

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using var image = SKImage.FromBitmap(Sk);
			using var data = image.Encode(format.Format, quality);
			if (data == null) return false;
			data.SaveTo(stream);
			return true;
		}
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth == src.Width && dstHeight == src.Height) return src;
			return new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType), filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : SKSamplingOptions.Default));
		}
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => CreateBitmap(source, x, y, width, height, null, false);
		// The region (x, y, width, height) of the source, drawn through the matrix; the result is the bounding box of the mapped region.
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
				throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
			var matrix = m?.Sk ?? SKMatrix.Identity;
			if (x == 0 && y == 0 && width == source.Width && height == source.Height && matrix.IsIdentity) return source;
			var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
			var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Sk.ColorType, source.Sk.AlphaType);
			using (var canvas = new SKCanvas(result))
			using (var image = SKImage.FromBitmap(source.Sk))
			{
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(in matrix);
				canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default);
			}
			return new Bitmap(result);
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat Format;
			CompressFormat(SKEncodedImageFormat format) { Format = format; }
			/// <summary>
			/// Only Jpeg is offered, while Android also has the Png and Webp formats.
			/// </summary>
			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(new MemoryStream(data, offset, length), null);
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName)) return null;
			using var stream = File.OpenRead(pathName);
			return Decode(stream, opts);
		}
		static Bitmap Decode(Stream stream, Options opts)
		{
			using var codec = SKCodec.Create(stream);
			if (codec == null) { if (opts != null) opts.OutWidth = opts.OutHeight = -1; return null; }
			if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
			if (opts?.InJustDecodeBounds == true) return null;
			var bitmap = SKBitmap.Decode(codec);
			return bitmap == null ? null : new Bitmap(bitmap);
		}
	}

	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix Sk = SKMatrix.Identity;
		public Matrix() { }
		public Matrix(Matrix src) { Sk = src?.Sk ?? SKMatrix.Identity; }
		public void Set(Matrix src) => Sk = src?.Sk ?? SKMatrix.Identity;
		public bool PostRotate(float degrees) { Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostScale(float sx, float sy, float px, float py) { Sk = Sk.PostConcat(SKMatrix.CreateScale(sx, sy, px, py)); return true; }
		public bool PostTranslate(float dx, float dy) { Sk = Sk.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
		public void GetValues(float[] values) => Array.Copy(Sk.Values, values, 9);
		public void SetValues(float[] values) => Sk = new SKMatrix(values);
	}

	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff); }
		public int ToArgb() => argb;
		public static Color Black => new Color(0, 0, 0);
		/// <summary>
		/// This accepts only hex digits, with or without the '#', and it also accepts the 3- and
		/// 4-digit short forms. Android's parseColor requires the leading '#', accepts color names
		/// such as "red", and rejects the short forms with "Unknown color".
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			var hex = colorString?.Trim().TrimStart('#') ?? "";
			if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(System.Linq.Enumerable.Select(hex, c => new string(c, 2)));
			if (hex.Length == 6) hex = "ff" + hex;
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) throw new Java.Lang.IllegalArgumentException("Unknown color");
			return new Color(unchecked((int)v));
		}
		public override string ToString() => "#" + ((uint)argb).ToString("X8");
	}
}

namespace Android.Graphics
{
	// Nothing is drawn here (no screen), so a canvas only keeps its save count.
	public class Canvas : Java.Lang.Object
	{
		int saves;
		public int Save() => ++saves;
		/// <summary>
		/// Restoring more often than saving only lets the count go negative, unlike Android, which
		/// throws on such an underflow.
		/// </summary>
		public void Restore() => saves--;
		public void Translate(float dx, float dy) { }
		public bool ClipRect(float left, float top, float right, float bottom) => true;
	}
	public class Paint : Java.Lang.Object
	{
		public bool AntiAlias { get; set; }
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12;
		public Typeface Typeface { get; private set; }
		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
	}
	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) => Set(left, top, right, bottom);
		public int Left { get; set; } public int Top { get; set; } public int Right { get; set; } public int Bottom { get; set; }
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}
	public class RectF : Java.Lang.Object
	{
		public float Left { get; set; } public float Top { get; set; } public float Right { get; set; } public float Bottom { get; set; }
	}
	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
	public class Typeface : Java.Lang.Object
	{
		Typeface(TypefaceStyle style) { Style = style; }
		public TypefaceStyle Style { get; }
		public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
		/// <summary>
		/// The family argument is ignored and only the style is kept, unlike Android, which derives
		/// the new typeface from the given family.
		/// </summary>
		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(style);
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Drawable() { }
		internal Drawable(int resourceId) { ResourceId = resourceId; }
		// Stand-in addition: the resource the drawable came from (0 when made in code).
		public int ResourceId { get; }
		public Rect Bounds { get; set; } = new Rect();
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
		public virtual void Draw(Canvas canvas) { }
		public override string ToString() => ResourceId != 0 ? Android.Content.Res.Resources.NameOf(ResourceId) ?? "drawable" : GetType().Name;
	}
	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap.Width;
		public override int IntrinsicHeight => Bitmap.Height;
	}
}
