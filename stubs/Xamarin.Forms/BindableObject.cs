// Stand-in for Xamarin.Forms: bindable objects and bindable properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// This stub has no OneTime mode, unlike the BindingMode of Xamarin.Forms.
    /// </summary>
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);

        BindableProperty(string propertyName, Type returnType, object defaultValue, BindingMode defaultBindingMode)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate Changed { get; private set; }
        internal CoerceValueDelegate Coerce { get; private set; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null,
            CoerceValueDelegate coerceValue = null)
        {
            return new BindableProperty(propertyName, returnType, defaultValue, defaultBindingMode) { Changed = propertyChanged, Coerce = coerceValue };
        }
    }

    internal enum ValueSource
    {
        Local,
        Binding,
        Style,
        Inherited
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public ValueSource Source;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
            propertyChanged: (b, o, n) =>
            {
                foreach (var binding in b.bindings.Values.ToList())
                    binding.Apply(true);
                b.OnBindingContextChanged();
            });

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property) => slots.TryGetValue(property, out var slot) ? slot.Value : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            if (bindings.TryGetValue(property, out var binding) && !binding.PushesBack)
                RemoveBinding(property);
            SetValueCore(property, value, ValueSource.Local);
        }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            if (!ValueConverter.TryConvert(ref value, property.ReturnType))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.Coerce != null)
                value = property.Coerce(this, value);
            slots.TryGetValue(property, out var slot);
            if (slot != null && (source == ValueSource.Style || source == ValueSource.Inherited)
                && (slot.Source == ValueSource.Local || slot.Source == ValueSource.Binding))
                return;
            var old = slot != null ? slot.Value : property.DefaultValue;
            slots[property] = new Slot { Value = value, Source = source };
            if (Equals(old, value))
                return;
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, value);
            if (source != ValueSource.Binding && bindings.TryGetValue(property, out var binding))
                binding.PushBack();
        }

        public void SetBinding(BindableProperty targetProperty, Binding binding)
        {
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(binding, this, targetProperty);
            bindings[targetProperty] = expression;
            expression.Apply(false);
        }

        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
        {
            SetBinding(targetProperty, new Binding(path, mode));
        }

        void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var binding))
            {
                binding.Detach();
                bindings.Remove(property);
            }
        }

        internal bool HasBinding(BindableProperty property) => bindings.ContainsKey(property);

        internal static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable.SetValueCore(BindingContextProperty, value, ValueSource.Inherited);
        }

        /// <summary>
        /// This stub's method is empty and BindableObject here has no BindingContextChanged event;
        /// in Xamarin.Forms the same method raises that event.
        /// </summary>
        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    // Conversions done when a value reaches a property of another type (binding results, SetValue with numbers of another type).
    internal static class ValueConverter
    {
        public static bool TryConvert(ref object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return !type.IsValueType || target != type;
            if (type.IsInstanceOfType(value))
                return true;
            try
            {
                if (value is string text && TypeConverter.Of(target) is TypeConverter converter)
                {
                    value = converter.ConvertFromInvariantString(text);
                    return true;
                }
                var source = value;
                var op = target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(source.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(source));
                if (op != null)
                {
                    value = op.Invoke(null, new[] { value });
                    return true;
                }
                if (target == typeof(string))
                {
                    value = value.ToString();
                    return true;
                }
                if (target.IsEnum && value is string name)
                {
                    value = Enum.Parse(target, name);
                    return true;
                }
                if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
                {
                    value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is TargetInvocationException)
            {
            }
            return false;
        }
    }
}
