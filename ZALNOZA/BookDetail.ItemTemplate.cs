/*
 * Builds the list cell for one order line on the book detail page, in code rather than XAML. The
 * cell is a rounded card with an "Order No." badge on top and, below it, a row holding a cached
 * product image and a column of labelled fields. Colours, fonts and the two value converters come
 * from FindResource. Each view binds to a property name on the cell's binding context (VCH,
 * IMAGENAME, PRD_NAME, PRD_CODE, QUANTITY, STATUS, COMMENT), so the items shown must expose these
 * names.
 */
using System;
using System.Net.Http;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookDetail : ContentPage
    {
        /// <summary>
        /// Looks in the page's own Resources first, so a page-level entry overrides one with the
        /// same key in the application dictionary. A key missing from both is not caught here and
        /// surfaces as the application dictionary's lookup failure.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private ViewCell CreateItemCell()
        {
            // These are direct casts, so a resource stored under one of these keys with a
            // different type throws when a cell is built, not when the page loads.
            var titleColor = (Color)FindResource("titleColor");
            var titleColor3 = (Color)FindResource("titleColor3");
            var normalFont = (string)FindResource("NormalFont");
            var boldFont = (string)FindResource("BoldFont");
            var stringNull = (IValueConverter)FindResource("stringNull");
            var colorConvert = (IValueConverter)FindResource("ColorConvert");

            // Only the value part is a separate Span so that just it can be bound; the fixed
            // caption span next to it keeps the normal font while the bound number uses the bold
            // one.
            var orderNoValue = new Span { FontFamily = boldFont };
            orderNoValue.SetBinding(Span.TextProperty, "VCH");
            var orderNoText = new FormattedString();
            // The leading spaces are part of the text and push the caption right inside the
            // coloured badge.
            orderNoText.Spans.Add(new Span { Text = "     Order No.: ", FontFamily = normalFont });
            orderNoText.Spans.Add(orderNoValue);

            var orderNoLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(5, 10, 5, 2),
                BackgroundColor = titleColor,
                FormattedText = orderNoText
            };

            var orderNoFrame = new Frame
            {
                IsClippedToBounds = false,
                HasShadow = false,
                Padding = new Thickness(5),
                BackgroundColor = titleColor,
                CornerRadius = 15f,
                OutlineColor = titleColor3,
                Margin = new Thickness(10),
                Content = orderNoLabel
            };

            // The negative left and top margins pull the badge up and left over the card's corner;
            // whatever overhangs the card is cut off, because cardFrame clips to its bounds.
            var headerLayout = new StackLayout
            {
                Margin = new Thickness(-30, -25, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            headerLayout.Children.Add(orderNoFrame);

            // The image is fixed at 75 by 75 and decoded at view size, held in the memory cache
            // only, and shows loading.png while loading and noimg.png if the source fails.
            var image = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 75,
                WidthRequest = 75,
                DownsampleToViewSize = true,
                Margin = new Thickness(5, 0, 0, 0),
                LoadingPlaceholder = "loading.png",
                ErrorPlaceholder = "noimg.png",
                BitmapOptimizations = false,
                Aspect = Aspect.AspectFit,
                CacheType = CacheType.Memory,
                CacheDuration = TimeSpan.FromDays(300)
            };
            // Whatever IMAGENAME holds becomes the image source.
            image.SetBinding(CachedImage.SourceProperty, "IMAGENAME");

            var nameValue = new Span { FontAttributes = FontAttributes.Bold, TextColor = Color.Black, FontFamily = boldFont };
            nameValue.SetBinding(Span.TextProperty, "PRD_NAME");
            var nameText = new FormattedString();
            nameText.Spans.Add(nameValue);
            var nameLabel = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                FormattedText = nameText
            };

            var codeValue = new Span { TextColor = Color.Black, FontFamily = boldFont };
            codeValue.SetBinding(Span.TextProperty, "PRD_CODE");
            var codeText = new FormattedString();
            codeText.Spans.Add(new Span { Text = "Code : ", FontFamily = normalFont });
            codeText.Spans.Add(codeValue);
            var codeLabel = new Label { FontSize = 14, FormattedText = codeText };
            // Visibility binds to the same PRD_CODE value through stringNull, so whether the whole
            // "Code :" row appears depends only on that converter's result.
            codeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PRD_CODE", converter: stringNull));

            var quantityValue = new Span { TextColor = Color.Black, FontFamily = boldFont };
            quantityValue.SetBinding(Span.TextProperty, "QUANTITY");
            var quantityText = new FormattedString();
            quantityText.Spans.Add(new Span { Text = "Quantity: ", FontFamily = normalFont });
            quantityText.Spans.Add(quantityValue);
            var quantityLabel = new Label { FontSize = 14, FormattedText = quantityText };

            var statusCaption = new Label
            {
                FontSize = 14,
                Text = "Status: ",
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = normalFont
            };

            var statusLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = boldFont
            };
            statusLabel.SetBinding(Label.TextProperty, "STATUS");
            // STATUS drives two bindings: the text itself and, through ColorConvert, its colour,
            // so each status value can be shown in its own colour.
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("STATUS", converter: colorConvert));

            // The status value sits in its own padded layout, so it is set 5 units in from the
            // caption while the horizontal row below keeps zero spacing.
            var statusValueLayout = new StackLayout
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Start
            };
            statusValueLayout.Children.Add(statusLabel);

            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            statusLayout.Children.Add(statusCaption);
            statusLayout.Children.Add(statusValueLayout);

            var commentValue = new Span { FontFamily = boldFont };
            commentValue.SetBinding(Span.TextProperty, "COMMENT");
            var commentText = new FormattedString();
            commentText.Spans.Add(new Span { Text = "Comment: ", FontFamily = normalFont });
            commentText.Spans.Add(commentValue);
            var commentLabel = new Label { FontSize = 14, FormattedText = commentText };
            commentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("COMMENT", converter: stringNull));

            // The order of the Add calls below fixes the top-to-bottom order of the fields: name,
            // code, quantity, status, comment.
            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            detailLayout.Children.Add(nameLabel);
            detailLayout.Children.Add(codeLabel);
            detailLayout.Children.Add(quantityLabel);
            detailLayout.Children.Add(statusLayout);
            detailLayout.Children.Add(commentLabel);

            // Image on the left, details on the right; the details column expands to fill the
            // width left after the fixed-size image.
            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1
            };
            itemLayout.Children.Add(image);
            itemLayout.Children.Add(detailLayout);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 1
            };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(itemLayout);

            // The outer card clips its content, which trims the overhanging badge and keeps the
            // children inside the rounded corners; its background is transparent, so the page
            // shows through outside the badge.
            var cardFrame = new Frame
            {
                IsClippedToBounds = true,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                CornerRadius = 20f,
                OutlineColor = titleColor3,
                Margin = new Thickness(10),
                Content = contentLayout
            };

            // Each call builds a fresh tree of views, so no view instance is shared between cells.
            return new ViewCell { View = cardFrame };
        }

        /// <summary>
        /// Raised when the list's selection changes; e.SelectedItem holds the chosen item, or null
        /// when the selection is cleared.
        /// </summary>
        private void listview_download_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
    }
}
