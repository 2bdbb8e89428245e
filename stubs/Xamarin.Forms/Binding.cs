// Stand-in for Xamarin.Forms: bindings (path, mode, converter, string format, source) and their live expressions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class Binding
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        /// <summary>
        /// No setter here checks whether the binding is already in use; in Xamarin.Forms, changing
        /// a binding that has been applied throws InvalidOperationException.
        /// </summary>
        public string Path { get; set; }
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One binding applied to one target property: follows the source's property changes and, in two-way modes, writes back.
    internal sealed class BindingExpression
    {
        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        readonly HashSet<string> names = new HashSet<string>();
        object leaf;
        PropertyInfo leafProperty;
        bool writing;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public bool PushesBack => Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource;

        public void Apply(bool contextChanged)
        {
            if (contextChanged && binding.Source != null)
                return;
            Detach();
            var value = binding.Source ?? target.BindingContext;
            if (value == null)
                return;
            var path = (binding.Path ?? ".").Trim();
            if (path != "." && path.Length > 0)
            {
                // Paths split only on dots, and properties that take index parameters are skipped,
                // so a step such as Items[0] is not found; Xamarin.Forms paths accept indexers.
                var parts = path.Split('.');
                for (var i = 0; i < parts.Length; i++)
                {
                    if (value == null)
                        return;
                    var name = parts[i].Trim();
                    names.Add(name);
                    if (value is INotifyPropertyChanged source)
                    {
                        source.PropertyChanged += SourceChanged;
                        watched.Add(source);
                    }
                    var info = value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                    if (info == null)
                    {
                        Console.Error.WriteLine($"Binding: '{name}' property not found on '{value.GetType().FullName}', target property: '{target.GetType().FullName}.{property.PropertyName}'");
                        return;
                    }
                    leaf = value;
                    leafProperty = info;
                    value = info.GetValue(value);
                }
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                PushBack();
                return;
            }
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null)
                value = string.Format(binding.StringFormat, value);
            if (value == null && property.ReturnType.IsValueType)
                value = property.DefaultValue;
            if (!ValueConverter.TryConvert(ref value, property.ReturnType))
                return;
            target.SetValueCore(property, value, ValueSource.Binding);
        }

        public void PushBack()
        {
            if (!PushesBack || leafProperty == null || !leafProperty.CanWrite || writing)
                return;
            var value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!ValueConverter.TryConvert(ref value, leafProperty.PropertyType))
                return;
            writing = true;
            try
            {
                leafProperty.SetValue(leaf, value);
            }
            finally
            {
                writing = false;
            }
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!writing && Mode != BindingMode.OneWayToSource && (string.IsNullOrEmpty(e.PropertyName) || names.Contains(e.PropertyName)))
                Apply(false);
        }

        public void Detach()
        {
            foreach (var source in watched)
                source.PropertyChanged -= SourceChanged;
            watched.Clear();
            leaf = null;
            leafProperty = null;
        }
    }
}
