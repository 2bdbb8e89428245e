// Stand-in for Xamarin.Forms: the element tree (parents, logical children, names, effects) and resources with styles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        internal readonly List<Element> LogicalChildren = new List<Element>();

        /// <summary>
        /// Parent is changed only through AddLogical and RemoveLogical in this stub, whereas
        /// Xamarin.Forms gives Element.Parent a public setter.
        /// </summary>
        public Element Parent { get; private set; }

        public IList<Effect> Effects { get; } = new List<Effect>();

        internal void AddLogical(Element child)
        {
            if (child == null)
                return;
            child.Parent?.RemoveLogical(child);
            child.Parent = this;
            LogicalChildren.Add(child);
            SetInheritedBindingContext(child, BindingContext);
            child.OnParentSet();
        }

        internal void RemoveLogical(Element child)
        {
            if (child != null && LogicalChildren.Remove(child) && child.Parent == this)
                child.Parent = null;
        }

        protected virtual void OnParentSet()
        {
        }

        // The propertyChanged of a bindable property holding a child element.
        internal static void ChildChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Element)bindable).RemoveLogical((Element)oldValue);
            ((Element)bindable).AddLogical((Element)newValue);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }
    }

    // A collection whose items become logical children of its owner.
    internal sealed class ElementCollection<T> : Collection<T>
    {
        readonly Element owner;
        readonly Action<T> added;

        public ElementCollection(Element owner, Action<T> added = null)
        {
            this.owner = owner;
            this.added = added;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AddLogical(item as Element);
            added?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.RemoveLogical(this[index] as Element);
            base.SetItem(index, item);
            owner.AddLogical(item as Element);
        }

        protected override void RemoveItem(int index)
        {
            owner.RemoveLogical(this[index] as Element);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                owner.RemoveLogical(item as Element);
            base.ClearItems();
        }
    }

    public class Effect
    {
        internal Effect()
        {
        }
    }

    // No platform effect is resolved on the text screen.
    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters)
                target.SetValueCore(setter.Property, setter.Value, ValueSource.Style);
        }
    }

    public sealed class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        /// <summary>
        /// The indexer is read-only in this stub; in Xamarin.Forms it also has a setter that adds
        /// or replaces the value under the key.
        /// </summary>
        public object this[string key] =>
            TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");

        public void Add(string key, object value) => values.Add(key, value);

        public void Add(Style implicitStyle) => values.Add(implicitStyle.TargetType.FullName, implicitStyle);

        public bool TryGetValue(string key, out object value)
        {
            if (values.TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value))
                    return true;
            return false;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class NameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.Create("NameScope", typeof(NameScope), typeof(NameScope));

        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            names[name] = scopedElement;
        }

        public static NameScope GetNameScope(BindableObject bindable) => (NameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, NameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
