// Stand-in for Xamarin.Forms: type converters from the invariant strings of XAML attributes.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type)
        {
            ConverterType = type;
        }

        internal Type ConverterType { get; }
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);

        // The converter named by a [TypeConverter] on the type or one of its bases, else null.
        internal static TypeConverter Of(Type type) =>
            type.GetCustomAttribute<TypeConverterAttribute>() is TypeConverterAttribute a ? (TypeConverter)Activator.CreateInstance(a.ConverterType) : null;

        internal static double Number(string s) => double.Parse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);

        internal static object Named(Type type, string name, string value)
        {
            var n = name.Trim();
            n = n.StartsWith(type.Name + ".") ? n.Substring(type.Name.Length + 1) : n;
            var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var member = (MemberInfo)type.GetField(n, flags) ?? type.GetProperty(n, flags);
            if (member is FieldInfo f && f.FieldType == type)
                return f.GetValue(null);
            if (member is PropertyInfo p && p.PropertyType == type)
                return p.GetValue(null);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {type}");
        }
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value.Trim().StartsWith("#") ? Color.FromHex(value) : Named(typeof(Color), value, value);
    }

    public sealed class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = value.Split(',').Select(Number).ToArray();
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Thickness)}");
            }
        }
    }

    public sealed class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => Named(typeof(LayoutOptions), value, value);
    }

    public sealed class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim();
            if (v.EndsWith("*"))
                return new GridLength(v.Length == 1 ? 1 : Number(v.TrimEnd('*')), GridUnitType.Star);
            // Any text not ending in * is parsed as a number in this stub, so "Auto" makes
            // double.Parse throw, while the Xamarin.Forms converter turns it into GridLength.Auto.
            return new GridLength(Number(v));
        }
    }

    public sealed class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = value.Split(',').Select(Number).ToArray();
            if (n.Length != 4)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Rectangle)}");
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public sealed class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => Named(typeof(Keyboard), value, value);
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => string.IsNullOrWhiteSpace(value) ? null : (ImageSource)value.Trim();
    }

    public sealed class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (FontAttributes)Enum.Parse(typeof(FontAttributes), value);
    }

    public sealed class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (TextAlignment)Enum.Parse(typeof(TextAlignment), value.Trim());
    }

    public sealed class FontTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var size = 14d;
            var attributes = FontAttributes.None;
            foreach (var part in value.Split(',').Select(p => p.Trim()))
            {
                // Every part that is not a number must be a FontAttributes name, or Enum.Parse
                // throws; the Xamarin.Forms converter also accepts a named size such as Large and
                // a font family name here.
                if (double.TryParse(part, NumberStyles.Number, CultureInfo.InvariantCulture, out var n))
                    size = n;
                else
                    attributes |= (FontAttributes)Enum.Parse(typeof(FontAttributes), part);
            }
            return Font.SystemFontOfSize(size, attributes);
        }
    }
}
