// Stand-in for Xamarin.Forms: pages, navigation and modal stacks, tabs, dialogs and the application (with its kept properties).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));

        public Page()
        {
            Navigation = new PageNavigation(this);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public INavigation Navigation { get; }

        // Shown on the screen now (appeared and not yet disappeared).
        internal bool Appeared { get; private set; }

        // The page shown inside this one (the top of a navigation stack, the selected tab).
        internal virtual Page Front => null;

        /// <summary>
        /// Unlike Xamarin.Forms, no Appearing event is raised here; only the OnAppearing override
        /// runs before the front child is told.
        /// </summary>
        internal void SendAppearing()
        {
            if (Appeared)
                return;
            Appeared = true;
            OnAppearing();
            Front?.SendAppearing();
        }

        /// <summary>
        /// Only Appeared is cleared and the front child is told; this stub has no OnDisappearing
        /// override or Disappearing event, while Xamarin.Forms calls both.
        /// </summary>
        internal void SendDisappearing()
        {
            if (!Appeared)
                return;
            Appeared = false;
            Front?.SendDisappearing();
        }

        protected virtual void OnAppearing()
        {
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // A modal page at the bottom of its stack closes itself; other pages leave the key to their container.
        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application app) || app.MainPage == this)
                return false;
            app.PopModal();
            return true;
        }

        public Task DisplayAlert(string title, string message, string cancel) => Screen.Ask(title, message, new[] { cancel });

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Screen.Ask(title, message, new[] { accept, cancel }) == 0;

        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var choices = new[] { destruction }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(c => c != null).ToArray();
            var chosen = await Screen.Ask(title, null, choices);
            return chosen < 0 ? cancel : choices[chosen];
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), propertyChanged: ChildChanged);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();

        public static readonly BindableProperty TitleViewProperty = BindableProperty.Create("TitleView", typeof(View), typeof(NavigationPage), propertyChanged: ChildChanged);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create("HasBackButton", typeof(bool), typeof(NavigationPage), true);

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Page CurrentPage => Stack.LastOrDefault();

        internal override Page Front => CurrentPage;

        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static bool GetHasNavigationBar(BindableObject bindable) => (bool)bindable.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject bindable, bool value) => bindable.SetValue(HasNavigationBarProperty, value);
        public static void SetHasBackButton(BindableObject bindable, bool value) => bindable.SetValue(HasBackButtonProperty, value);

        internal void Push(Page page)
        {
            var covered = CurrentPage;
            Stack.Add(page);
            AddLogical(page);
            if (Appeared)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
        }

        internal Page Pop()
        {
            if (Stack.Count < 2)
                return null;
            var top = CurrentPage;
            top.SendDisappearing();
            Stack.Remove(top);
            RemoveLogical(top);
            if (Appeared)
                CurrentPage.SendAppearing();
            return top;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
                return true;
            if (Stack.Count > 1)
            {
                Pop();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    [ContentProperty("Children")]
    public class TabbedPage : Page
    {
        Page current;

        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public TabbedPage()
        {
            Children = new ElementCollection<Page>(this, page => CurrentPage = CurrentPage ?? page);
        }

        public IList<Page> Children { get; }
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }

        public Page CurrentPage
        {
            get => current;
            set
            {
                if (value == current)
                    return;
                var old = current;
                current = value;
                if (Appeared)
                {
                    old?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }

        internal override Page Front => CurrentPage;

        public IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : IConfigPlatform => new PlatformConfiguration<T, TabbedPage>(this);

        protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
    }

    // Page.Navigation: pushes go to the nearest navigation page, modal pushes to the application's modal stack.
    internal sealed class PageNavigation : INavigation
    {
        readonly Page page;

        public PageNavigation(Page page)
        {
            this.page = page;
        }

        NavigationPage NavigationPage
        {
            get
            {
                for (Element e = page; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
        }

        /// <summary>
        /// The page is pushed at once with no transition, so the task is already complete on
        /// return.
        /// </summary>
        public Task PushAsync(Page page)
        {
            NavigationPage.Push(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => Task.FromResult(NavigationPage.Pop());
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the page is pushed at once, unlike Xamarin.Forms, which
        /// animates the transition when the flag is true.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            Application.Current.PushModal(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => Task.FromResult(Application.Current.PopModal());
    }

    public class Application : Element
    {
        Page mainPage;
        ResourceDictionary resources;
        Dictionary<string, object> properties;
        bool shown;
        internal readonly List<Page> ModalStack = new List<Page>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                var front = FrontPage;
                foreach (var modal in ModalStack)
                    RemoveLogical(modal);
                ModalStack.Clear();
                RemoveLogical(mainPage);
                mainPage = value;
                AddLogical(value);
                if (shown)
                {
                    front?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }

        public ResourceDictionary Resources => resources ?? (resources = new ResourceDictionary());

        internal ResourceDictionary ResourcesOrNull => resources;

        // The page at the front: the top modal page, else the main page.
        internal Page FrontPage => ModalStack.LastOrDefault() ?? mainPage;

        static string PropertiesFile
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("ZALNOZA_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnoza");
                return Path.Combine(home, "properties.json");
            }
        }

        /// <summary>
        /// Loaded lazily from properties.json under ZALNOZA_HOME, or else a .zalnoza folder in the
        /// home directory, unlike Xamarin.Forms, which keeps them in platform storage. Json.NET
        /// reads into object, so saved numbers come back as long and nested values as JSON tokens,
        /// not as the types that were stored.
        /// </summary>
        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties == null)
                {
                    var file = PropertiesFile;
                    properties = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return properties;
            }
        }

        /// <summary>
        /// Written synchronously after creating the folder, so the task is already complete on
        /// return.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            var file = PropertiesFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(Properties, Formatting.Indented));
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        // The platform shows the main page, then the application starts.
        internal void Show()
        {
            shown = true;
            FrontPage?.SendAppearing();
            OnStart();
        }

        internal void PushModal(Page page)
        {
            var covered = FrontPage;
            ModalStack.Add(page);
            AddLogical(page);
            if (shown)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
        }

        internal Page PopModal()
        {
            if (ModalStack.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var top = ModalStack[ModalStack.Count - 1];
            top.SendDisappearing();
            ModalStack.Remove(top);
            RemoveLogical(top);
            if (shown)
                FrontPage?.SendAppearing();
            return top;
        }
    }

    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    using FormsTabbedPage = Xamarin.Forms.TabbedPage;

    public enum ToolbarPlacement
    {
        Top,
        Bottom
    }

    public static class TabbedPage
    {
        public static readonly BindableProperty IsSwipePagingEnabledProperty = BindableProperty.Create("IsSwipePagingEnabled", typeof(bool), typeof(TabbedPage), true);
        public static readonly BindableProperty IsSmoothScrollEnabledProperty = BindableProperty.Create("IsSmoothScrollEnabled", typeof(bool), typeof(TabbedPage), true);
        public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.Create("ToolbarPlacement", typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);

        public static IPlatformElementConfiguration<Android, FormsTabbedPage> SetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsTabbedPage> config, ToolbarPlacement value)
        {
            config.Element.SetValue(ToolbarPlacementProperty, value);
            return config;
        }
    }
}
