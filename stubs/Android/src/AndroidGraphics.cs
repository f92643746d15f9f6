// Stand-in for Mono.Android's Android.Graphics: colours with their real values, and bitmaps, paints,
// paths and canvases that keep their settings. Nothing is rasterised: there is no screen.
using System;
using System.Threading.Tasks;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            _argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public static Color Transparent => new Color(0);

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public override string ToString() => $"#{(uint)_argb:X8}";
    }

    public class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The drawable resource it was decoded from, or 0.</summary>
        public int ResourceId { get; private set; }

        /// <summary>The encoded image it was decoded from, or null.</summary>
        public byte[] Data { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        internal static Bitmap FromResource(int id) => new Bitmap(0, 0) { ResourceId = id };

        internal static Bitmap FromData(byte[] data) => new Bitmap(0, 0) { Data = data };

        public sealed class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.FromResource(id);

        public static Task<Bitmap> DecodeResourceAsync(Android.Content.Res.Resources res, int id) => Task.FromResult(DecodeResource(res, id));

        /// <summary>
        /// The bytes are copied but never decoded, so any non-empty input yields a 0 by 0 bitmap.
        /// Android returns null for data it cannot decode.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0)
            {
                return null;
            }

            var copy = new byte[length];
            Array.Copy(data, offset, copy, 0, length);
            return Bitmap.FromData(copy);
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        public Align TextAlign { get; set; }

        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke,
        }

        public enum Align
        {
            Left,
            Center,
            Right,
        }
    }

    public class Path : Java.Lang.Object
    {
        /// <summary>
        /// This adds nothing, so the path stays empty, whereas Android adds the circle's contour.
        /// </summary>
        public void AddCircle(float x, float y, float radius, Direction dir)
        {
        }

        public enum Direction
        {
            Cw,
            Ccw,
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }

    public class Canvas : Java.Lang.Object
    {
        int _saveCount = 1;

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public int Save() => _saveCount++;

        /// <summary>
        /// Extra restores stop at a count of 1, whereas Android throws IllegalStateException on a
        /// restore with nothing saved.
        /// </summary>
        public void Restore() => _saveCount = Math.Max(1, _saveCount - 1);

        /// <summary>
        /// This always returns true, where Android returns whether the resulting clip is non-empty.
        /// </summary>
        public bool ClipPath(Path path) => true;

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }

    public class PaintDrawable : Drawable
    {
        public PaintDrawable(int color)
        {
            Color = new Color(color);
        }

        public Color Color { get; }

        public float CornerRadius { get; private set; }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}
