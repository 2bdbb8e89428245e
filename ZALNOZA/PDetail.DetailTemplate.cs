/*
 * Builds the product detail view in code as a data template: a table holding one cell of
 * caption/value rows bound to product fields, followed by a two-column button bar. CreateRow pairs
 * a caption with a value view. Optional rows, their separators and the right-hand buttons get an
 * IsVisible binding from CreateVisibilityBinding, which passes a parameter ("N", "N1" or null) to
 * the "stringNull" converter. Fonts, colors and converters come from FindResource, which checks
 * the page's resources before the application's.
 */
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDetail : ContentPage
    {
        /// <summary>
        /// The DataTemplate factory runs each time the template is applied, so every item gets its
        /// own views, and all paths bind against that item's BindingContext.
        /// </summary>
        private DataTemplate CreateDetailTemplate()
        {
            return new DataTemplate(() =>
            {
                var details = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(25, 10, 25, 5)
                };

                // The fixed 400 by 60 size with MaxLines 3 gives long product names a fixed block.
                var nameLabel = new Label
                {
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = (string)FindResource("BoldFont"),
                    MaxLines = 3,
                    WidthRequest = 400,
                    HeightRequest = 60
                };
                nameLabel.SetBinding(Label.TextProperty, "PRD_NAME");
                details.Children.Add(nameLabel);
                // A null path adds no visibility binding, so this separator and the ones under the
                // next three rows always show.
                details.Children.Add(CreateSeparator(null, null));

                // The code, category and sub category rows have no visibility binding and are
                // always shown.
                details.Children.Add(CreateRow("CODE ", CreateValueLabel("PRD_CODE", null)));
                details.Children.Add(CreateSeparator(null, null));

                details.Children.Add(CreateRow("CATEGORY ", CreateValueLabel("CATEGORY", null)));
                details.Children.Add(CreateSeparator(null, null));

                details.Children.Add(CreateRow("SUB CATEGORY ", CreateValueLabel("SUBCATG", null)));
                details.Children.Add(CreateSeparator(null, null));

                var rateLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.Black,
                    FontFamily = (string)FindResource("BoldFont"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The rate text goes through the "Amount" converter with "Amt" as its parameter.
                rateLabel.SetBinding(Label.TextProperty, new Binding("RATE", BindingMode.Default, (IValueConverter)FindResource("Amount"), "Amt"));
                // The label (null parameter) and its row ("N" parameter) get separate visibility
                // bindings on RATE, so either can be hidden on its own.
                rateLabel.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("RATE", null));
                var rateRow = CreateRow("RATE ", rateLabel);
                rateRow.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("RATE", "N"));
                details.Children.Add(rateRow);
                // Each separator uses the same path and parameter as the row above it, so they
                // hide and show together.
                details.Children.Add(CreateSeparator("RATE", "N"));

                var hsnRow = CreateRow("HSN CODE ", CreateValueLabel("HSN_SC", null));
                // Unlike the other optional rows, HSN visibility uses a null converter parameter.
                hsnRow.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("HSN_SC", null));
                details.Children.Add(hsnRow);
                details.Children.Add(CreateSeparator("HSN_SC", null));

                // "{0} %" appends a percent sign, so a GSTTAX of 18 shows as "18 %".
                var gstRow = CreateRow("GST ", CreateValueLabel("GSTTAX", "{0} %"));
                gstRow.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("GSTTAX", "N"));
                details.Children.Add(gstRow);
                details.Children.Add(CreateSeparator("GSTTAX", "N"));

                var balanceLabel = new Label { FontSize = 14, TextColor = Color.Black, FontFamily = (string)FindResource("BoldFont") };
                balanceLabel.SetBinding(Label.TextProperty, "BALANCE");
                var unitLabel = new Label { FontSize = 14, TextColor = Color.Black, FontFamily = (string)FindResource("BoldFont") };
                unitLabel.SetBinding(Label.TextProperty, "PRD_UNIT");
                // Balance and unit sit side by side in one horizontal stack, pushed to the right
                // of the row by EndAndExpand.
                var stockValue = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                stockValue.Children.Add(balanceLabel);
                stockValue.Children.Add(unitLabel);
                var stockRow = CreateRow("STOCK ", stockValue);
                stockRow.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("BALANCE", "N"));
                details.Children.Add(stockRow);
                details.Children.Add(CreateSeparator("BALANCE", "N"));

                var discountRow = CreateRow("DISCOUNT ", CreateValueLabel("DISC", "{0} %"));
                discountRow.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("DISC", "N"));
                details.Children.Add(discountRow);
                details.Children.Add(CreateSeparator("DISC", "N"));

                // A zero-spacing, zero-margin wrapper, so the details stack's own 25/10/25/5
                // margin sets the padding inside the cell.
                var cellContent = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0),
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                cellContent.Children.Add(details);

                // One section with one ViewCell; HasUnevenRows on the table lets that cell take
                // the height of its content.
                var section = new TableSection();
                section.Add(new ViewCell { View = cellContent });
                var tableRoot = new TableRoot();
                tableRoot.Add(section);

                var table = new TableView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HasUnevenRows = true,
                    Root = tableRoot
                };

                // The button bar's background shows through the 2-unit column gap, and the -2
                // margin lets the bar reach slightly past the page edges.
                var buttons = new Grid
                {
                    ColumnSpacing = 2,
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)FindResource("titleColor3"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(-2),
                    HeightRequest = 175
                };
                // Two 0.5-star columns split the width equally, each taking half.
                buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                var moreButton = CreateButton("More Details", "titleColor");
                Grid.SetColumn(moreButton, 0);
                // Both buttons use handlers defined elsewhere in this partial class.
                moreButton.Clicked += Button_Clicked;
                buttons.Children.Add(moreButton);

                var bookButton = CreateButton("Book Now", "titleColor");
                Grid.SetColumn(bookButton, 1);
                bookButton.Clicked += Button_Clicked_2;
                // "Book Now" and "No STOCK" share column 1, and both bind to INSTOCK with
                // parameters "N" and "N1". What each shows depends on how the converter treats
                // each parameter.
                bookButton.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("INSTOCK", "N"));
                buttons.Children.Add(bookButton);

                var noStockButton = CreateButton("No STOCK", "titleColor3");
                Grid.SetColumn(noStockButton, 1);
                noStockButton.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding("INSTOCK", "N1"));
                buttons.Children.Add(noStockButton);

                var page = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                page.Children.Add(table);
                page.Children.Add(buttons);
                return page;
            });
        }

        /// <summary>
        /// Builds a horizontal row with a caption label first and then the value. Value views use
        /// EndAndExpand, which pushes them to the right edge.
        /// </summary>
        private StackLayout CreateRow(string caption, View value)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label
            {
                Text = caption,
                FontSize = 12,
                FontFamily = (string)FindResource("NormalFont")
            });
            row.Children.Add(value);
            return row;
        }

        /// <summary>
        /// With a null stringFormat, the value shows as it is bound. Otherwise the format wraps it,
        /// for example "{0} %".
        /// </summary>
        private Label CreateValueLabel(string path, string stringFormat)
        {
            var label = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = (string)FindResource("BoldFont")
            };
            label.SetBinding(Label.TextProperty, new Binding(path, BindingMode.Default, null, null, stringFormat));
            return label;
        }

        /// <summary>
        /// When visiblePath is null, no binding is set and the separator stays visible, so
        /// parameter is only used with a path.
        /// </summary>
        private BoxView CreateSeparator(string visiblePath, string parameter)
        {
            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = (Color)FindResource("GrayColor")
            };
            if (visiblePath != null)
                separator.SetBinding(VisualElement.IsVisibleProperty, CreateVisibilityBinding(visiblePath, parameter));
            return separator;
        }

        /// <summary>
        /// colorKey picks the background from resources: "titleColor" for actionable buttons,
        /// "titleColor3" for the stock notice.
        /// </summary>
        private Button CreateButton(string text, string colorKey)
        {
            return new Button
            {
                Text = text,
                BackgroundColor = (Color)FindResource(colorKey),
                TextColor = Color.White,
                FontFamily = (string)FindResource("BoldFont"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Every visibility binding uses the shared "stringNull" converter. The parameter is passed
        /// as its ConverterParameter, so the same path can give different results.
        /// </summary>
        private Binding CreateVisibilityBinding(string path, string parameter)
        {
            return new Binding(path, BindingMode.Default, (IValueConverter)FindResource("stringNull"), parameter);
        }

        /// <summary>
        /// Page resources are checked first, so a page-level key overrides an application-level one
        /// with the same name. Each step checks for null before the lookup, and a key found in
        /// neither returns null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
