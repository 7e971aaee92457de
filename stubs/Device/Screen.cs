// Stands in for the phone's or tablet's display and touch screen: walks the page on top (popup, modal page, else the
// main page through its navigation, master/detail and tabs) and writes each visible view on a line, indented by
// nesting, with what a user sees of it; it also notes what can be touched (buttons, tabs, toolbar items, list items,
// views with a tap gesture) and the inputs, for the commands (Commands.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    /// <summary>
    /// Something the user can touch: matched by its own text or name, or by the texts shown inside it.
    /// </summary>
    internal sealed class Target
    {
        public string What;
        public readonly List<string> Own = new List<string>();
        public readonly List<string> Inner = new List<string>();
        public bool Enabled = true;
        public Action Touch;
    }

    /// <summary>
    /// A view the user types in, picks, toggles or refreshes: matched by its name, placeholder or title, or the labels beside it.
    /// </summary>
    internal sealed class Control
    {
        public Element View;
        public bool Enabled;
        public readonly List<string> Own = new List<string>();
        public readonly List<string> Beside = new List<string>();
    }

    /// <summary>
    /// What the screen shows now.
    /// </summary>
    internal sealed class Screen
    {
        private const int MaxText = 160;
        private static readonly Assembly Forms = typeof(View).Assembly;

        private readonly List<string> lines = new List<string>();
        private readonly List<Target> open = new List<Target>();

        /// <summary>
        /// Gets the things that can be touched, inner ones before the ones holding them, in screen order.
        /// </summary>
        public List<Target> Targets { get; } = new List<Target>();

        /// <summary>
        /// Gets the inputs and lists shown, in screen order.
        /// </summary>
        public List<Control> Controls { get; } = new List<Control>();

        /// <summary>
        /// Reads the screen.
        /// </summary>
        public static Screen Capture()
        {
            var screen = new Screen();
            screen.Read();
            return screen;
        }

        /// <summary>
        /// The screen as text, then the dialogs waiting for an answer and the events given.
        /// </summary>
        public string Render(IEnumerable<string> events)
        {
            var text = new StringBuilder();
            foreach (var line in lines)
            {
                text.AppendLine(line);
            }
            foreach (var dialog in UserDialogs.Pending)
            {
                var buttons = string.Concat(dialog.Choices.Select(c => " [" + c + "]"));
                var title = dialog.Title ?? "";
                text.AppendLine(OneLine(dialog.Kind == DialogKind.Alert ? "ALERT " + title + ": " + dialog.Message + buttons : "ACTIONSHEET " + title + ":" + buttons, 600));
            }
            foreach (var e in events)
            {
                text.AppendLine(e);
            }
            return text.ToString().TrimEnd('\n', '\r');
        }

        /// <summary>
        /// Makes a text fit on one line.
        /// </summary>
        public static string OneLine(string text, int max)
        {
            text = Glyphs(text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n").Replace("\t", " ");
            return text.Length > max ? text.Substring(0, max) + "..." : text;
        }

        /// <summary>
        /// Writes the icon-font glyphs (private use characters) as \uXXXX, the way the XAML names them.
        /// </summary>
        public static string Glyphs(string text)
        {
            if (text == null || !text.Any(c => c >= '\uE000' && c <= '\uF8FF'))
            {
                return text;
            }
            return string.Concat(text.Select(c => c >= '\uE000' && c <= '\uF8FF' ? "\\u" + ((int)c).ToString("x4") : c.ToString()));
        }

        /// <summary>
        /// The page on top of the window: the last popup, else the last modal page, else the main page.
        /// </summary>
        public static Page TopPage()
        {
            return (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Application.Current?.TopPage;
        }

        private void Read()
        {
            var app = Application.Current;
            var page = TopPage();
            if (page == null)
            {
                lines.Add("== (no page) ==");
                return;
            }
            string layer = page is PopupPage ? " [popup]" : page != app.MainPage ? " [modal]" : "";
            var toolbar = new List<ToolbarItem>();
            var header = new List<string>();
            while (true)
            {
                toolbar.AddRange(page.ToolbarItems);
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    if (navigation.Stack.Count > 1)
                    {
                        header.Add("NAV: " + string.Join(" > ", navigation.Stack.Select(TitleOf)));
                    }
                    page = navigation.CurrentPage;
                }
                else if (page is MasterDetailPage masterDetail && (masterDetail.Master != null || masterDetail.Detail != null))
                {
                    var master = masterDetail.Master;
                    if (masterDetail.IsPresented && master != null || masterDetail.Detail == null)
                    {
                        page = master;
                    }
                    else
                    {
                        if (master != null)
                        {
                            header.Add("MENU: [" + TitleOf(master) + "]");
                            var menu = new Target { What = "menu " + TitleOf(master), Touch = () => masterDetail.IsPresented = true };
                            menu.Own.Add(TitleOf(master));
                            menu.Own.Add("menu");
                            Targets.Add(menu);
                        }
                        page = masterDetail.Detail;
                    }
                }
                else if (page is MultiPage<Page> multi && multi.CurrentPage != null)
                {
                    header.Add("TABS: " + string.Join(" | ", multi.Children.Select(c => c == multi.CurrentPage ? "[" + TitleOf(c) + "]" : TitleOf(c))));
                    foreach (var child in multi.Children)
                    {
                        var tab = new Target { What = "tab " + TitleOf(child), Touch = () => multi.CurrentPage = child };
                        tab.Own.Add(TitleOf(child));
                        AddNames(tab.Own, child);
                        Targets.Add(tab);
                    }
                    page = multi.CurrentPage;
                }
                else
                {
                    break;
                }
            }

            lines.Add("== " + TitleOf(page) + " (" + KindOf(page.GetType()) + ")" + layer + " ==");
            lines.AddRange(header);
            if (toolbar.Count > 0)
            {
                lines.Add("TOOLBAR:" + string.Concat(toolbar.Select(t => " [" + ToolbarText(t) + (t.IsEnabled ? "" : " (disabled)") + "]")));
                foreach (var item in toolbar)
                {
                    var target = new Target { What = "toolbar item " + ToolbarText(item), Enabled = item.IsEnabled, Touch = item.Activate };
                    target.Own.Add(ToolbarText(item));
                    AddNames(target.Own, item);
                    Targets.Add(target);
                }
            }
            if (page.IsBusy)
            {
                lines.Add("(busy)");
            }
            foreach (var child in page.LogicalChildren)
            {
                Walk(child, 0, true, null);
            }

            // A focused picker shows its dialog, even when the picker itself is hidden (pages focus hidden date pickers).
            var picker = PickerDialog();
            if (picker != null)
            {
                lines.Add("DIALOG " + Describe(picker, false));
                if (!Controls.Any(c => c.View == picker))
                {
                    Note(picker, true, null);
                }
            }
        }

        /// <summary>
        /// The picker, date picker or time picker of the page on top whose dialog is open (it has the focus), or null.
        /// </summary>
        public static View PickerDialog()
        {
            var focused = VisualElement.FocusedElement as View;
            if (!(focused is Picker || focused is DatePicker || focused is TimePicker))
            {
                return null;
            }
            var top = TopPage();
            for (Element e = focused; e != null; e = e.Parent)
            {
                if (e == top)
                {
                    return focused;
                }
            }
            return null;
        }

        private void Walk(Element element, int depth, bool enabled, List<string> beside)
        {
            var visual = element as VisualElement;
            if (visual != null && !visual.IsVisible)
            {
                return;
            }
            enabled = enabled && (visual == null || visual.IsEnabled);
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            Target tapped = null;
            if (taps.Count > 0)
            {
                tapped = new Target { What = KindOf(element.GetType()) + " " + (element.StyleId ?? ""), Enabled = enabled };
                AddNames(tapped.Own, element);
                tapped.Own.Add(element is Image image ? ImageName(image.Source) : (element as Label)?.DisplayText);
                var view = (View)element;
                // Each tap recognizer on the view fires once per touch here, whatever its
                // NumberOfTapsRequired. On a device, a recognizer that needs two taps fires only
                // on a double tap.
                tapped.Touch = () => taps.ForEach(t => t.SendTapped(view));
                open.Add(tapped);
            }

            var line = Describe(element, taps.Count > 0);
            int inner = depth;
            if (line != null)
            {
                Add(depth, line);
                inner = depth + 1;
            }
            Note(element, enabled, beside);

            switch (element)
            {
                case ListView list:
                    if (list.HeaderElement != null)
                    {
                        Walk(list.HeaderElement, inner, enabled, null);
                    }
                    var cells = list.Cells;
                    var sources = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var item = sources.Count == cells.Count ? sources[i] : cells[i].BindingContext;
                        WalkItem(item, cells[i], inner, enabled && cells[i].IsEnabled, Equals(item, list.SelectedItem), list.SendItemTapped);
                    }
                    break;
                case ItemsView itemsView:
                    var selected = (itemsView as CollectionView)?.SelectedItem ?? (itemsView as CarouselView)?.CurrentItem;
                    foreach (var pair in itemsView.RealizedItems)
                    {
                        WalkItem(pair.Key, pair.Value, inner, enabled, pair.Key != null && Equals(pair.Key, selected), itemsView.SendItemTapped);
                    }
                    break;
                default:
                    var children = element.LogicalChildren.Where(c => c != null).ToList();
                    if (element is Grid)
                    {
                        children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)).ToList();
                    }
                    var labels = children.OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrWhiteSpace(l.DisplayText)).Select(l => l.DisplayText).ToList();
                    foreach (var child in children)
                    {
                        Walk(child, inner, enabled, labels);
                    }
                    break;
            }

            if (tapped != null)
            {
                open.Remove(tapped);
                Finish(tapped);
                Targets.Add(tapped);
            }
        }

        /// <summary>
        /// An item of a list: its cell or view as the template made it, the first line marked "- " (or "* " when selected).
        /// </summary>
        private void WalkItem(object item, Element visual, int depth, bool enabled, bool selected, Action<object> tap)
        {
            var target = new Target { What = "list item", Enabled = enabled, Touch = () => tap(item) };
            if (item is string s)
            {
                target.Own.Add(s);
            }
            else if (item != null && item.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
            {
                target.Own.Add(item.ToString());
            }
            open.Add(target);
            int start = lines.Count;
            switch (visual)
            {
                case ViewCell cell:
                    if (cell.View != null)
                    {
                        Walk(cell.View, depth + 1, enabled, null);
                    }
                    break;
                case TextCell cell:
                    Add(depth + 1, KindOf(cell.GetType()) + " " + Quote(cell.Text) + (string.IsNullOrEmpty(cell.Detail) ? "" : " / " + Quote(cell.Detail)));
                    Seen(cell.Text);
                    Seen(cell.Detail);
                    break;
                default:
                    Walk(visual, depth + 1, enabled, null);
                    break;
            }
            open.Remove(target);
            if (lines.Count == start)
            {
                Add(depth + 1, "(empty)");
            }
            lines[start] = new string(' ', depth * 2) + (selected ? "* " : "- ") + lines[start].TrimStart();
            Finish(target);
            Targets.Add(target);
        }

        /// <summary>
        /// The line of a view, or null for what a user does not see as such (unnamed plain layouts, empty labels, separators, idle spinners).
        /// </summary>
        private static string Describe(Element element, bool tappable)
        {
            var type = element.GetType();
            bool custom = type.Assembly != Forms;
            bool named = element.StyleId != null || element.AutomationId != null;
            string value = null;
            var flags = new List<string>();
            switch (element)
            {
                case Label label:
                    if (string.IsNullOrEmpty(label.DisplayText) && !named && !custom && !tappable)
                    {
                        return null;
                    }
                    value = Quote(label.DisplayText);
                    break;
                case Button button:
                    value = button.Text != null ? Quote(button.Text) : ImageName(button.ImageSource);
                    if (!button.IsClickable && button.IsEnabled)
                    {
                        flags.Add("disabled");
                    }
                    // A toggle button (a control of the app) shows when it is on.
                    if (button.GetType().GetProperty("IsToggled")?.GetValue(button) is true)
                    {
                        flags.Add("on");
                    }
                    break;
                case ImageButton button:
                    value = ImageName(button.Source);
                    break;
                case InputView input:
                    var text = input.Text ?? "";
                    value = Quote(input is Entry entry && entry.IsPassword ? new string('*', text.Length) : text);
                    if (text.Length == 0 && !string.IsNullOrEmpty(input.Placeholder))
                    {
                        value += " (" + input.Placeholder + ")";
                    }
                    if (input.IsReadOnly)
                    {
                        flags.Add("read-only");
                    }
                    break;
                case Picker picker:
                    value = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "(" + (picker.Title ?? "none") + ")";
                    value += picker.Items.Count <= 8 ? " {" + string.Join(" | ", picker.Items) + "}" : " {" + picker.Items.Count + " items}";
                    break;
                case DatePicker date:
                    // The date is written as yyyy-MM-dd in the invariant culture, and the time
                    // below as hh:mm, whatever the picker's Format property says. A device shows
                    // the value formatted by Format, which defaults to the short date ("d") for
                    // DatePicker and the short time ("t") for TimePicker.
                    value = date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker time:
                    value = time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                    break;
                case Switch toggle:
                    value = toggle.IsToggled ? "on" : "off";
                    break;
                case CheckBox check:
                    value = check.IsChecked ? "[x]" : "[ ]";
                    break;
                case Image image:
                    value = ImageName(image.Source);
                    if (value == null && !named && !tappable && !custom)
                    {
                        return null;
                    }
                    break;
                case ActivityIndicator spinner:
                    if (!spinner.IsRunning)
                    {
                        return null;
                    }
                    value = "running";
                    break;
                case WebView web:
                    value = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource ? "(html)" : null;
                    break;
                case BoxView _:
                    if (!named && !tappable && !custom)
                    {
                        return null;
                    }
                    break;
                case ListView list:
                    value = "(" + list.Cells.Count + " items)" + (list.IsRefreshing ? " refreshing" : "");
                    var scrolledTo = list.ScrolledToItem == null ? -1 : list.ItemsSource?.Cast<object>().ToList().IndexOf(list.ScrolledToItem) ?? -1;
                    if (scrolledTo >= 0)
                    {
                        value += " at item " + (scrolledTo + 1);
                    }
                    break;
                case ItemsView items:
                    value = "(" + items.RealizedItems.Count + " items)";
                    break;
                case Layout _:
                    if (!named && !tappable && !custom)
                    {
                        return null;
                    }
                    break;
            }
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                flags.Add("disabled");
            }
            if (tappable)
            {
                flags.Add("tap");
            }
            var line = new StringBuilder(KindOf(type));
            if (element.StyleId != null)
            {
                line.Append(" #").Append(element.StyleId);
            }
            if (element.AutomationId != null && element.AutomationId != element.StyleId)
            {
                line.Append(" @").Append(element.AutomationId);
            }
            if (value != null)
            {
                line.Append(' ').Append(value);
            }
            if (flags.Count > 0)
            {
                line.Append(" (").Append(string.Join(", ", flags)).Append(')');
            }
            return line.ToString();
        }

        /// <summary>
        /// Notes what the user can touch or fill in this view, and the texts it shows for the containers open around it.
        /// </summary>
        private void Note(Element element, bool enabled, List<string> beside)
        {
            switch (element)
            {
                case Label label:
                    Seen(label.DisplayText);
                    break;
                case Image image:
                    Seen(ImageName(image.Source));
                    break;
                case Button button:
                    // A touch here raises only what Button.SendClicked raises: the Clicked event
                    // and the button's Command. A real press on a device also raises Pressed and
                    // Released around the click.
                    var click = new Target { What = "button " + (button.Text ?? button.StyleId), Enabled = enabled && button.IsClickable, Touch = button.SendClicked };
                    click.Own.Add(button.Text);
                    AddNames(click.Own, button);
                    Targets.Add(click);
                    break;
                case ImageButton image:
                    var press = new Target { What = "image button " + (image.StyleId ?? ImageName(image.Source)), Enabled = enabled, Touch = image.SendClicked };
                    press.Own.Add(ImageName(image.Source));
                    AddNames(press.Own, image);
                    Targets.Add(press);
                    break;
            }
            if (element is InputView || element is Picker || element is DatePicker || element is TimePicker || element is Switch || element is CheckBox || element is ListView)
            {
                var control = new Control { View = element, Enabled = enabled };
                AddNames(control.Own, element);
                control.Own.Add((element as InputView)?.Placeholder);
                control.Own.Add((element as Picker)?.Title);
                if (beside != null)
                {
                    control.Beside.AddRange(beside);
                }
                Controls.Add(control);
            }
        }

        private void Seen(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                foreach (var target in open)
                {
                    target.Inner.Add(text);
                }
            }
        }

        private static void Finish(Target target)
        {
            target.Own.RemoveAll(string.IsNullOrWhiteSpace);
            if (target.Inner.Count > 1)
            {
                target.Inner.Add(string.Join(" ", target.Inner));
            }
            if (target.What.Trim().Length == 0 || target.What == "list item")
            {
                target.What = target.What.Trim() + " " + (target.Own.Concat(target.Inner).FirstOrDefault() ?? "");
            }
        }

        private void Add(int depth, string line)
        {
            lines.Add(new string(' ', depth * 2) + line);
        }

        private static void AddNames(List<string> names, Element element)
        {
            names.Add(element.StyleId);
            names.Add(element.AutomationId);
        }

        private static string Quote(string text)
        {
            return "\"" + OneLine(text, MaxText) + "\"";
        }

        private static string ToolbarText(ToolbarItem item)
        {
            return item.Text ?? item.StyleId ?? ImageName(item.IconImageSource) ?? "?";
        }

        /// <summary>
        /// The name of an image: its file, its URI or "(stream)".
        /// </summary>
        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return null;
                default:
                    return source.ToString();
            }
        }

        /// <summary>
        /// The title a page shows, else its kind.
        /// </summary>
        public static string TitleOf(Page page)
        {
            if (!string.IsNullOrEmpty(page.Title))
            {
                return page.Title;
            }
            if (page is NavigationPage navigation && navigation.RootPage != null && !string.IsNullOrEmpty(navigation.RootPage.Title))
            {
                return navigation.RootPage.Title;
            }
            return KindOf(page.GetType());
        }

        /// <summary>
        /// A type's name without its generic arity.
        /// </summary>
        public static string KindOf(Type type)
        {
            var name = type.Name;
            int tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }
    }
}
