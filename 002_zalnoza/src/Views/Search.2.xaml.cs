using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search : ContentPage
    {
        public Search()
        {
            InitializeComponent();

            SetValue(NavigationPage.HasNavigationBarProperty, false);
            lstProduct.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = (Color)Resources["GrayColor"],
                    Padding = new Thickness(0, 10, 0, 10),
                    Margin = new Thickness(5, 0, 5, 0),
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width= new GridLength(0.15, GridUnitType.Star) },
                        new ColumnDefinition{ Width=new GridLength(0.7, GridUnitType.Star)},
                        new ColumnDefinition{ Width=new GridLength(0.15, GridUnitType.Star)}
                    }
                };
                grid.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = new Command(() => Selectproduct(grid.BindingContext as ProductDet)) });

                var image = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                image.SetBinding(CachedImage.SourceProperty, "ProductImage");

                var label = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand };
                label.SetBinding(Label.TextProperty, "ProductName");

                var label1 = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.EndAndExpand };
                label1.SetBinding(Label.TextProperty, "Procode");

                
                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(label, 1, 0);
                    grid.Children.Add(label1, 2, 0);

                return new ViewCell
                {
                    View = grid
                };
            });
        }

        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        DataTemplate HeadingTemplate()
        {
            return new DataTemplate(() =>
            {
                var heading = new Label
                {
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 5),
                    TextColor = Color.White,
                    FontFamily = FindResource("BoldFont") as string,
                    MaxLines = 2
                };
                heading.SetBinding(Label.TextProperty, "Heading");
                Grid.SetColumn(heading, 1);

                var frame = new Frame
                {
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)FindResource("titleColor"),
                    CornerRadius = 20,
                    HeightRequest = 30,
                    OutlineColor = (Color)FindResource("GrayColor"),
                    Margin = new Thickness(5),
                    Content = heading
                };

                return new ViewCell
                {
                    View = frame
                };
            });
        }

        void Selectproduct(ProductDet product)
        {
            if (product == null)
                return;
            Function.Gotolocation(product.Remarks);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            updatecart();
            search();
        }
            async void search()
            {
            try
            {
                searchText.Placeholder = Languages.Search;
                title1.Text = Languages.Search;
                nodet.IsVisible = false;
                if (!Function.IsConnected())
                {
                    nodet.IsVisible = true;
                    return;
                }
                ApiServices api = await Api.Getsearch();
                IList<ProductDet> items = (await Api.GetAsync("/mobile/search_product?userId=" + Settings.User + "&key=" + Settings.Clientkey));
                bool hide = searchText.Text == null;
                lstProduct.IsVisible = !hide;
                nodet.IsVisible = !hide;
                lstProduct.ItemsSource = items.Where(x => x.ProductName.Contains(searchText.Text));
                if (searchText.Text != null)
                {
                    if (items.Where(y => y.ProductName.IndexOf(searchText.Text, StringComparison.OrdinalIgnoreCase) >= 0).ToList().Count == 0)
                        nodet.IsVisible = true;
                    else
                        lstProduct.ItemsSource = items.Where(y => y.ProductName.IndexOf(searchText.Text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                }

            }
            catch (Exception)
            {
                nodet.IsVisible = true;
            }
        }
    }
}
