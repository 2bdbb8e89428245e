/*
 * Builds the row template for a product list. The factory lambda creates a new set of controls for
 * each cell and binds them by property name to that row's item: name, code, rate, stock state and
 * thumbnail. Colors, fonts and value converters are read from Application.Current.Resources each
 * time a cell is built, so those keys must be present by then. The result is a horizontal row
 * inside a rounded, outlined frame, wrapped in a ViewCell.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
	public partial class Product : ContentPage
	{
		public class CustomDataTemplate
		{
			public DataTemplate LoadDataTemplate()
			{
				// The lambda runs once per created cell, so no view is shared between rows, and
				// each binding resolves against that row's own BindingContext.
				var dataTemplate = new DataTemplate(() =>
				{
					Label lblName = new Label
					{
						Font = Font.SystemFontOfSize(16),
						FontAttributes = FontAttributes.Bold,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.CharacterWrap,
						TextColor = (Color)Application.Current.Resources["BTextColor"],
						FontFamily = (string)Application.Current.Resources["BoldFont"]
					};
					lblName.SetBinding(Label.TextProperty, "PRD_NAME");

					Label lblCode = new Label
					{
						Font = Font.SystemFontOfSize(14),
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						Margin = new Thickness(5, 0, 0, 0),
						TextColor = (Color)Application.Current.Resources["BTextColor"],
						FontFamily = (string)Application.Current.Resources["BoldFont"]
					};
					// The format is applied to the bound value, so a PRD_CODE of "A12" is shown as
					// "Code: A12".
					lblCode.SetBinding(Label.TextProperty, new Binding("PRD_CODE", stringFormat: "Code: {0}"));


					Label lblRate = new Label
					{
						Font = Font.SystemFontOfSize(14),
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						Margin = new Thickness(5, 0, 0, 0),
						TextColor = (Color)Application.Current.Resources["BTextColor"],
						FontFamily = (string)Application.Current.Resources["NormalFont"]
					};
					// The "Amount" converter runs first with parameter "Amt", and its result is
					// then placed into "Rate: {0}".
					lblRate.SetBinding(Label.TextProperty,new Binding("RATE",stringFormat: "Rate: {0}",converter:(IValueConverter)Application.Current.Resources["Amount"],converterParameter:"Amt"));
					// Visibility comes from the same RATE value passed through the "stringNull"
					// converter, whose result must be a bool because IsVisible is a boolean
					// property.
					lblRate.SetBinding(Label.IsVisibleProperty,new Binding("RATE",converter:(IValueConverter)Application.Current.Resources["stringNull"],converterParameter:"N"));

					Frame frmInStock = new Frame
					{
						IsClippedToBounds = true,
						HasShadow=false,
						Padding=0,
						BackgroundColor = (Color)Application.Current.Resources["CartColor"],
						CornerRadius=15,
						Margin=new Thickness(0,0,5,0),
						VerticalOptions=LayoutOptions.Center
					};
					// The frame and the label inside it share the same INSTOCK binding, converter
					// and parameter, so the badge and its text are always shown or hidden
					// together.
					frmInStock.SetBinding(Frame.IsVisibleProperty, new Binding("INSTOCK", converter: (IValueConverter)Application.Current.Resources["stringNull"], converterParameter: "N1"));

					// The text is fixed. Only its visibility follows the item.
					Label lblInStock = new Label
					{
						
						Text="Out of Stock",
						Font = Font.SystemFontOfSize(14),
						HorizontalTextAlignment = TextAlignment.Center,                        
						HorizontalOptions=LayoutOptions.CenterAndExpand,
						VerticalOptions=LayoutOptions.Center,
						TextColor=Color.White,
						FontFamily=(string)Application.Current.Resources["BoldFont"],
						VerticalTextAlignment = TextAlignment.Center
					};
					lblInStock.SetBinding(Label.IsVisibleProperty, new Binding("INSTOCK", converter: (IValueConverter)Application.Current.Resources["stringNull"], converterParameter: "N1"));
					frmInStock.Content=lblInStock;


					// The thumbnail comes from TIMG. The placeholder images are shown while it
					// loads and when it fails to load, and fetched images are kept in the cache
					// for 500 days.
					FFImageLoading.Forms.CachedImage img = new FFImageLoading.Forms.CachedImage();
					img.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "TIMG");
					img.HorizontalOptions=LayoutOptions.FillAndExpand;
					img.VerticalOptions=LayoutOptions.FillAndExpand;
					img.HeightRequest=50;
					img.WidthRequest=80;
					img.DownsampleToViewSize=true;
					img.Margin = new Thickness(5, 0, 0, 0);
					img.LoadingPlaceholder = "loading.png";
					img.ErrorPlaceholder = "noimg.png";
					img.CacheDuration = TimeSpan.FromDays(500);
					img.BitmapOptimizations = false;

					// Zero spacing with 5-unit padding keeps the image and the info column close
					// together within the row.
					StackLayout outerStackLayout = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions=LayoutOptions.FillAndExpand,
						Padding = new Thickness(5),
						Spacing=0
					};


					outerStackLayout.Children.Add(img);

					StackLayout Infostack = new StackLayout
					{

						Orientation=StackOrientation.Vertical,
						Margin = new Thickness(5, 0, 0, 0),
						HorizontalOptions=LayoutOptions.StartAndExpand,
						VerticalOptions=LayoutOptions.CenterAndExpand,
						Spacing=0
					};
					// The order in which children are added sets the top-to-bottom order: name,
					// code, rate, then the stock badge.
					Infostack.Children.Add(lblName);
					Infostack.Children.Add(lblCode);
					Infostack.Children.Add(lblRate);
					Infostack.Children.Add(frmInStock);
					outerStackLayout.Children.Add(Infostack);

					// IsClippedToBounds makes the content follow the 20-unit rounded corners
					// instead of drawing over them.
					Frame MainFrame = new Frame()
					{

						IsClippedToBounds = true,
						HasShadow = false,
						OutlineColor = (Color)Application.Current.Resources["GrayColor"],
						Margin = new Thickness(5),
						Padding = 0,
						CornerRadius = 20



					};
					MainFrame.Content = outerStackLayout;
					return new ViewCell { View = MainFrame };
				});
				return dataTemplate;
			}
		}
	}
}
