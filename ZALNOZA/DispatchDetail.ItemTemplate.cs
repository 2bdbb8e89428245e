/*
 * Builds in code the cell for one dispatched product in a list. The cell is a rounded frame
 * holding a serial-number badge above a horizontal row, and that row pairs a cached product image
 * with a column for name, code, quantity, amount and a rebook button. Colors, fonts and converters
 * are looked up by key, first in the page's resources and then in the application's. Every binding
 * path is resolved against the cell's binding context, so each row shows the item it is bound to.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DispatchDetail : ContentPage
    {
        /// <summary>
        /// Static, so one value is shared by every DispatchDetail instance.
        /// </summary>
        static bool doClean = false;

        /// <summary>
        /// A page-level entry wins over an application-level one with the same key; a key absent
        /// from the page falls through to the application dictionary's indexer, with no further
        /// fallback here.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call creates a new, separate view tree, so no view instance is shared between rows.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The direct casts need these keys to hold a Color and the font keys to hold strings,
            // or the cast fails before any view is built.
            var titleColor = (Color)GetResource("titleColor");
            var titleColor3 = (Color)GetResource("titleColor3");
            var boldFont = (string)GetResource("BoldFont");
            var normalFont = (string)GetResource("NormalFont");

            // Serial number badge
            var serialLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(10, 10, 5, 2),
                BackgroundColor = titleColor
            };
            var serialText = new FormattedString();
            // The leading spaces pad the label text away from the badge's left edge.
            serialText.Spans.Add(new Span { Text = "     Sr. No.: ", FontFamily = boldFont });
            var serialValue = new Span { FontFamily = boldFont };
            serialValue.SetBinding(Span.TextProperty, new Binding("SER_NO"));
            serialText.Spans.Add(serialValue);
            serialLabel.FormattedText = serialText;

            var serialFrame = new Frame
            {
                IsClippedToBounds = false,
                HasShadow = false,
                Padding = new Thickness(5),
                BackgroundColor = titleColor,
                CornerRadius = 15,
                OutlineColor = new OnPlatform<Color> { Android = titleColor3, iOS = titleColor3 },
                Margin = new OnPlatform<Thickness> { Android = new Thickness(10), iOS = new Thickness(10) },
                Content = serialLabel
            };

            // The negative margin shifts the badge 30 left and 25 up. With the badge frame's own
            // margin of 10, the net offset is 20 left and 15 up, so its corner sits past the outer
            // frame's edge and is clipped there.
            var serialLayout = new StackLayout
            {
                Margin = new Thickness(-30, -25, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            serialLayout.Children.Add(serialFrame);

            // Product picture
            var productImage = new CachedImage
            {
                WidthRequest = 75,
                HeightRequest = 75,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "loading.png",
                ErrorPlaceholder = "noimg.png",
                BitmapOptimizations = false,
                CacheDuration = TimeSpan.FromDays(100)
            };
            productImage.SetBinding(CachedImage.SourceProperty, new Binding("IMAGENAME"));

            // Product name
            var nameLabel = new Label
            {
                Font = Font.SystemFontOfSize(14),
                LineBreakMode = LineBreakMode.WordWrap
            };
            var nameText = new FormattedString();
            var nameValue = new Span { TextColor = Color.Black, FontFamily = boldFont };
            nameValue.SetBinding(Span.TextProperty, new Binding("PRD_NAME"));
            nameText.Spans.Add(nameValue);
            nameLabel.FormattedText = nameText;

            // Product code
            var codeLabel = new Label
            {
                Font = Font.SystemFontOfSize(14),
                LineBreakMode = LineBreakMode.WordWrap
            };
            var codeText = new FormattedString();
            codeText.Spans.Add(new Span { Text = "CODE : ", FontFamily = normalFont });
            var codeValue = new Span { TextColor = Color.Black, FontFamily = boldFont };
            codeValue.SetBinding(Span.TextProperty, new Binding("PRD_CODE"));
            codeText.Spans.Add(codeValue);
            codeLabel.FormattedText = codeText;

            // Quantity
            var qtyLabel = new Label
            {
                Font = Font.SystemFontOfSize(14)
            };
            // Whether the whole quantity line shows depends on QTY passed through the converter
            // stored under "stringNull". The same QTY value also fills the bold span below.
            qtyLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("QTY", converter: (IValueConverter)GetResource("stringNull")));
            var qtyText = new FormattedString();
            qtyText.Spans.Add(new Span { Text = "QTY : ", FontFamily = normalFont });
            var qtyValue = new Span { TextColor = Color.Black, FontFamily = boldFont };
            qtyValue.SetBinding(Span.TextProperty, new Binding("QTY"));
            qtyText.Spans.Add(qtyValue);
            qtyLabel.FormattedText = qtyText;

            // Amount
            var amountLabel = new Label
            {
                Font = Font.SystemFontOfSize(14)
            };
            var amountText = new FormattedString();
            amountText.Spans.Add(new Span { Text = "Amount : ", FontFamily = normalFont });
            var amountValue = new Span { TextColor = titleColor, FontFamily = boldFont };
            // The raw AMOUNT value reaches the screen only through the "Amount" converter, which
            // also receives the fixed parameter "Amt".
            amountValue.SetBinding(Span.TextProperty,
                new Binding("AMOUNT", converter: (IValueConverter)GetResource("Amount"), converterParameter: "Amt"));
            amountText.Spans.Add(amountValue);
            amountLabel.FormattedText = amountText;

            // Rebook button
            var rebookButton = new Button
            {
                Text = "Rebook Order",
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = titleColor,
                BorderWidth = 10,
                TextColor = Color.White,
                CornerRadius = 15,
                FontFamily = normalFont,
                BorderColor = titleColor,
                Padding = new Thickness(10)
            };
            // The click goes to an event handler rather than a command. Binding CommandParameter
            // to "." puts the row's entire bound item on the button, so the handler can get at it
            // through the sender.
            rebookButton.Clicked += OnOpenRebook;
            rebookButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // Zero spacing stacks the four text lines and the button with no gap, and
            // CenterAndExpand centres the column vertically beside the image.
            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            detailLayout.Children.Add(nameLabel);
            detailLayout.Children.Add(codeLabel);
            detailLayout.Children.Add(qtyLabel);
            detailLayout.Children.Add(amountLabel);
            detailLayout.Children.Add(rebookButton);

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(3),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1,
                Margin = new Thickness(0)
            };
            // The image is added first, so it sits on the left, and the details column fills the
            // remaining width.
            rowLayout.Children.Add(productImage);
            rowLayout.Children.Add(detailLayout);

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 1
            };
            mainLayout.Children.Add(serialLayout);
            mainLayout.Children.Add(rowLayout);

            // IsClippedToBounds makes the 20-radius corners clip the content, which includes the
            // badge shifted outside; the transparent background lets whatever is behind the list
            // show through.
            var outerFrame = new Frame
            {
                IsClippedToBounds = true,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                CornerRadius = 20,
                OutlineColor = new OnPlatform<Color> { Android = titleColor3, iOS = titleColor3 },
                Margin = new OnPlatform<Thickness> { Android = new Thickness(10), iOS = new Thickness(10) },
                Content = mainLayout
            };

            // The tree is wrapped in a ViewCell, and the object return type fits the Func<object>
            // loader shape that DataTemplate accepts.
            return new ViewCell { View = outerFrame };
        }
    }
}
