// Stands in for the user's fingers and the device's buttons: each command touches the screen (Screen.cs) as a platform
// renderer would (Send* methods and properties of the Xamarin.Forms stand-in), presses Back on the activity, answers a
// dialog or delivers a push notification through the notification hub SDK stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    /// <summary>
    /// The commands typed on standard input.
    /// </summary>
    internal static class Commands
    {
        private const string Help = "show, tap TEXT [#N], type NAME TEXT, pick NAME ITEM, toggle NAME, date NAME yyyy-MM-dd, time NAME HH:mm, refresh [NAME], answer TEXT, back, push TITLE | BODY, wait SECONDS [TEXT], quit";

        /// <summary>
        /// Runs a command; returns a one-line problem (unknown command, target not found...) or null when it was done.
        /// </summary>
        public static string Run(string line)
        {
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "show":
                    return null;
                case "tap":
                    return Tap(Unquote(rest));
                case "type":
                    return Type(rest);
                case "pick":
                    return Pick(rest);
                case "toggle":
                    return Toggle(Unquote(rest));
                case "date":
                    return Date(rest);
                case "time":
                    return Time(rest);
                case "refresh":
                    return Refresh(Unquote(rest));
                case "answer":
                    return Answer(Unquote(rest));
                case "back":
                    var dialog = Screen.PickerDialog();
                    if (dialog != null)
                    {
                        dialog.Unfocus();
                        return null;
                    }
                    if (Program.Activity == null)
                    {
                        return "NOT FOUND: no activity runs";
                    }
                    Program.Activity.OnBackPressed();
                    return null;
                case "push":
                    return Push(rest);
                case "wait":
                    return Wait(rest);
                default:
                    return "UNKNOWN COMMAND: " + verb + " (" + Help + ")";
            }
        }

        /// <summary>
        /// Touches a button, tab, menu, toolbar item, list item or tappable view.
        /// </summary>
        private static string Tap(string text)
        {
            if (text.Length == 0)
            {
                return "USAGE: tap TEXT";
            }
            var targets = Screen.Capture().Targets;
            var nth = Regex.Match(text, @"^(.+) #(\d+)$");
            var target = nth.Success
                ? Nth(targets.Where(t => t.Own.Any(s => Same(s, nth.Groups[1].Value))).ToList(), int.Parse(nth.Groups[2].Value))
                    ?? Nth(targets.Where(t => t.Inner.Any(s => Same(s, nth.Groups[1].Value))).ToList(), int.Parse(nth.Groups[2].Value))
                : Find(targets, text, t => t.Own, t => t.Inner);
            if (target == null)
            {
                return TapNotification(text) ? null : "NOT FOUND: tap " + text;
            }
            if (!target.Enabled)
            {
                return "DISABLED: " + target.What.Trim();
            }
            target.Touch();
            return null;
        }

        /// <summary>
        /// Lets background work run for SECONDS, or until the screen shows TEXT (SECONDS at most).
        /// </summary>
        private static string Wait(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
            {
                return "USAGE: wait SECONDS [TEXT]";
            }
            if (parts.Length == 1)
            {
                MainThread.RunFor(TimeSpan.FromSeconds(seconds));
                return null;
            }
            var limit = DateTime.Now.AddSeconds(seconds);
            while (!Screen.Capture().Render(new string[0]).Contains(parts[1].Trim()))
            {
                if (DateTime.Now >= limit)
                {
                    return "NOT SHOWN after " + parts[0] + " s: " + parts[1].Trim();
                }
                MainThread.RunFor(TimeSpan.FromMilliseconds(100));
            }
            return null;
        }

        /// <summary>
        /// Touches a notification of the shade by its title: Android starts the activity its content intent names.
        /// </summary>
        private static bool TapNotification(string title)
        {
            var notification = NotificationManager.Shown.LastOrDefault(n => Same(n.Title ?? "", title));
            if (notification == null)
            {
                return false;
            }
            NotificationManager.Tapped(notification);
            var intent = notification.ContentIntent?.Intent;
            if (intent?.Component != null)
            {
                Program.Start(intent.Component, intent.Flags);
            }
            return true;
        }

        /// <summary>The N-th (from 1) of the candidates, if there are so many.</summary>
        private static T Nth<T>(List<T> candidates, int number) where T : class
        {
            return number >= 1 && number <= candidates.Count ? candidates[number - 1] : null;
        }

        /// <summary>
        /// Types in an entry or editor: the text changes, then Return is pressed and the focus leaves.
        /// </summary>
        private static string Type(string rest)
        {
            var (name, text) = Split(rest);
            var control = FindControl<InputView>(name, out var problem);
            if (control == null)
            {
                return problem ?? "NOT FOUND: type " + name;
            }
            var input = (InputView)control.View;
            if (input.IsReadOnly)
            {
                return "READ-ONLY: " + name;
            }
            input.SendTextInput(text);
            input.SendCompleted();
            input.Unfocus();
            return null;
        }

        /// <summary>
        /// Picks an item of a picker, by its text or its index (from 0).
        /// </summary>
        private static string Pick(string rest)
        {
            var (name, text) = Split(rest);
            var control = FindControl<Picker>(name, out var problem);
            if (control == null)
            {
                return problem ?? "NOT FOUND: pick " + name;
            }
            var picker = (Picker)control.View;
            var items = picker.Items.ToList();
            int index = items.FindIndex(i => Same(i, text));
            if (index < 0)
            {
                index = items.FindIndex(i => Has(i, text));
            }
            if (index < 0 && int.TryParse(text, out var number) && number >= 0 && number < items.Count)
            {
                index = number;
            }
            if (index < 0)
            {
                return "NOT FOUND: pick " + name + " " + text + " {" + string.Join(" | ", items) + "}";
            }
            picker.Focus();
            picker.SelectedIndex = index;
            picker.Unfocus();
            return null;
        }

        /// <summary>
        /// Flips a switch or a check box.
        /// </summary>
        private static string Toggle(string name)
        {
            var control = FindControl<View>(name, out var problem, v => v is Switch || v is CheckBox);
            if (control == null)
            {
                return problem ?? "NOT FOUND: toggle " + name;
            }
            if (control.View is Switch toggle)
            {
                toggle.IsToggled = !toggle.IsToggled;
            }
            else
            {
                var check = (CheckBox)control.View;
                check.IsChecked = !check.IsChecked;
            }
            return null;
        }

        /// <summary>
        /// Chooses a date in a date picker's dialog.
        /// </summary>
        private static string Date(string rest)
        {
            var (name, text) = Split(rest);
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return "USAGE: date NAME yyyy-MM-dd";
            }
            var control = FindControl<DatePicker>(name, out var problem);
            if (control == null)
            {
                return problem ?? "NOT FOUND: date " + name;
            }
            var picker = (DatePicker)control.View;
            picker.Focus();
            picker.Date = date;
            picker.Unfocus();
            return null;
        }

        /// <summary>
        /// Chooses a time in a time picker's dialog.
        /// </summary>
        private static string Time(string rest)
        {
            var (name, text) = Split(rest);
            if (!TimeSpan.TryParseExact(text, @"h\:mm", CultureInfo.InvariantCulture, out var time) || time >= TimeSpan.FromDays(1))
            {
                return "USAGE: time NAME HH:mm";
            }
            var control = FindControl<TimePicker>(name, out var problem);
            if (control == null)
            {
                return problem ?? "NOT FOUND: time " + name;
            }
            var picker = (TimePicker)control.View;
            picker.Focus();
            picker.Time = time;
            picker.Unfocus();
            return null;
        }

        /// <summary>
        /// Pulls a list down to refresh it; without a name, the first list shown that can be pulled.
        /// </summary>
        private static string Refresh(string name)
        {
            Control control;
            string problem = null;
            if (name.Length == 0)
            {
                var lists = Screen.Capture().Controls.Where(c => c.View is ListView).ToList();
                control = lists.FirstOrDefault(c => ((ListView)c.View).RefreshAllowed) ?? lists.FirstOrDefault();
            }
            else
            {
                control = FindControl<ListView>(name, out problem);
            }
            if (control == null)
            {
                return problem ?? "NOT FOUND: refresh " + name;
            }
            var list = (ListView)control.View;
            if (!list.RefreshAllowed)
            {
                return "DISABLED: pull to refresh on " + (list.StyleId ?? "the list");
            }
            list.BeginRefresh();
            return null;
        }

        /// <summary>
        /// Answers the alert or action sheet on top with one of its buttons.
        /// </summary>
        private static string Answer(string text)
        {
            var dialog = UserDialogs.Current;
            if (dialog == null)
            {
                return "NOT FOUND: no alert or action sheet is shown";
            }
            var choices = dialog.Choices.ToList();
            var choice = choices.FirstOrDefault(c => Same(c, text)) ?? choices.FirstOrDefault(c => Has(c, text));
            if (choice == null)
            {
                return "NOT FOUND: answer " + text + " (" + string.Join(", ", choices.Select(c => "[" + c + "]")) + ")";
            }
            dialog.Answer(choice);
            return null;
        }

        /// <summary>
        /// A push notification arrives: the notification hub SDK hands it to the app's listener (on a background thread, as FCM does).
        /// </summary>
        private static string Push(string rest)
        {
            int bar = rest.IndexOf('|');
            var title = (bar < 0 ? rest : rest.Substring(0, bar)).Trim();
            var body = bar < 0 ? "" : rest.Substring(bar + 1).Trim();
            var delivery = Task.Run(() => NotificationHub.Receive(title, body));
            while (!delivery.IsCompleted)
            {
                MainThread.RunFor(TimeSpan.FromMilliseconds(20));
            }
            if (delivery.IsFaulted)
            {
                Program.Print(Program.Error("ERROR", delivery.Exception));
                return null;
            }
            return delivery.Result ? null : "NOT FOUND: the app set no notification listener";
        }

        /// <summary>
        /// Finds a control of a kind by its name, placeholder or title, or a label beside it; "#N" is the N-th of the kind shown.
        /// </summary>
        private static Control FindControl<T>(string name, out string problem, Func<Element, bool> also = null)
        {
            problem = null;
            if (name.Length == 0)
            {
                problem = "USAGE: a NAME is needed";
                return null;
            }
            var controls = Screen.Capture().Controls.Where(c => c.View is T && (also == null || also(c.View))).ToList();
            Control control;
            if (name.StartsWith("#") && int.TryParse(name.Substring(1), out var number))
            {
                control = number >= 1 && number <= controls.Count ? controls[number - 1] : null;
            }
            else
            {
                control = Find(controls, name, c => c.Own, c => c.Beside);
            }
            if (control != null && !control.Enabled)
            {
                problem = "DISABLED: " + Screen.KindOf(control.View.GetType()) + " " + name;
                return null;
            }
            return control;
        }

        /// <summary>
        /// The first candidate whose own text or name is the text, else whose inner texts hold it exactly, else that contain it.
        /// </summary>
        private static T Find<T>(IEnumerable<T> candidates, string text, Func<T, IEnumerable<string>> own, Func<T, IEnumerable<string>> inner) where T : class
        {
            var list = candidates.ToList();
            return list.FirstOrDefault(c => own(c).Any(s => Same(s, text)))
                ?? list.FirstOrDefault(c => inner(c).Any(s => Same(s, text)))
                ?? list.FirstOrDefault(c => own(c).Any(s => Has(s, text)))
                ?? list.FirstOrDefault(c => inner(c).Any(s => Has(s, text)));
        }

        private static bool Same(string value, string text)
        {
            return value != null && (string.Equals(value.Trim(), text, StringComparison.OrdinalIgnoreCase) || string.Equals(Screen.Glyphs(value).Trim(), text, StringComparison.OrdinalIgnoreCase));
        }

        private static bool Has(string value, string text)
        {
            return value != null && text.Length > 0 && Screen.Glyphs(value).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// "NAME rest" or "\"A NAME\" rest": the name and the rest (unquoted).
        /// </summary>
        private static (string, string) Split(string rest)
        {
            string name;
            string tail;
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
            {
                int end = rest.IndexOf('"', 1);
                name = rest.Substring(1, end - 1);
                tail = rest.Substring(end + 1);
            }
            else
            {
                int space = rest.IndexOf(' ');
                name = space < 0 ? rest : rest.Substring(0, space);
                tail = space < 0 ? "" : rest.Substring(space + 1);
            }
            return (name.Trim(), Unquote(tail.Trim()));
        }

        private static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
