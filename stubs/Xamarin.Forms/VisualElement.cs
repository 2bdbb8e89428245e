// Stand-in for Xamarin.Forms: visual elements and views (visibility, focus, styles, gestures, animations).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        ResourceDictionary resources;
        bool styled;

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

        public ResourceDictionary Resources => resources ?? (resources = new ResourceDictionary());

        // The element holding the input focus (one per app).
        internal static VisualElement FocusedElement { get; set; }

        public bool IsFocused => FocusedElement == this;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Unlike Xamarin.Forms, where the platform renderer decides and the call gives false
        /// without one, focus here succeeds for any enabled element and only moves the static
        /// FocusedElement.
        /// </summary>
        public bool Focus()
        {
            if (!IsEnabled)
                return false;
            if (FocusedElement == this)
                return true;
            FocusedElement?.Unfocus();
            FocusedElement = this;
            Focused?.Invoke(this, new FocusEventArgs());
            return true;
        }

        public void Unfocus()
        {
            if (FocusedElement != this)
                return;
            FocusedElement = null;
            Unfocused?.Invoke(this, new FocusEventArgs());
        }

        // Implicit styles: the first Style keyed by this element's type, looked up from the element outward to the application.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A style is applied at most once, on the first parenting that finds one. Later
            // changes of parent or resources do not restyle, unlike Xamarin.Forms, which tracks
            // implicit styles as dynamic resources.
            if (styled)
                return;
            var key = GetType().FullName;
            for (Element e = this; e != null; e = e.Parent)
            {
                var dictionary = (e as VisualElement)?.resources ?? (e as Application)?.ResourcesOrNull;
                if (dictionary != null && dictionary.TryGetValue(key, out var style) && style is Style s)
                {
                    s.Apply(this);
                    styled = true;
                    return;
                }
            }
            if (Application.Current?.ResourcesOrNull is ResourceDictionary app && app.TryGetValue(key, out var appStyle) && appStyle is Style a)
            {
                a.Apply(this);
                styled = true;
            }
        }
    }

    /// <summary>
    /// Empty in this stub, while the Xamarin.Forms arguments carry the element and its IsFocused
    /// state.
    /// </summary>
    public class FocusEventArgs : EventArgs
    {
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public interface IGestureRecognizer : INotifyPropertyChanged
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler Tapped;

        internal void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public class SwipedEventArgs : EventArgs
    {
        public SwipedEventArgs(SwipeDirection direction)
        {
            Direction = direction;
        }

        public SwipeDirection Direction { get; }
    }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public SwipeDirection Direction { get; set; }

        public event EventHandler<SwipedEventArgs> Swiped;

        internal bool SendSwiped(View sender, SwipeDirection direction)
        {
            if (!Direction.HasFlag(direction))
                return false;
            Swiped?.Invoke(sender, new SwipedEventArgs(direction));
            return true;
        }
    }

    // Animations complete at once: the end value is set and the task is done (not cancelled).
    public static class ViewExtensions
    {
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(false);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(false);
        }
    }

    public static class AnimationExtensions
    {
        public static void Animate(this VisualElement self, string name, Action<double> callback, double start, double end, uint rate = 16,
            uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            // The callback gets only the end value, once; rate, length, easing and repeat take no
            // effect.
            callback(end);
            finished?.Invoke(end, false);
        }
    }
}
