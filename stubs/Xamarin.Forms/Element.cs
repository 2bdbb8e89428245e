// Stand-in for Xamarin.Forms: the element tree (parents, logical children, names, effects) and resources with styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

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

        public Element Parent { get; set; }

        public IList<Effect> Effects { get; } = new List<Effect>();

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is INameScope scope)
                    return scope.FindByName(name);
            return null;
        }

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

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class Effect
    {
        internal Effect()
        {
        }

        public string ResolveId { get; internal set; }
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
            ResolveId = effectId;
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
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var setter in Setters)
                target.SetValueCore(setter.Property, setter.Value, ValueSource.Style);
        }
    }

    public sealed class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => values[key] = value;
        }

        public void Add(string key, object value) => values.Add(key, value);

        public void Add(Style implicitStyle) => values.Add(implicitStyle.TargetType.FullName, implicitStyle);

        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (values.TryGetValue(key, out value))
                return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value))
                    return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));

        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            names[name] = scopedElement;
        }

        public void UnregisterName(string name) => names.Remove(name);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
