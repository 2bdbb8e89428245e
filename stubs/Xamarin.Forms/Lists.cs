// Stand-in for Xamarin.Forms: templates, cells, the list view (rows built through templates, groups, footer) and the table view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> load;

        public DataTemplate(Func<object> loadTemplate)
        {
            load = loadTemplate;
        }

        public object CreateContent() => load();
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                RemoveLogical(view);
                view = value;
                AddLogical(value);
            }
        }
    }

    public enum ListViewCachingStrategy
    {
        RecycleElement = 1,
        RecycleElementAndDataTemplate = 3
    }

    public enum ListViewSelectionMode
    {
        None,
        Single
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    /// <summary>
    /// Start is the only member and so has the value 0 here, while in Xamarin.Forms the enum begins
    /// with MakeVisible and Start is 1.
    /// </summary>
    public enum ScrollToPosition
    {
        Start
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    /// <summary>
    /// Empty in this stub, while the Xamarin.Forms class carries the newly selected item in its
    /// SelectedItem property.
    /// </summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
    }

    // A row as shown: a group header or an item, with the cell built for it.
    internal sealed class ListRow
    {
        public object Item;
        public Cell Cell;
        public bool IsHeader;
    }

    public class ListView : View
    {
        List<ListRow> rows;
        View footer;
        bool footerBuilt;
        readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();

        static void Rebuild(BindableObject b, object o, object n) => ((ListView)b).Invalidate();

        static void RebuildFooter(BindableObject b, object o, object n)
        {
            var list = (ListView)b;
            list.RemoveLogical(list.footer);
            list.footer = null;
            list.footerBuilt = false;
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), propertyChanged: Rebuild);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), propertyChanged: Rebuild);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), propertyChanged: Rebuild);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false, propertyChanged: Rebuild);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), propertyChanged: RebuildFooter);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), propertyChanged: RebuildFooter);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView));
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);

        /// <summary>
        /// CachingStrategy stays at 0, which no member of this stub's enum names; Xamarin.Forms
        /// names 0 RetainElement and uses it as the default strategy.
        /// </summary>
        public ListView()
        {
        }

        public ListView(ListViewCachingStrategy strategy)
        {
            CachingStrategy = strategy;
        }

        public ListViewCachingStrategy CachingStrategy { get; set; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// An empty body in this stub: nothing is scrolled, while Xamarin.Forms scrolls the list to
        /// bring the item into view.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        internal IReadOnlyList<ListRow> Rows
        {
            get
            {
                if (rows == null)
                    Build();
                return rows;
            }
        }

        internal View FooterView
        {
            get
            {
                if (!footerBuilt)
                {
                    footerBuilt = true;
                    footer = Footer as View;
                    if (FooterTemplate != null)
                    {
                        footer = (View)FooterTemplate.CreateContent();
                        footer.BindingContext = Footer;
                    }
                    AddLogical(footer);
                }
                return footer;
            }
        }

        internal void Tap(ListRow row)
        {
            if (SelectionMode != ListViewSelectionMode.None)
                SelectedItem = row.Item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.Item));
        }

        void Invalidate()
        {
            if (rows != null)
                foreach (var row in rows)
                    RemoveLogical(row.Cell);
            rows = null;
        }

        void Watch(object source)
        {
            if (source is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += CollectionChanged;
                watched.Add(collection);
            }
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Invalidate();

        void Build()
        {
            foreach (var collection in watched)
                collection.CollectionChanged -= CollectionChanged;
            watched.Clear();
            rows = new List<ListRow>();
            if (ItemsSource == null)
                return;
            Watch(ItemsSource);
            foreach (var entry in ItemsSource)
            {
                if (!IsGroupingEnabled)
                {
                    Add(entry, ItemTemplate, false);
                    continue;
                }
                Watch(entry);
                if (GroupHeaderTemplate != null)
                    Add(entry, GroupHeaderTemplate, true);
                foreach (var item in (IEnumerable)entry)
                    Add(item, ItemTemplate, false);
            }
        }

        void Add(object item, DataTemplate template, bool header)
        {
            var content = template?.CreateContent();
            // With no template, or one that yields neither a Cell nor a View, this stub shows the
            // item's ToString in a Label inside a ViewCell, whereas Xamarin.Forms shows it in a
            // TextCell.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            AddLogical(cell);
            rows.Add(new ListRow { Item = item, Cell = cell, IsHeader = header });
        }
    }

    public sealed class TableSection : Element
    {
        internal readonly List<Cell> Cells = new List<Cell>();

        public void Add(Cell cell)
        {
            Cells.Add(cell);
            AddLogical(cell);
        }
    }

    public sealed class TableRoot : Element
    {
        internal readonly List<TableSection> Sections = new List<TableSection>();

        public void Add(TableSection section)
        {
            Sections.Add(section);
            AddLogical(section);
        }
    }

    public class TableView : View
    {
        TableRoot root;

        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(TableView), false);

        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }

        public TableRoot Root
        {
            get => root;
            set
            {
                RemoveLogical(root);
                root = value;
                AddLogical(value);
            }
        }
    }
}
