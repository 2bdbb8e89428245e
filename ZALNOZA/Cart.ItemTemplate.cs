/*
 * Builds, in code, the list cell that shows one cart entry: a rounded frame holding a product
 * image beside a column of labels and two buttons. Each label and the image bind to a property of
 * the row's binding context, so one template serves every row. Edit and Remove clicks go to the
 * page's OnMore and OnRemove handlers, and each button carries the whole row object. Fonts, colors
 * and converters come from FindStaticResource, which checks the page's resources before the
 * application's.
 */
using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{	
	public partial class Cart : ContentPage
	{	
		private ViewCell CreateCartItemCell()
		{
			// Only Android and iOS count as mobile here; every other platform gets the default
			// outline color and no frame margin.
			bool onMobilePlatform = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS;
			string normalFont = (string)FindStaticResource("NormalFont");
			Color titleColor = (Color)FindStaticResource("titleColor");
			Color crimson = Color.Crimson;

			// Clipping to bounds with a corner radius of 20 keeps the image and buttons inside the
			// rounded corners instead of drawing over them.
			var frame = new Frame
			{
				IsClippedToBounds = true,
				HasShadow = false,
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				CornerRadius = 20f,
				OutlineColor = onMobilePlatform ? (Color)FindStaticResource("titleColor3") : default(Color),
				Margin = onMobilePlatform ? new Thickness(5) : default(Thickness)
			};

			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 1
			};

			// The image is downsampled to its 100 by 100 request and kept in the memory cache for
			// up to 300 days; loading.png shows while it loads and noimg.png if loading fails.
			var productImage = new CachedImage
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 100,
				WidthRequest = 100,
				DownsampleToViewSize = true,
				Margin = new Thickness(5, 0, 0, 0),
				LoadingPlaceholder = "loading.png",
				ErrorPlaceholder = "noimg.png",
				BitmapOptimizations = false,
				Aspect = Aspect.AspectFit,
				CacheType = CacheType.Memory,
				CacheDuration = TimeSpan.FromDays(300)
			};
			productImage.SetBinding(CachedImage.SourceProperty, new Binding("IMAGENAME"));
			rowLayout.Children.Add(productImage);

			var detailsLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(10, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};

			var nameLabel = new Label
			{
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black,
				FontFamily = normalFont
			};
			nameLabel.SetBinding(Label.TextProperty, new Binding("PRD_NAME"));
			detailsLayout.Children.Add(nameLabel);

			var codeLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = normalFont,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(5, 0, 0, 0)
			};
			// The binding applies the format to the bound value, so a PRD_CODE of A12 displays as
			// "Code: A12".
			codeLabel.SetBinding(Label.TextProperty, new Binding("PRD_CODE", stringFormat: "Code: {0}"));
			detailsLayout.Children.Add(codeLabel);

			var dateLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = normalFont,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(5, 0, 0, 0)
			};
			dateLabel.SetBinding(Label.TextProperty, new Binding("BILLDATE", stringFormat: "Date: {0}"));
			detailsLayout.Children.Add(dateLabel);

			var amountLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};

			var quantityLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontFamily = normalFont,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(5, 0, 0, 0)
			};
			// The trailing "=" joins this label to the amount label beside it, so a QTY of 3 reads
			// "3 =" followed by the converted amount.
			quantityLabel.SetBinding(Label.TextProperty, new Binding("QTY", stringFormat: "{0} ="));
			amountLayout.Children.Add(quantityLabel);

			var amountLabel = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontFamily = normalFont,
				TextColor = Color.Black
			};
			// The amount text is whatever the "Amount" resource converter returns for AMT with the
			// parameter "Amt"; no string format is applied here.
			amountLabel.SetBinding(Label.TextProperty, new Binding("AMT", converter: (IValueConverter)FindStaticResource("Amount"), converterParameter: "Amt"));
			amountLayout.Children.Add(amountLabel);
			detailsLayout.Children.Add(amountLayout);

			var remarksLabel = new Label
			{
				FontFamily = normalFont
			};
			remarksLabel.SetBinding(Label.TextProperty, new Binding("REMARKS", stringFormat: "Remarks : {0}"));
			// REMARKS is bound twice: once for the text and once, through the "stringNull"
			// converter, for visibility, so whether the remarks line shows depends on that
			// converter's result for the same value.
			remarksLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("REMARKS", converter: (IValueConverter)FindStaticResource("stringNull")));
			detailsLayout.Children.Add(remarksLabel);

			var buttonGrid = new Grid
			{
				ColumnSpacing = 10,
				Padding = new Thickness(5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5)
			};
			// Star widths are relative, so two columns of 0.4 each split the grid width evenly
			// between the two buttons.
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });

			var editButton = new Button
			{
				Text = "Edit",
				TextColor = titleColor,
				FontFamily = normalFont,
				BackgroundColor = Color.Transparent,
				CornerRadius = 20,
				BorderColor = titleColor,
				BorderWidth = 1
			};
			Grid.SetColumn(editButton, 0);
			editButton.Clicked += OnMore;
			// Binding to "." passes the row's binding context itself as the command parameter, so
			// the click handler can read the selected item from the sending button.
			editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
			buttonGrid.Children.Add(editButton);

			var removeButton = new Button
			{
				Text = "Remove",
				BackgroundColor = Color.Transparent,
				TextColor = crimson,
				FontFamily = normalFont,
				BorderColor = crimson,
				CornerRadius = 20,
				BorderWidth = 1
			};
			Grid.SetColumn(removeButton, 1);
			removeButton.Clicked += OnRemove;
			removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
			buttonGrid.Children.Add(removeButton);

			detailsLayout.Children.Add(buttonGrid);
			rowLayout.Children.Add(detailsLayout);
			frame.Content = rowLayout;

			return new ViewCell { View = frame };
		}

		/// <summary>
		/// The page's own dictionary is checked first, so a page resource overrides an application
		/// resource with the same key; a key found in neither makes the application dictionary's
		/// indexer throw KeyNotFoundException.
		/// </summary>
		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
