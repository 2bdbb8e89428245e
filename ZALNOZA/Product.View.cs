/*
 * Builds the product page in code. A title bar with back, cart-badge and home taps becomes the
 * navigation title view. The body stacks a search bar, a product list and a hidden grouped related
 * list, under a full-page overlay that holds an activity indicator. IsBusy and IsBusy2 each
 * disable one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.PushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Product : ContentPage
    {
        private Label title1;
        private Frame fcart;
        private Label cart;
        private StackLayout main;
        private Frame searchbar;
        private SearchBar searchitem;
        private ListView lstProduct;
        private ListView lstrelated;
        private ContentView popup;
        private ActivityIndicator activityIndicator;

        private void InitializeComponent()
        {
            Title = "Products";
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetHasBackButton(this, false);

            Grid titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnSpacing = 5,
                Padding = new Thickness(5)
            };
            Grid.SetRow(titleGrid, 0);
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });

            Image backImage = new Image
            {
                Source = "back.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(-20, 0, 0, 0)
            };
            Grid.SetColumn(backImage, 0);
            TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += Back_Tapped;
            backImage.GestureRecognizers.Add(backTap);
            titleGrid.Children.Add(backImage);

            title1 = new Label
            {
                Text = "Product",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["titleColor"],
                FontSize = 18,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = (string)Application.Current.Resources["NormalFont"]
            };
            Grid.SetColumn(title1, 1);
            titleGrid.Children.Add(title1);

            AbsoluteLayout cartLayout = new AbsoluteLayout();
            Grid.SetColumn(cartLayout, 2);
            TapGestureRecognizer cartTap = new TapGestureRecognizer();
            cartTap.Tapped += Cart_Clicked;
            cartLayout.GestureRecognizers.Add(cartTap);

            Image cartImage = new Image
            {
                Source = "cart.png",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 34.6,
                WidthRequest = 34.6
            };
            AbsoluteLayout.SetLayoutBounds(cartImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(cartImage, AbsoluteLayoutFlags.All);
            cartLayout.Children.Add(cartImage);

            fcart = new Frame
            {
                IsVisible = false,
                HasShadow = false,
                CornerRadius = 10f,
                IsClippedToBounds = true,
                OutlineColor = (Color)Application.Current.Resources["CartColor"],
                Padding = new Thickness(0)
            };
            AbsoluteLayout.SetLayoutBounds(fcart, new Rectangle(0.9, -0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(fcart, AbsoluteLayoutFlags.PositionProportional);

            StackLayout cartBadge = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["CartColor"]
            };
            cart = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 20,
                HeightRequest = 20,
                FontSize = 10
            };
            cartBadge.Children.Add(cart);
            fcart.Content = cartBadge;
            cartLayout.Children.Add(fcart);
            titleGrid.Children.Add(cartLayout);

            Image homeImage = new Image
            {
                Source = "home.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 34.6,
                WidthRequest = 34.6
            };
            Grid.SetColumn(homeImage, 3);
            TapGestureRecognizer homeTap = new TapGestureRecognizer();
            homeTap.Tapped += Home_Clicked;
            homeImage.GestureRecognizers.Add(homeTap);
            titleGrid.Children.Add(homeImage);

            NavigationPage.SetTitleView(this, titleGrid);

            AbsoluteLayout rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            main = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(main, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(main, AbsoluteLayoutFlags.All);

            searchbar = new Frame
            {
                HasShadow = false,
                CornerRadius = 20f,
                BackgroundColor = (Color)Application.Current.Resources["GrayColor1"],
                IsClippedToBounds = true,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0)
            };
            searchitem = new SearchBar
            {
                Placeholder = "Search",
                FontFamily = (string)Application.Current.Resources["NormalFont"],
                FontSize = 14
            };
            searchitem.TextChanged += SearchBar_TextChanged;
            searchbar.Content = searchitem;
            main.Children.Add(searchbar);

            lstProduct = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Footer = "",
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(5),
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lstProduct.ItemTapped += LstProduct_ItemTapped;
            lstProduct.ItemTemplate = new CustomDataTemplate().LoadDataTemplate();
            main.Children.Add(lstProduct);

            lstrelated = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Footer = "",
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(5),
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                IsVisible = false,
                Header = "",
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsGroupingEnabled = true
            };
            lstrelated.ItemTapped += Lstrelated_ItemTapped;
            lstrelated.GroupHeaderTemplate = new DataTemplate(CreateHeadingCell);
            lstrelated.ItemTemplate = new DataTemplate(new RelatedItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            main.Children.Add(lstrelated);

            rootLayout.Children.Add(main);

            popup = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(popup, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popup, AbsoluteLayoutFlags.All);

            activityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true
            };
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, 100, 100));
            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            popup.Content = activityIndicator;
            rootLayout.Children.Add(popup);

            Content = rootLayout;
        }

        /// <summary>
        /// Only the product list is disabled here. The related list has its own toggle, IsBusy2.
        /// </summary>
        public void IsBusy(bool status)
        {
            lstProduct.IsEnabled = !status;
            activityIndicator.IsVisible = status;
        }
        public void IsBusy2(bool status)
        {
            lstrelated.IsEnabled = !status;
            activityIndicator.IsVisible = status;
        }
    }
}
