/*
 * Builds the view for one search-result row: a rounded, outlined frame holding a cached thumbnail
 * bound to TIMG, followed by two alternative content blocks. Both blocks bind their visibility to
 * SCATGYESNO through the same "stringNull" converter, with parameters "N1" and "N". This lets the
 * converter decide per item which block appears. The first block shows product name, code,
 * category, subcategory and an out-of-stock badge. The second shows a name with a count badge.
 * Styling values (colors, fonts, converters) come from application resources through the Resource
 * helper, which falls back to the type's default when a key is absent.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ZALNOZA {
    public partial class Search : global::Xamarin.Forms.ContentPage {

        private sealed partial class ResultCellTemplate {

            /// <summary>
            /// Each call creates a fresh ViewCell and control tree, so rows never share view
            /// instances. It returns object so it can act as a template factory. Bindings are left
            /// unresolved here and resolve against whichever item the cell is later bound to.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();

                var frm = new Frame {
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    CornerRadius = 20f
                };
                #pragma warning disable 618
                // The Android/iOS setters of OnPlatform are obsolete, hence the suppressed warning
                // 618. Both platforms get identical values, and other platforms fall back to the
                // default Color and Thickness.
                var outlineColor = new OnPlatform<Color>();
                outlineColor.Android = Resource<Color>("GrayColor");
                outlineColor.iOS = Resource<Color>("GrayColor");
                frm.OutlineColor = outlineColor;
                var margin = new OnPlatform<Thickness>();
                margin.Android = new Thickness(5);
                margin.iOS = new Thickness(5);
                #pragma warning restore 618
                frm.Margin = margin;

                var stLayout3 = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // DownsampleToViewSize decodes the image at roughly the 60x50 requested size
                // rather than full resolution. The two placeholders are file names converted to
                // ImageSource, shown while TIMG loads or when it fails. Downloaded images stay
                // cached for 500 days.
                var img = new CachedImage {
                    HeightRequest = 50,
                    WidthRequest = 60,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.png"),
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("noimg.png"),
                    BitmapOptimizations = false,
                    CacheDuration = TimeSpan.FromDays(500)
                };
                img.SetBinding(CachedImage.SourceProperty, new Binding("TIMG"));
                stLayout3.Children.Add(img);

                // Product layout
                var stLayout1 = new StackLayout {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 0
                };
                // The visibility of this product block depends on the converter's result for
                // SCATGYESNO with parameter "N1". The named-entry block uses the same source with
                // "N", so the two parameters together choose which block a row shows.
                stLayout1.SetBinding(VisualElement.IsVisibleProperty, new Binding("SCATGYESNO", converter: Resource<IValueConverter>("stringNull"), converterParameter: "N1"));

                var lblMain = new Label {
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontFamily = Resource<string>("BoldFont")
                };
                lblMain.SetBinding(Label.TextProperty, new Binding("PRD_NAME"));
                stLayout1.Children.Add(lblMain);

                var lblCode = new Label {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 0),
                    TextColor = Resource<Color>("BTextColor"),
                    FontFamily = Resource<string>("BoldFont")
                };
                // The code is prefixed through stringFormat, so a PRD_CODE of "A12" displays as
                // "Code: A12".
                lblCode.SetBinding(Label.TextProperty, new Binding("PRD_CODE", stringFormat: "Code: {0}"));
                stLayout1.Children.Add(lblCode);

                // Each caption label pairs fixed caption text with the bound value, for example
                // "Category : " followed by the item's CATEGORY.
                stLayout1.Children.Add(CreateCaptionLabel("Category : ", "CATEGORY"));
                stLayout1.Children.Add(CreateCaptionLabel("Sub Category : ", "SUBCATG"));

                var frmStock = new Frame {
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    BackgroundColor = Resource<Color>("CartColor1"),
                    CornerRadius = 15f,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // The badge frame and its label carry identical INSTOCK bindings, so the rounded
                // background and the "Out of Stock" text appear or disappear together.
                frmStock.SetBinding(VisualElement.IsVisibleProperty, new Binding("INSTOCK", converter: Resource<IValueConverter>("stringNull"), converterParameter: "N1"));

                var lblOutStock = new Label {
                    Text = "Out of Stock",
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    FontFamily = Resource<string>("BoldFont"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblOutStock.SetBinding(VisualElement.IsVisibleProperty, new Binding("INSTOCK", converter: Resource<IValueConverter>("stringNull"), converterParameter: "N1"));
                frmStock.Content = lblOutStock;
                stLayout1.Children.Add(frmStock);
                stLayout3.Children.Add(stLayout1);

                // Named entry layout
                var stLayout2 = new StackLayout {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                };
                // This is the complementary block to the product layout: same SCATGYESNO source
                // and converter, but parameter "N". Its horizontal orientation places the name and
                // the count badge side by side.
                stLayout2.SetBinding(VisualElement.IsVisibleProperty, new Binding("SCATGYESNO", converter: Resource<IValueConverter>("stringNull"), converterParameter: "N"));
                stLayout2.Orientation = StackOrientation.Horizontal;

                var lblName = new Label {
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 5),
                    TextColor = Resource<Color>("BTextColor"),
                    FontFamily = Resource<string>("BoldFont"),
                    MaxLines = 2
                };
                lblName.SetBinding(Label.TextProperty, new Binding("NAME"));
                Grid.SetColumn(lblName, 1);
                stLayout2.Children.Add(lblName);

                // EndAndExpand pushes this 50x30 count badge to the right edge, while the name
                // label takes the remaining width on the left.
                var frm2 = new Frame {
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    BackgroundColor = Resource<Color>("titleColor5"),
                    WidthRequest = 50,
                    CornerRadius = 15f,
                    Margin = new Thickness(0, 0, 5, 0),
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                var lblCnt = new Label {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    FontFamily = Resource<string>("BoldFont"),
                    HeightRequest = 20,
                    WidthRequest = 30,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The "00" custom format pads a numeric CNT to at least two digits: 7 shows as
                // "07", while 123 stays "123".
                lblCnt.SetBinding(Label.TextProperty, new Binding("CNT", stringFormat: "{0:00}"));
                frm2.Content = lblCnt;
                stLayout2.Children.Add(frm2);
                stLayout3.Children.Add(stLayout2);

                // The nesting is assembled from the inside out: thumbnail plus both blocks in the
                // horizontal row, the row inside the outlined frame, and the frame as the cell's
                // view.
                frm.Content = stLayout3;
                cell.View = frm;
                return cell;
            }

            /// <summary>
            /// Combines two spans in one label so caption and value share a line but differ in
            /// style: the caption uses NormalFont, and the value is bold and black. For example,
            /// ("Sub Category : ", "SUBCATG") with SUBCATG "Boots" renders "Sub Category : Boots".
            /// </summary>
            private static Label CreateCaptionLabel(string caption, string path) {
                var captionSpan = new Span {
                    Text = caption,
                    FontSize = 14,
                    FontFamily = Resource<string>("NormalFont")
                };
                var valueSpan = new Span {
                    TextColor = Color.Black,
                    FontSize = 14,
                    FontFamily = Resource<string>("BoldFont")
                };
                // Only the value span is bound. The caption text is fixed at creation, so one
                // helper serves every caption/property pair.
                valueSpan.SetBinding(Span.TextProperty, new Binding(path));

                var formatted = new FormattedString();
                formatted.Spans.Add(captionSpan);
                formatted.Spans.Add(valueSpan);
                return new Label { FormattedText = formatted };
            }

            /// <summary>
            /// Looks up a key in the current application's resource dictionary and casts it to T.
            /// </summary>
            private static T Resource<T>(string key) {
                object value;
                // All three checks must pass: an application exists, the key is present, and the
                // stored value is actually a T. This avoids an invalid cast when a key holds a
                // different type.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) && value is T)
                    return (T)value;
                // A missing or mistyped resource yields default(T): null for strings and
                // converters, and the zero-initialized struct for Color. Layout code therefore
                // keeps running, but with unstyled values.
                return default(T);
            }
        }
    }
}
