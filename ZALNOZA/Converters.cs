/*
 * Three one-way value converters for bindings: one turns text or a number into a visibility flag,
 * one formats amounts through App.ConvertText, and one picks a colour, either from a hex string or
 * from an order status. None of them uses the culture it is given, and ConvertBack throws
 * NotSupportedException in all three.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZALNOZA
{
    // Visible when the text is present; "N": when the number is not zero; "N1": when the number is zero.
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            // A failed parse leaves number at 0, so null, empty or non-numeric text counts as
            // zero: "abc" gives false for "N" and true for "N1"; NumberStyles.Any also reads
            // "1,000" as 1000.
            double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double number);
            switch (parameter?.ToString())
            {
                case "N":
                    return number != 0;
                case "N1":
                    return number == 0;
                default:
                    // Whitespace-only text counts as absent.
                    return !string.IsNullOrWhiteSpace(text);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    // Amounts ("Amt", "DbCr" or plain 0.00) through App.ConvertText.
    public class CurConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null returns an empty string without calling App.ConvertText; a missing parameter is
            // passed on as "".
            return value == null ? "" : App.ConvertText("N", value, parameter?.ToString() ?? "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    // "N": a row's hex colour (none: white); no parameter: the colour of an order status.
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString() ?? "";
            if (parameter?.ToString() == "N")
                return string.IsNullOrWhiteSpace(text) ? Color.White : Color.FromHex(text);
            // Statuses are compared after ToUpper, so "pending" and "Pending" both give the orange
            // colour.
            switch (text.ToUpper())
            {
                case "PENDING":
                    return Color.FromHex("#f58121");
                case "CANCELLED":
                    return Color.Red;
                case "DISPATCHED":
                    return Color.Green;
                default:
                    return Color.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
