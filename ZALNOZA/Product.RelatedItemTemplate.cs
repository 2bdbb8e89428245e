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
        private sealed partial class ey
        {
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var __nameScope = new NameScope();
                NameScope.SetNameScope(cell, __nameScope);

                var cardFrame = new Frame();
                cardFrame.SetValue(Layout.IsClippedToBoundsProperty, true);
                cardFrame.SetValue(Frame.HasShadowProperty, false);
                cardFrame.SetValue(Layout.PaddingProperty, new Thickness(0.0));
                cardFrame.SetValue(Frame.CornerRadiusProperty, 20f);
                cardFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding { Converter = (IValueConverter)FindResource("ColorConvert"), ConverterParameter = "N", Path = "BACKCOLOR" });
                cardFrame.SetValue(Frame.OutlineColorProperty, (Color)new OnPlatform<Color> { Android = (Color)FindResource("GrayColor"), iOS = (Color)FindResource("GrayColor") });
                cardFrame.SetValue(View.MarginProperty, (Thickness)new OnPlatform<Thickness> { Android = new Thickness(5.0), iOS = new Thickness(5.0) });

                var rowLayout = new StackLayout();
                rowLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                rowLayout.SetValue(Layout.PaddingProperty, new Thickness(5.0));
                rowLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                rowLayout.SetValue(StackLayout.SpacingProperty, 0.0);

                var __cachedImage = new CachedImage();
                __cachedImage.SetBinding(CachedImage.SourceProperty, new Binding { Path = "TIMG" });
                __cachedImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                __cachedImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                __cachedImage.SetValue(VisualElement.HeightRequestProperty, 50.0);
                __cachedImage.SetValue(VisualElement.WidthRequestProperty, 80.0);
                __cachedImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
                __cachedImage.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                __cachedImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.png"));
                __cachedImage.SetValue(CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("noimg.png"));
                __cachedImage.SetValue(CachedImage.CacheDurationProperty, global::System.TimeSpan.Parse("500.00:00:00"));
                __cachedImage.SetValue(CachedImage.BitmapOptimizationsProperty, false);
                rowLayout.Children.Add(__cachedImage);

                var detailsLayout = new StackLayout();
                detailsLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                detailsLayout.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                detailsLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                detailsLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                detailsLayout.SetValue(StackLayout.SpacingProperty, 0.0);

                var __labelPRD_NAME = new Label();
                __labelPRD_NAME.SetBinding(Label.TextProperty, new Binding { Path = "PRD_NAME" });
                __labelPRD_NAME.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("16"));
                __labelPRD_NAME.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                __labelPRD_NAME.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                __labelPRD_NAME.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __labelPRD_NAME.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
                __labelPRD_NAME.TextColor = (Color)FindResource("BTextColor");
                __labelPRD_NAME.FontFamily = (string)FindResource("BoldFont");
                detailsLayout.Children.Add(__labelPRD_NAME);

                var __labelPRD_CODE = new Label();
                __labelPRD_CODE.SetBinding(Label.TextProperty, new Binding { StringFormat = "Code: {0}", Path = "PRD_CODE" });
                __labelPRD_CODE.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                __labelPRD_CODE.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                __labelPRD_CODE.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                __labelPRD_CODE.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                __labelPRD_CODE.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __labelPRD_CODE.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                __labelPRD_CODE.TextColor = (Color)FindResource("BTextColor");
                __labelPRD_CODE.FontFamily = (string)FindResource("BoldFont");
                detailsLayout.Children.Add(__labelPRD_CODE);

                var __labelAMOUNT1 = new Label();
                __labelAMOUNT1.SetBinding(Label.TextProperty, new Binding { Converter = (IValueConverter)FindResource("Amount"), ConverterParameter = "Amt", StringFormat = "Rate: {0}", Path = "RATE" });
                __labelAMOUNT1.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N", Path = "RATE" });
                __labelAMOUNT1.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                __labelAMOUNT1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                __labelAMOUNT1.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                __labelAMOUNT1.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                __labelAMOUNT1.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                __labelAMOUNT1.SetValue(View.MarginProperty, new Thickness(5.0, 0.0, 0.0, 0.0));
                __labelAMOUNT1.TextColor = (Color)FindResource("BTextColor");
                __labelAMOUNT1.FontFamily = (string)FindResource("NormalFont");
                detailsLayout.Children.Add(__labelAMOUNT1);

                var stockFrame = new Frame();
                stockFrame.SetValue(Layout.IsClippedToBoundsProperty, true);
                stockFrame.SetValue(Frame.HasShadowProperty, false);
                stockFrame.SetValue(Layout.PaddingProperty, new Thickness(0.0));
                stockFrame.BackgroundColor = (Color)FindResource("CartColor1");
                stockFrame.SetValue(Frame.CornerRadiusProperty, 15f);
                stockFrame.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 5.0, 0.0));
                stockFrame.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stockFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N1", Path = "INSTOCK" });

                var stockLabel = new Label();
                stockLabel.SetValue(Label.TextProperty, "Out of Stock");
                stockLabel.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
                stockLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stockLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                stockLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stockLabel.SetValue(Label.TextColorProperty, Color.White);
                stockLabel.FontFamily = (string)FindResource("BoldFont");
                stockLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stockLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Converter = (IValueConverter)FindResource("stringNull"), ConverterParameter = "N1", Path = "INSTOCK" });
                stockFrame.SetValue(ContentView.ContentProperty, stockLabel);
                detailsLayout.Children.Add(stockFrame);

                rowLayout.Children.Add(detailsLayout);
                cardFrame.SetValue(ContentView.ContentProperty, rowLayout);
                cell.View = cardFrame;
                return cell;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
