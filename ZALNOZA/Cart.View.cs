/*
 * Builds the cart page in code: a title bar, a totals header, the item list with an empty-cart
 * note, and a checkout button, plus two hidden overlays (a line-edit form and a busy spinner)
 * stacked over them.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using System.Windows;
using PanCardView;
namespace ZALNOZA
{
    public partial class Cart : ContentPage
    {
        private Label title1, totcnt, totqty, totamt, prdcode, prdname, prd_unit, billno, moq, rate, rt, amt;
        private Xamarin.Forms.ListView cartView;
        private Frame nocart;
        private Button checkout;
        private ContentView booking, popup;
        private Xamarin.Forms.Entry qty, remarks;
        private ActivityIndicator activityIndicator;

        private void InitializeComponent()
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);
            Title = "Cart";

            // Navigation bar title view
            var titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                ColumnSpacing = 5,
                Padding = new Thickness(5)
            };
            Grid.SetRow(titleGrid, 0);
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });

            var backImage = new Image
            {
                Source = "back.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(-20, 0, 0, 0)
            };
            Grid.SetColumn(backImage, 0);
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += Back_Tapped;
            backImage.GestureRecognizers.Add(backTap);
            titleGrid.Children.Add(backImage);

            title1 = new Label
            {
                Text = "Cart",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>("titleColor"),
                FontSize = 18,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetColumn(title1, 1);
            titleGrid.Children.Add(title1);

            var homeImage = new Image
            {
                Source = "home.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 34.6,
                WidthRequest = 34.6
            };
            Grid.SetColumn(homeImage, 2);
            var homeTap = new TapGestureRecognizer();
            homeTap.Tapped += Home_Clicked;
            homeImage.GestureRecognizers.Add(homeTap);
            titleGrid.Children.Add(homeImage);

            Xamarin.Forms.NavigationPage.SetTitleView(this, titleGrid);

            // Page body
            var rootLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var pageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(pageGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pageGrid, AbsoluteLayoutFlags.All);
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            // Totals header
            var totalsGrid = new Grid
            {
                BackgroundColor = GetResource<Color>("titleColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(totalsGrid, 0);
            totalsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            totalsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            totalsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });

            var totalItemsLabel = new Label
            {
                TextColor = Color.White,
                Text = "Total Items",
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totalItemsLabel, 0);
            Grid.SetColumn(totalItemsLabel, 0);
            totalsGrid.Children.Add(totalItemsLabel);

            var totalQtyLabel = new Label
            {
                TextColor = Color.White,
                Text = "Total Qty",
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totalQtyLabel, 0);
            Grid.SetColumn(totalQtyLabel, 1);
            totalsGrid.Children.Add(totalQtyLabel);

            var totalLabel = new Label
            {
                TextColor = Color.White,
                Text = "Total ",
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totalLabel, 0);
            Grid.SetColumn(totalLabel, 2);
            totalsGrid.Children.Add(totalLabel);

            totcnt = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totcnt, 1);
            Grid.SetColumn(totcnt, 0);
            totalsGrid.Children.Add(totcnt);

            totqty = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totqty, 1);
            Grid.SetColumn(totqty, 1);
            totalsGrid.Children.Add(totqty);

            totamt = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetResource<string>("NormalFont")
            };
            Grid.SetRow(totamt, 1);
            Grid.SetColumn(totamt, 2);
            totalsGrid.Children.Add(totamt);

            pageGrid.Children.Add(totalsGrid);

            // Cart lines
            cartView = new Xamarin.Forms.ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = ""
            };
            Grid.SetRow(cartView, 1);
            cartView.SetBinding(Xamarin.Forms.ListView.SelectedItemProperty, "SelcetedItem", BindingMode.TwoWay);
            cartView.ItemTemplate = new DataTemplate(CreateCartItemCell);
            pageGrid.Children.Add(cartView);

            // Empty cart note
            bool onMobile = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS;
            nocart = new Frame
            {
                IsClippedToBounds = true,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 20f,
                BorderColor = onMobile ? GetResource<Color>("titleColor3") : default(Color),
                Margin = onMobile ? new Thickness(10) : default(Thickness)
            };
            Grid.SetRow(nocart, 1);

            var noCartLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 1
            };
            var noCartLabel = new Label
            {
                Text = "No Items present in CART",
                FontSize = 18,
                FontFamily = GetResource<string>("NormalFont"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10),
                LineBreakMode = LineBreakMode.WordWrap
            };
            noCartLayout.Children.Add(noCartLabel);
            nocart.Content = noCartLayout;
            pageGrid.Children.Add(nocart);

            // Checkout button
            var checkoutLayout = new StackLayout
            {
                Margin = new Thickness(-2),
                HeightRequest = 70
            };
            Grid.SetRow(checkoutLayout, 2);
            checkout = new Button
            {
                Text = "Checkout / Confirm Order",
                FontFamily = GetResource<string>("NormalFont"),
                BackgroundColor = GetResource<Color>("titleColor"),
                TextColor = Color.White
            };
            checkout.Clicked += Button_Clicked;
            checkoutLayout.Children.Add(checkout);
            pageGrid.Children.Add(checkoutLayout);

            rootLayout.Children.Add(pageGrid);

            // Line edit popup
            booking = new ContentView
            {
                BackgroundColor = Color.FromHex("#C0808080"),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(booking, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(booking, AbsoluteLayoutFlags.All);

            var bookingFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 25f,
                HasShadow = true,
                BorderColor = Color.Silver,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 10, 20, 0)
            };

            var bookingLayout = new StackLayout();

            var bookingHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            var bookNowLabel = new Label
            {
                Text = "Book Now",
                TextColor = Color.Black,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = GetResource<string>("NormalFont"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(bookNowLabel, 0);
            bookingHeader.Children.Add(bookNowLabel);

            var closeButton = new ImageButton
            {
                Source = "cancel.png",
                BackgroundColor = GetResource<Color>("titleColor"),
                Padding = new Thickness(5),
                CornerRadius = 10,
                WidthRequest = 35,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            closeButton.Clicked += Close_Clicked;
            Grid.SetColumn(closeButton, 1);
            bookingHeader.Children.Add(closeButton);
            bookingLayout.Children.Add(bookingHeader);

            var separator = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = GetResource<Color>("GrayColor"),
                Margin = new Thickness(-25, 5, -25, 0)
            };
            bookingLayout.Children.Add(separator);

            var bookingScroll = new Xamarin.Forms.ScrollView
            {
                Padding = new Thickness(5)
            };
            var bookingContent = new StackLayout();

            prdcode = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(prdcode);
            prdname = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(prdname);
            prd_unit = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(prd_unit);
            billno = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(billno);
            moq = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(moq);
            rate = new Label { IsVisible = false, FontSize = 14 };
            bookingContent.Children.Add(rate);

            var quantityRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var quantityLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var quantityLabel = new Label
            {
                Text = "Quantity",
                FontSize = 12,
                FontFamily = GetResource<string>("NormalFont")
            };
            quantityLayout.Children.Add(quantityLabel);
            qty = new Xamarin.Forms.Entry
            {
                ReturnType = ReturnType.Next,
                Keyboard = Keyboard.Numeric,
                MaxLength = 6,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = GetResource<string>("NormalFont")
            };
            qty.TextChanged += Qty_TextChanged;
            quantityLayout.Children.Add(qty);
            quantityRow.Children.Add(quantityLayout);

            var amountLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            rt = new Label
            {
                Text = "",
                FontSize = 12,
                FontFamily = GetResource<string>("NormalFont")
            };
            amountLayout.Children.Add(rt);
            amt = new Label
            {
                Text = "",
                FontSize = 14,
                TextColor = Color.Black,
                FontFamily = GetResource<string>("NormalFont")
            };
            amountLayout.Children.Add(amt);
            quantityRow.Children.Add(amountLayout);
            bookingContent.Children.Add(quantityRow);

            var remarksLabel = new Label
            {
                Text = "Remarks",
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                FontFamily = GetResource<string>("NormalFont")
            };
            bookingContent.Children.Add(remarksLabel);

            remarks = new Xamarin.Forms.Entry
            {
                ReturnType = ReturnType.Done,
                Keyboard = Keyboard.Text,
                MaxLength = 40,
                FontSize = 14,
                FontFamily = GetResource<string>("NormalFont")
            };
            bookingContent.Children.Add(remarks);

            var updateButton = new Button
            {
                Text = "Update",
                BackgroundColor = GetResource<Color>("titleColor"),
                TextColor = Color.White,
                FontSize = 14,
                FontFamily = GetResource<string>("NormalFont"),
                CornerRadius = 20
            };
            updateButton.Clicked += Update_Clicked;
            bookingContent.Children.Add(updateButton);

            bookingScroll.Content = bookingContent;
            bookingLayout.Children.Add(bookingScroll);
            bookingFrame.Content = bookingLayout;
            booking.Content = bookingFrame;
            rootLayout.Children.Add(booking);

            // Busy overlay
            popup = new ContentView
            {
                BackgroundColor = Color.FromHex("#C0808080"),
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

        private T GetResource<T>(string key)
        {
            // Page resources are checked first. A key missing from both the page and application
            // dictionaries throws, and so does a value of the wrong type.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
