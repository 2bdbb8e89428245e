/*
 * Builds a rounded, framed list cell whose label binds to a Heading property, styled from
 * resources looked up on the page, then the application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Product : ContentPage
	{
		private ViewCell CreateHeadingCell()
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
				FontFamily = (string)FindStaticResource("BoldFont"),
				MaxLines = 2
			};
			// The binding resolves against the cell's binding context, so each cell shows its own
			// item's Heading.
			heading.SetBinding(Label.TextProperty, "Heading");
			Grid.SetColumn(heading, 1);

			// Unboxing a null result to Color throws, so titleColor and GrayColor must exist in
			// one of the two dictionaries.
			var frame = new Frame
			{
				IsClippedToBounds = true,
				HasShadow = false,
				Padding = new Thickness(0),
				BackgroundColor = (Color)FindStaticResource("titleColor"),
				CornerRadius = 20,
				HeightRequest = 15,
				BorderColor = (Color)FindStaticResource("GrayColor"),
				Margin = new Thickness(5),
				Content = heading
			};

			return new ViewCell { View = frame };
		}

		private object FindStaticResource(string key)
		{
			// Page resources win over application resources with the same key, and a key found in
			// neither yields null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
