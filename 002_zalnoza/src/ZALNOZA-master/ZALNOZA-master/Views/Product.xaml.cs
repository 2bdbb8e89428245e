using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using ZALNOZA.APIHelper;
using ZALNOZA.Model;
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

        public Product()
        {
            InitializeComponent();
        }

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
            lstProduct.ItemTemplate = new DataTemplate(new ProductItemTemplate { root = this }.LoadDataTemplate);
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
            lstrelated.GroupHeaderTemplate = new DataTemplate(new RelatedGroupHeaderTemplate { root = this }.LoadDataTemplate);
            lstrelated.ItemTemplate = new DataTemplate(new RelatedItemTemplate { root = this }.LoadDataTemplate);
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

        async void Back_Tapped(object sender, EventArgs e)
        {
            IsBusy(true);
            await Navigation.PopAsync();
        }
        async void Home_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DashboardPage());
        }
        public async void GetAllProducts(bool boolisbusy)
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                if (String.IsNullOrEmpty(searchitem.Text))
                    searchitem.Text = "";
                if (searchitem.Text == "")
                {
                    IsBusy(boolisbusy);
                }
                string URL = url.APIUrl + "newapi/productapp/product/?sub_category_id=null&search=" + Uri.EscapeDataString(searchitem.Text) + "";
                UserGetAPI(URL, null, searchitem.Text);
            }
            else
            {
                await DisplayAlert("Alert", "Please check your internet connection", "OK");
            }
        }
        public async void UserGetAPI(string uRL, string foodPic, string searchitem)
        {
            ServiceModel servicemodel = new ServiceModel();
            servicemodel.URL = uRL;
            if (CrossConnectivity.Current.IsConnected == true)
            {
                IsBusy(true);
                APIHelper.APIHelper apiHelper = new APIHelper.APIHelper();
                RootProduct obj = new RootProduct();
                try
                {
                    obj = await apiHelper.GetAllProducts(servicemodel);
                    if (obj != null)
                    {
                        if (obj.status == true)
                        {
                            IsBusy(false);
                            lstProduct.ItemsSource = obj.Data;
                            if (obj.Data.Count() == 0)
                            {
                                nodata.IsVisible = true;
                                lstProduct.IsVisible = false;
                            }
                            else
                            {
                                nodata.IsVisible = false;
                                lstProduct.IsVisible = true;
                            }
                        }
                        else
                        {
                            IsBusy(false);
                            await DisplayAlert("Alert!", "Please try again", "ok");
                        }
                    }
                    else
                    {
                        nodata.IsVisible = true;
                        IsBusy(false);
                    }
                }

                catch (Exception ex)
                {
                    lstProduct.IsVisible = false;
                    IsBusy(false);
                    await DisplayAlert("Alert!", ex.Message, "ok");
                    throw;
                }

            }
            else
            {
                await DisplayAlert("Alert", "Please check your internet connection", "OK");
            }
        }

        private void LstProduct_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                (sender as ListView).SelectedItem = null;
            }
        }

        async void Cart_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                 RootCartproductlist products = new RootCartproductlist();

                var t = 0;
                for (int i = 0; i < ProductList.ProductBuy.Count(); i++)
                {
                    if (ProductList.ProductBuy[i].Quantity != "0")
                    {
                        ProductBuy product = new ProductBuy()
                        {
                            Id = ProductList.ProductBuy[i].Id,
                            Title = ProductList.ProductBuy[i].Title,
                            Price = ProductList.ProductBuy[i].Price,
                            Quantity = ProductList.ProductBuy[i].Quantity,
                            MealSize = ProductList.ProductBuy[i].MealSize,
                            SizePrice = ProductList.ProductBuy[i].SizePrice,
                            TotalPrice = ProductList.ProductBuy[i].TotalPrice,
                            Style = ProductList.ProductBuy[i].Style,
                            ItemId = ProductList.ProductBuy[i].ItemId,
                            ItemName = ProductList.ProductBuy[i].ItemName,
                            ShortName = ProductList.ProductBuy[i].ShortName,
                            category_id=ProductList.ProductBuy[i].category_id,
                            Price_Role = ProductList.ProductBuy[i].Price_Role,
                            Food_Title = ProductList.ProductBuy[i].Food_Title,
                            Size_Prices = ProductList.ProductBuy[i].Size_Prices,
                            brandId = ProductList.ProductBuy[i].brandId,
                            AddOns = ProductList.ProductBuy[i].AddOns,
                            Extras=ProductList.ProductBuy[i].Extras,
                            AverageRating = ProductList.ProductBuy[i].AverageRating,
                            CValue = ProductList.ProductBuy[i].CValue,
                            FileLocation = ProductList.ProductBuy[i].FileLocation,
                            AddOnNames = ProductList.ProductBuy[i].AddOnNames,
                            ExtraNames = ProductList.ProductBuy[i].ExtraNames,
                            ExtraTotal = ProductList.ProductBuy[i].ExtraTotal,
                            AddOnTotal = ProductList.ProductBuy[i].AddOnTotal,
                            category_sub_id=ProductList.ProductBuy[i].category_sub_id,
                            FilePath= ProductList.ProductBuy[i].FilePath
                        };
                        if (product.AddOns != null)
                        {
                            for (int j = 0; j < product.AddOns.Count; j++)
                            {
                                product.AddOns[j].IsPaid = true;
                            }
                        }
                        if (product.Extras != null)
                        {
                            for (int j = 0; j < product.Extras.Count; j++)
                            {
                                product.Extras[j].IsPaid = true;
                            }
                        }
                        products.Carts.Add(product);
                    }
                }
                if (products.Carts.Count() == 0)
                {
                    t = 1;
                }
                if (t == 0)
                {
                    await Navigation.PushAsync(new Cart(products));
                }
                else
                {
                    await DisplayAlert("Alert", "Please Add Quantity to List", "OK");
                }
            }
            else
            {
                await DisplayAlert("Alert", "Please check your internet connection", "OK");
            }
        }
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs h)
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                try
                {
                    if (searchitem.Text != "")
                    {
                        RootProduct merchants = new RootProduct();
                        try
                        {
                            lstProduct.ItemsSource = merchants.Data;
                        }
                        catch (Exception ex)
                        {

                            await DisplayAlert("Alert!", ex.Message, "ok");
                            throw;
                        }
                    }
                    else
                    {
                        GetAllProducts(true);
                    }
                }
                catch (Exception EX)
                {

                    await DisplayAlert("Alert", EX.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Alert", "Please check your internet connection", "OK");
            }
        }
        async void Lstrelated_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                (sender as ListView).SelectedItem = null;
            }
        }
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
