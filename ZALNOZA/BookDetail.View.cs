/*
 * Builds the booking page in code: a title bar with back, cart-count and home taps, a booking list
 * with an empty-state frame, and two hidden overlays.
 */
using Plugin.Connectivity;
using System.Linq;
using Xamarin.Forms;

namespace ZALNOZA
{
    public partial class BookDetail : ContentPage
    {
        private Label title1, cart, billno, prdname, prdcode, qty, rate, amt, remarks, status, comment;
        private Frame fcart, nocart;
        private ListView lstBook;
        /// <summary>
        /// Both overlays fill the page and are added after the list, so when shown they draw over
        /// it.
        /// </summary>
        private ContentView popup, bookdetails;
        private ActivityIndicator activityIndicator;

        private void InitializeComponent()
        {
            object Resource(string key) => Application.Current.Resources[key];

            BoxView CreateSeparator()
            {
                return new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)Resource("GrayColor")
                };
            }

            NavigationPage.SetHasBackButton(this, false);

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
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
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
                Text = "Booking",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Resource("titleColor"),
                FontSize = 18,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = (string)Resource("NormalFont")
            };
            Grid.SetColumn(title1, 1);
            titleGrid.Children.Add(title1);

            var cartLayout = new AbsoluteLayout { WidthRequest = 30 };
            Grid.SetColumn(cartLayout, 2);
            var cartTap = new TapGestureRecognizer();
            cartTap.Tapped += Cart_Clicked;
            cartLayout.GestureRecognizers.Add(cartTap);

            var cartImage = new Image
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
                HasShadow = false,
                CornerRadius = 10,
                IsClippedToBounds = true,
                OutlineColor = (Color)Resource("CartColor"),
                Padding = new Thickness(0)
            };
            AbsoluteLayout.SetLayoutBounds(fcart, new Rectangle(0.9, -0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(fcart, AbsoluteLayoutFlags.PositionProportional);

            var cartStack = new StackLayout
            {
                BackgroundColor = (Color)Resource("CartColor")
            };
            cart = new Label
            {
                FontSize = 10,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 18,
                HeightRequest = 18
            };
            cartStack.Children.Add(cart);
            fcart.Content = cartStack;
            cartLayout.Children.Add(fcart);
            titleGrid.Children.Add(cartLayout);

            var homeImage = new Image
            {
                Source = "home.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 34.6,
                WidthRequest = 34.6
            };
            Grid.SetColumn(homeImage, 3);
            var homeTap = new TapGestureRecognizer();
            homeTap.Tapped += Home_Clicked;
            homeImage.GestureRecognizers.Add(homeTap);
            titleGrid.Children.Add(homeImage);

            NavigationPage.SetTitleView(this, titleGrid);

            var pageLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            lstBook = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                Footer = "",
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            lstBook.ItemTapped += LstBook_ItemTapped;
            lstBook.ItemTemplate = new DataTemplate(CreateItemCell);
            mainStack.Children.Add(lstBook);

            nocart = new Frame
            {
                IsClippedToBounds = true,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                IsVisible = false,
                OutlineColor = Color.Gray,
                Margin = new Thickness(10)
            };
            var noCartStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1
            };
            var noCartLabel = new Label
            {
                Text = "No Booking Details available",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontFamily = (string)Resource("BoldFont")
            };
            noCartStack.Children.Add(noCartLabel);
            nocart.Content = noCartStack;
            mainStack.Children.Add(nocart);
            pageLayout.Children.Add(mainStack);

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
            pageLayout.Children.Add(popup);

            bookdetails = new ContentView
            {
                BackgroundColor = Color.FromHex("#C0808080"),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(bookdetails, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bookdetails, AbsoluteLayoutFlags.All);

            var detailFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 25,
                HasShadow = false,
                OutlineColor = Color.Silver,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20, 0, 20, 0)
            };
            var detailStack = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0
            };

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            billno = new Label
            {
                Text = "Book Details",
                TextColor = Color.Black,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(billno, 0);
            headerStack.Children.Add(billno);

            var closeButton = new ImageButton
            {
                Source = "cancel.png",
                BackgroundColor = (Color)Resource("titleColor"),
                Padding = new Thickness(5),
                CornerRadius = 10,
                WidthRequest = 35,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            closeButton.Clicked += Close_Clicked;
            Grid.SetColumn(closeButton, 1);
            headerStack.Children.Add(closeButton);
            detailStack.Children.Add(headerStack);

            var headerLine = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = (Color)Resource("GrayColor"),
                Margin = new Thickness(-25, 5, -25, 0)
            };
            detailStack.Children.Add(headerLine);

            var detailScroll = new ScrollView { Padding = new Thickness(5) };
            var fieldsStack = new StackLayout();

            prdname = new Label();
            fieldsStack.Children.Add(prdname);
            fieldsStack.Children.Add(CreateSeparator());
            prdcode = new Label();
            fieldsStack.Children.Add(prdcode);
            fieldsStack.Children.Add(CreateSeparator());
            qty = new Label();
            fieldsStack.Children.Add(qty);
            fieldsStack.Children.Add(CreateSeparator());
            rate = new Label();
            fieldsStack.Children.Add(rate);
            fieldsStack.Children.Add(CreateSeparator());
            amt = new Label { Text = "" };
            fieldsStack.Children.Add(amt);
            fieldsStack.Children.Add(CreateSeparator());
            remarks = new Label();
            fieldsStack.Children.Add(remarks);
            fieldsStack.Children.Add(CreateSeparator());
            status = new Label();
            fieldsStack.Children.Add(status);
            fieldsStack.Children.Add(CreateSeparator());
            comment = new Label();
            fieldsStack.Children.Add(comment);

            detailScroll.Content = fieldsStack;
            detailStack.Children.Add(detailScroll);
            detailFrame.Content = detailStack;
            bookdetails.Content = detailFrame;
            pageLayout.Children.Add(bookdetails);

            Content = pageLayout;
        }
    }
}
