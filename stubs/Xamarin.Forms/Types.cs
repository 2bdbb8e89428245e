// Stand-in for Xamarin.Forms: value types (colours, thickness, layout options, fonts, keyboards, image sources) and enums.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool set;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            set = true;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => !set;

        /// <summary>
        /// Color.Default here is default(Color), with all four channels zero, unlike Xamarin.Forms,
        /// where each channel of Default reads -1.
        /// </summary>
        public static Color Default => default(Color);
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color AliceBlue = FromRgb(240, 248, 255);
        public static readonly Color Violet = FromRgb(238, 130, 238);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Crimson = FromRgb(220, 20, 60);
        public static readonly Color Green = FromRgb(0, 128, 0);

        static double Clamp(double v) => Math.Min(1, Math.Max(0, v));

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        /// <summary>
        /// FromRgb is private in this stub, unlike Xamarin.Forms, where it is public.
        /// </summary>
        static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromHex(string hex)
        {
            var h = hex.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
                h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
            if (h.Length == 6)
                h = "FF" + h;
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return Default;
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24));
        }

        /// <summary>
        /// ToHex is internal here and drops the alpha pair when the colour is opaque, so red gives
        /// #FF0000; in Xamarin.Forms it is public and always gives the #AARRGGBB form.
        /// </summary>
        internal string ToHex()
        {
            string X(double v) => ((int)Math.Round(v * 255)).ToString("X2");
            return "#" + (A < 1 ? X(A) : "") + X(R) + X(G) + X(B);
        }

        public bool Equals(Color other) => set == other.set && R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color c && Equals(c);

        public override int GetHashCode() => (R, G, B, A, set).GetHashCode();

        public static bool operator ==(Color a, Color b) => a.Equals(b);

        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    /// <summary>
    /// There is no Auto unit here, unlike Xamarin.Forms.
    /// </summary>
    public enum GridUnitType
    {
        Absolute,
        Star
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>
    /// Only Bold is defined here; Xamarin.Forms also has Italic = 2.
    /// </summary>
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1
    }

    [TypeConverter(typeof(FontTypeConverter))]
    public struct Font
    {
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }

        public static Font SystemFontOfSize(double size) => new Font { FontSize = size };

        public static Font SystemFontOfSize(double size, FontAttributes attributes) => new Font { FontSize = size, FontAttributes = attributes };
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        Keyboard(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Email { get; } = new Keyboard(nameof(Email));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
        public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));
        public static Keyboard Text { get; } = new Keyboard(nameof(Text));
    }

    public enum ReturnType
    {
        Default,
        Done,
        Go,
        Next
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    /// <summary>
    /// WordWrap is 0 here, and NoWrap and the head and middle truncations are missing; in
    /// Xamarin.Forms NoWrap is 0.
    /// </summary>
    public enum LineBreakMode
    {
        WordWrap,
        CharacterWrap,
        TailTruncation
    }

    [Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1
    }

    public enum Aspect
    {
        AspectFit,
        Fill
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Only None, PositionProportional and All exist here; Xamarin.Forms also has the X, Y, width,
    /// height and size proportional flags.
    /// </summary>
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        PositionProportional = 3,
        All = ~0
    }

    /// <summary>
    /// Up = 4 and Down = 8 are missing here, unlike Xamarin.Forms.
    /// </summary>
    [Flags]
    public enum SwipeDirection
    {
        Right = 1,
        Left = 2
    }

    // The screen is an Android device.
    public class OnPlatform<T>
    {
        public T Android { get; set; }
        public T iOS { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform.Android;
    }

    // Animations complete at once, so an easing is only named.
    public sealed class Easing
    {
        public static readonly Easing Linear = new Easing();
        public static readonly Easing CubicInOut = new Easing();
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };

        public static ImageSource FromResource(string resource)
        {
            var assembly = Assembly.GetCallingAssembly();
            return new StreamImageSource { Stream = () => assembly.GetManifestResourceStream(resource) };
        }

        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// CachingEnabled defaults to false and CacheValidity to zero here, unlike Xamarin.Forms,
        /// where they default to true and one day.
        /// </summary>
        public bool CachingEnabled { get; set; }
        public TimeSpan CacheValidity { get; set; }

        public override string ToString() => Uri?.ToString();
    }

    public sealed class StreamImageSource : ImageSource
    {
        /// <summary>
        /// Stream is an internal Func&lt;Stream&gt; here, unlike the public
        /// Func&lt;CancellationToken, Task&lt;Stream&gt;&gt; of Xamarin.Forms.
        /// </summary>
        internal Func<Stream> Stream { get; set; }

        internal long? Length { get; set; }

        public override string ToString() => Length == null ? "picture" : $"picture, {Length} bytes";
    }
}
