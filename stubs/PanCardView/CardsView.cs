// Stand-in for CardsView (PanCardView): the cards and carousel views, their controls and event arguments.
using System.Collections;
using System.Linq;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public delegate void CardsViewItemSwipedHandler(CardsView view, ItemSwipedEventArgs args);
    public delegate void CardsViewItemAppearingHandler(CardsView view, ItemAppearingEventArgs args);
    public delegate void CardsViewUserInteractedHandler(CardsView view, UserInteractedEventArgs args);

    // Shows the selected item built from ItemTemplate (with the item as BindingContext) under a "‹ i/n ›" line;
    // a finger swiping left moves to the next item, right to the previous one. ItemAppearing is raised once the page's
    // current work is done, for the card then on the screen only (as a phone draws it).
    public class CardsView : AbsoluteLayout
    {
        readonly Label position = new Label();
        View current;
        int shows;

        static void Show(BindableObject b, object o, object n) => ((CardsView)b).Show();

        // A new list keeps the position within it: none selected when it is empty, else moved onto it.
        static void SourceChanged(BindableObject b, object o, object n)
        {
            var view = (CardsView)b;
            int count = view.ItemsCount, index = count == 0 ? -1 : System.Math.Max(0, System.Math.Min(view.SelectedIndex, count - 1));
            if (index == view.SelectedIndex)
                view.Show();
            else
                view.SelectedIndex = index;
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), propertyChanged: SourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), propertyChanged: Show);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay, propertyChanged: Show);

        public CardsView()
        {
            Children.Add(position);
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            swipe.Swiped += (s, e) => Swipe(e.Direction == SwipeDirection.Left);
            GestureRecognizers.Add(swipe);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool IsCyclical { get; set; }
        /// <summary>
        /// This stub stores the flag but nothing reads it, so panning stays as it is; in
        /// PanCardView the flag turns pan interaction on or off.
        /// </summary>
        public bool IsPanInteractionEnabled { get; set; }
        public bool IsPanSwipeEnabled { get; set; } = true;
        public int ItemsCount => ItemsSource?.Cast<object>().Count() ?? 0;
        object SelectedItem => SelectedIndex >= 0 && SelectedIndex < ItemsCount ? ItemsSource.Cast<object>().ElementAt(SelectedIndex) : null;

        public event CardsViewItemSwipedHandler ItemSwiped;
        public event CardsViewItemAppearingHandler ItemAppearing;
        public event CardsViewUserInteractedHandler UserInteracted;

        void Show()
        {
            var shown = ++shows;
            if (current != null)
                Children.Remove(current);
            current = null;
            var item = SelectedItem;
            position.Text = ItemsCount == 0 ? "‹ no items ›" : $"‹ {SelectedIndex + 1}/{ItemsCount} ›";
            if (item == null)
                return;
            var content = ItemTemplate?.CreateContent();
            current = (content as ViewCell)?.View ?? content as View;
            if (current != null)
            {
                current.BindingContext = item;
                Children.Insert(1, current);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (shown == shows)
                    ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(item));
            });
        }

        void Swipe(bool left)
        {
            var count = ItemsCount;
            var index = SelectedIndex + (left ? 1 : -1);
            if (IsCyclical && count > 0)
                index = (index + count) % count;
            if (!IsPanSwipeEnabled || index < 0 || index >= count)
                return;
            var swiped = SelectedItem;
            UserInteracted?.Invoke(this, new UserInteractedEventArgs(UserInteractionStatus.Started));
            ItemSwiped?.Invoke(this, new ItemSwipedEventArgs(swiped));
            SelectedIndex = index;
            UserInteracted?.Invoke(this, new UserInteractedEventArgs(UserInteractionStatus.Ended));
        }
    }

    /// <summary>
    /// With an empty body this behaves exactly as CardsView here, with no carousel movement of its
    /// own.
    /// </summary>
    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.Controls
{
    /// <summary>
    /// This stub's control is empty and draws nothing; PanCardView's control shows one dot per item
    /// and marks the selected one.
    /// </summary>
    public class IndicatorsControl : ContentView
    {
    }

    /// <summary>
    /// ImageSource is a plain property here, and tapping the control neither draws an arrow nor
    /// moves the cards, unlike PanCardView's arrow controls.
    /// </summary>
    public class LeftArrowControl : ContentView
    {
        public ImageSource ImageSource { get; set; }
    }

    public class RightArrowControl : ContentView
    {
        public ImageSource ImageSource { get; set; }
    }
}

namespace PanCardView.EventArgs
{
    public enum UserInteractionStatus
    {
        Started,
        Ended
    }

    public class ItemSwipedEventArgs : System.EventArgs
    {
        public ItemSwipedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class ItemAppearingEventArgs : System.EventArgs
    {
        public ItemAppearingEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class UserInteractedEventArgs : System.EventArgs
    {
        public UserInteractedEventArgs(UserInteractionStatus status)
        {
            Status = status;
        }

        public UserInteractionStatus Status { get; }
    }
}
