// Stand-in for the platform renderer: the front page as text, with a number on each thing a finger can use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Xamarin.Forms
{
    public sealed partial class Screen
    {
        // A usable thing: a view (button, field, tappable or swipeable view) or a list row.
        sealed class UsableThing
        {
            public View View;
            public ListView List;
            public ListRow Row;
        }

        readonly List<UsableThing> things = new List<UsableThing>();
        bool numbering;

        UsableThing Thing(int n)
        {
            Render();
            if (n < 1 || n > things.Count)
                throw new ArgumentException($"Nothing usable is numbered {n}.");
            return things[n - 1];
        }

        static void Activate(UsableThing thing)
        {
            switch (thing.View)
            {
                case null:
                    thing.List.Tap(thing.Row);
                    break;
                case Button button:
                    button.SendClicked();
                    break;
                case ImageButton button:
                    button.SendClicked();
                    break;
                case InputView input:
                    input.Focus();
                    break;
                default:
                    foreach (var tap in thing.View.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(thing.View);
                    break;
            }
        }

        string Number(UsableThing thing)
        {
            if (!numbering)
                return null;
            things.Add(thing);
            return $"[{things.Count}] ";
        }

        string Render()
        {
            things.Clear();
            numbering = TopDialog == null;
            var lines = new List<string>();
            var app = Application.Current;
            var page = app?.FrontPage;
            TabbedPage tabs = null;
            NavigationPage navigation = null;
            while (page?.Front != null)
            {
                tabs = page as TabbedPage ?? tabs;
                navigation = page as NavigationPage ?? navigation;
                page = page.Front;
            }
            if (page == null)
                return "(nothing is showing)";
            if (tabs != null)
                lines.Add("Tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? $"[{p.Title}]" : p.Title)));
            if (navigation != null && NavigationPage.GetHasNavigationBar(page))
            {
                var titleView = NavigationPage.GetTitleView(page);
                lines.AddRange(titleView != null ? Lines(titleView, true) : new List<string> { $"== {page.Title} ==" });
                lines.Add(new string('-', 40));
            }
            if (page is ContentPage content)
                lines.AddRange(Lines(content.Content, true));
            lock (dialogs)
                foreach (var dialog in dialogs)
                {
                    lines.Add($"+-- {dialog.Title} --");
                    lines.AddRange(Split(dialog.Message).Select(l => "| " + l));
                    lines.Add(dialog.Choices == null ? "| answer TEXT, or answer cancel" : "| answer " + string.Join(" | ", dialog.Choices));
                }
            return string.Join("\n", lines);
        }

        List<string> Lines(View view, bool enabled)
        {
            var lines = new List<string>();
            if (view == null || !view.IsVisible)
                return lines;
            enabled &= view.IsEnabled;
            var input = view as InputView;
            var usable = view is Button || view is ImageButton || input != null && !input.IsReadOnly
                || view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is SwipeGestureRecognizer);
            var number = usable && enabled ? Number(new UsableThing { View = view }) : null;
            var disabled = usable && !enabled ? " (disabled)" : "";
            switch (view)
            {
                case Label label:
                    lines.AddRange(Split(label.FormattedText?.ToString() ?? label.Text));
                    break;
                case Button button:
                    lines.Add($"<{button.Text}>{disabled}");
                    break;
                case ImageButton button:
                    lines.Add($"<img {Describe(button.Source)}>{disabled}");
                    break;
                case Image image:
                    lines.Add($"[img {Describe(image.Source)}]");
                    break;
                case InputView _:
                    var text = string.IsNullOrEmpty(input.Text) ? (string.IsNullOrEmpty(input.Placeholder) ? "\"\"" : $"({input.Placeholder})")
                        : input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : $"\"{input.Text}\"";
                    lines.Add($"{(input is SearchBar ? "Search" : "Entry")}: {text}{disabled}");
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        lines.Add("(busy...)");
                    break;
                case ListView list:
                    ListLines(list, enabled, lines);
                    break;
                case TableView table:
                    foreach (var cell in table.Root?.Sections.SelectMany(s => s.Cells) ?? Enumerable.Empty<Cell>())
                        lines.AddRange(Lines((cell as ViewCell)?.View, enabled));
                    break;
                case ContentView content:
                    lines.AddRange(Lines(content.Content, enabled));
                    break;
                case ScrollView scroll:
                    lines.AddRange(Lines(scroll.Content, enabled));
                    break;
                case Grid grid:
                    foreach (var row in grid.Children.GroupBy(Grid.GetRow).OrderBy(r => r.Key))
                        lines.AddRange(Join(row.OrderBy(Grid.GetColumn).Select(c => Lines(c, enabled)).ToList(), " | "));
                    break;
                case StackLayout stack when stack.Orientation == StackOrientation.Vertical:
                    lines.AddRange(stack.Children.SelectMany(c => Lines(c, enabled)));
                    break;
                case Layout<View> layout:
                    var children = layout.Children.ToList();
                    var cover = layout is AbsoluteLayout ? children.FindLastIndex(Covers) : -1;
                    lines.AddRange(Join(children.Skip(Math.Max(cover, 0)).Select(c => Lines(c, enabled)).ToList(), " "));
                    break;
            }
            var colours = Colour("bg", view, VisualElement.BackgroundColorProperty) + (view is Label ? Colour("color", view, Label.TextColorProperty) : "");
            if (colours.Length > 0 && lines.Count > 0)
                lines[0] += colours;
            if (number != null)
            {
                if (lines.Count == 0)
                    lines.Add("(tap)");
                lines[0] = number + lines[0];
            }
            return lines;
        }

        void ListLines(ListView list, bool enabled, List<string> lines)
        {
            foreach (var row in list.Rows)
            {
                if (row.IsHeader)
                {
                    lines.AddRange(Lines((row.Cell as ViewCell)?.View, enabled).Select(l => "# " + l));
                    continue;
                }
                var number = enabled ? Number(new UsableThing { List = list, Row = row }) : null;
                var cell = Lines((row.Cell as ViewCell)?.View, enabled);
                lines.Add((number ?? "- ") + (cell.Count > 0 ? cell[0] : "(row)"));
                lines.AddRange(cell.Skip(1).Select(l => "    " + l));
            }
            lines.AddRange(Lines(list.FooterView, enabled));
        }

        // A visible view laid over the whole of an absolute layout hides the views before it.
        static bool Covers(View view)
        {
            var bounds = AbsoluteLayout.GetLayoutBounds(view);
            return view.IsVisible && AbsoluteLayout.GetLayoutFlags(view) == AbsoluteLayoutFlags.All
                && bounds.X == 0 && bounds.Y == 0 && bounds.Width == 1 && bounds.Height == 1;
        }

        // Side by side when each part is one line, else one under the other.
        static List<string> Join(List<List<string>> parts, string separator)
        {
            parts = parts.Where(p => p.Count > 0).ToList();
            return parts.All(p => p.Count == 1) && parts.Count > 0
                ? new List<string> { string.Join(separator, parts.Select(p => p[0])) }
                : parts.SelectMany(p => p).ToList();
        }

        static string Colour(string name, View view, BindableProperty property)
        {
            var colour = (Color)view.GetValue(property);
            return view.HasBinding(property) && !colour.IsDefault && colour.A > 0 ? $" {{{name} {colour.ToHex()}}}" : "";
        }

        static IEnumerable<string> Split(string text) =>
            string.IsNullOrEmpty(text) ? Enumerable.Empty<string>() : text.Replace("\r\n", "\n").Split('\n');

        // Image sources as the renderer loads them: a stream is read once (as the platform would to show it).
        static string Describe(ImageSource source)
        {
            if (source is StreamImageSource stream && stream.Length == null)
            {
                using (var s = stream.Stream())
                {
                    var copy = new MemoryStream();
                    s?.CopyTo(copy);
                    stream.Length = copy.Length;
                }
            }
            return source?.ToString() ?? "none";
        }

        // The number of the thing that owns the first place showing the text: the last number before it on its line,
        // or the list row the line continues.
        static int Find(string screen, string text)
        {
            var row = -1;
            foreach (var line in screen.Split('\n'))
            {
                var numbers = Regex.Matches(line, @"\[(\d+)\] ").Cast<Match>().ToList();
                if (!line.StartsWith("    "))
                    row = numbers.Count > 0 && numbers[0].Index == 0 ? int.Parse(numbers[0].Groups[1].Value) : -1;
                var at = line.IndexOf(text, StringComparison.Ordinal);
                if (at < 0)
                    continue;
                var before = numbers.LastOrDefault(m => m.Index <= at);
                if (before != null)
                    return int.Parse(before.Groups[1].Value);
                if (line.StartsWith("    ") && row > 0)
                    return row;
            }
            return -1;
        }
    }
}
