/*
 * Builds the row template for headings in the search page's list: a bold, centered label of at
 * most two lines, bound to each item's Heading, sits inside a rounded frame wrapped in a ViewCell.
 * Font and colors come from a lookup that checks page resources first, then application resources.
 */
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
        object FindResource(string key)
        {
            // Page-level entries win over application-level ones with the same key; null is
            // returned when neither has the key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        DataTemplate HeadingTemplate()
        {
            // The factory runs for every cell created, so resources are looked up again per cell.
            return new DataTemplate(() =>
            {
                // If BoldFont is missing or not a string, the font family is null.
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
    }
}
