/*
 * Builds, in code, the list cell for one related product on the Product page: a rounded card with
 * a cached image on the left and a column holding the name, the code, the rate and an out-of-stock
 * badge. LoadDataTemplate makes a new view tree on each call and binds every view to properties of
 * the row's binding context (BACKCOLOR, TIMG, PRD_NAME, PRD_CODE, RATE, INSTOCK). Every converter,
 * color and font it uses is looked up by key through FindResource. FindResource searches the
 * elements in parentValues before the application's resources, so parentValues has to be filled
 * before LoadDataTemplate runs for page-level resources to take effect.
 */
using System;
using Xamarin.Forms;
using System.IO;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;

namespace ZALNOZA
{
    public partial class Product : ContentPage
    {
        private sealed partial class RelatedItemTemplate
        {
            /// <summary>
            /// Objects whose resource dictionaries FindResource searches first, in array order;
            /// entries that are not VisualElements are skipped, and a null array means only
            /// application resources are used.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new ViewCell with its own NameScope, so no two rows share views. No
            /// binding sets a Source, so each one resolves against whatever binding context the
            /// list gives the cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                NameScope.SetNameScope(cell, new NameScope());

                var cardFrame = new Frame();
                cardFrame.SetValue(Layout.IsClippedToBoundsProperty, true);
                cardFrame.SetValue(Frame.HasShadowProperty, false);
                cardFrame.SetValue(Layout.PaddingProperty, new Thickness(0.0));
                cardFrame.SetValue(Frame.CornerRadiusProperty, 20f);
                // The card color is read from the item's BACKCOLOR and passed through the
                // ColorConvert resource with parameter "N"; what that parameter selects is up to
                // that converter.
                cardFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding { Converter = (IValueConverter)FindResource("ColorConvert"), ConverterParameter = "N", Path = "BACKCOLOR" });
                // Android and iOS get the same outline color here; the cast picks the value for
                // the running platform.
                cardFrame.SetValue(Frame.OutlineColorProperty, (Color)new OnPlatform<Color> { Android = (Color)FindResource("GrayColor"), iOS = (Color)FindResource("GrayColor") });
                cardFrame.SetValue(View.MarginProperty, (Thickness)new OnPlatform<Thickness> { Android = new Thickness(5.0), iOS = new Thickness(5.0) });

                var rowLayout = new StackLayout();
                rowLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                rowLayout.SetValue(Layout.PaddingProperty, new Thickness(5.0));
                rowLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                rowLayout.SetValue(StackLayout.SpacingProperty, 0.0);

                // The image is bound to TIMG and shows loading.png while it loads and noimg.png if
                // loading fails; loaded images are cached for 500 days.
                var productImage = new CachedImage();
                productImage.SetBinding(CachedImage.SourceProperty, new Binding { Path = "TIMG" });
                productImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                productImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                productImage.SetValue(VisualElement.HeightRequestProperty, 50.0);
                productImage.SetValue(VisualElement.WidthRequestProperty, 80.0);
                // Decoding the image at about the requested 80 by 50 size, not at full resolution,
                // keeps each row's memory small.
                productImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
                productImage.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                productImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.png"));
                productImage.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("noimg.png"));
                productImage.SetValue(CachedImage.CacheDurationProperty, TimeSpan.FromDays(500));
                productImage.SetValue(CachedImage.BitmapOptimizationsProperty, false);
                rowLayout.Children.Add(productImage);

                var detailsLayout = new StackLayout();
                detailsLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                detailsLayout.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                detailsLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                detailsLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                detailsLayout.SetValue(StackLayout.SpacingProperty, 0.0);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding { Path = "PRD_NAME" });
                // The string "16" becomes a 16-point font; FontFamily is set afterward from the
                // BoldFont resource.
                nameLabel.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("16"));
                nameLabel.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                nameLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                nameLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                nameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
                nameLabel.TextColor = (Color)FindResource("BTextColor");
                nameLabel.FontFamily = (string)FindResource("BoldFont");
                detailsLayout.Children.Add(nameLabel);

                var codeLabel = new Label();
                // StringFormat wraps the bound value, so a PRD_CODE of "A12" shows as "Code: A12".
                codeLabel.SetBinding(Label.TextProperty, new Binding { StringFormat = "Code: {0}", Path = "PRD_CODE" });
                codeLabel.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                codeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                codeLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                codeLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                codeLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                codeLabel.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                codeLabel.TextColor = (Color)FindResource("BTextColor");
                codeLabel.FontFamily = (string)FindResource("BoldFont");
                detailsLayout.Children.Add(codeLabel);

                var rateLabel = new Label();
                // The Amount converter runs on RATE first, with parameter "Amt", and StringFormat
                // then wraps its result; for example a converted "150.00" shows as "Rate: 150.00".
                rateLabel.SetBinding(Label.TextProperty, new Binding { Converter = (IValueConverter)FindResource("Amount"), ConverterParameter = "Amt", StringFormat = "Rate: {0}", Path = "RATE" });
                // Visibility is driven by the same RATE value through the stringNull converter
                // with "N", so whether the rate line appears depends on that converter's result
                // for the rate.
                rateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N", Path = "RATE" });
                rateLabel.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                rateLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                rateLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                rateLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                rateLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                rateLabel.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                rateLabel.TextColor = (Color)FindResource("BTextColor");
                rateLabel.FontFamily = (string)FindResource("NormalFont");
                detailsLayout.Children.Add(rateLabel);

                var stockFrame = new Frame();
                stockFrame.SetValue(Layout.IsClippedToBoundsProperty, true);
                stockFrame.SetValue(Frame.HasShadowProperty, false);
                stockFrame.SetValue(Layout.PaddingProperty, new Thickness(0.0));
                // Unlike the card, the badge color is fixed from the CartColor1 resource and not
                // bound to the item.
                stockFrame.BackgroundColor = (Color)FindResource("CartColor1");
                stockFrame.SetValue(Frame.CornerRadiusProperty, 15f);
                stockFrame.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 5.0, 0.0));
                stockFrame.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                // The frame and its label bind visibility to INSTOCK through stringNull with "N1",
                // so the badge background and its fixed text show or hide together.
                stockFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N1", Path = "INSTOCK" });

                var stockLabel = new Label();
                // The badge text is constant; the item's data only decides whether it is visible.
                stockLabel.SetValue(Label.TextProperty, "Out of Stock");
                stockLabel.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                stockLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stockLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                stockLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stockLabel.SetValue(Label.TextColorProperty, Color.White);
                stockLabel.FontFamily = (string)FindResource("BoldFont");
                stockLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stockLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N1", Path = "INSTOCK" });
                // The label becomes the badge's content, and the badge is placed last in the
                // details column, under the rate.
                stockFrame.SetValue(ContentView.ContentProperty, stockLabel);
                detailsLayout.Children.Add(stockFrame);

                rowLayout.Children.Add(detailsLayout);
                // The row layout goes into the card and the card becomes the cell's view; until
                // this step the built views are not attached to the cell.
                cardFrame.SetValue(ContentView.ContentProperty, rowLayout);
                cell.View = cardFrame;
                return cell;
            }

            /// <summary>
            /// Returns the first match for key among parentValues, otherwise the entry in
            /// Application.Current.Resources; for example, a "GrayColor" defined on the page wins
            /// over the application's. If neither defines the key, the application dictionary's
            /// indexer throws, and callers cast the result directly, so a value of the wrong type
            /// also throws.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Elements with no Resources dictionary are skipped, not treated as a miss
                        // for the whole search.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
