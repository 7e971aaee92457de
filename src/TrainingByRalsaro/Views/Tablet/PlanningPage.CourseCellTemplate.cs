/*
 * Builds the visual tree for one course row in a list, in code, as a view cell whose widgets are
 * bound to properties of the row's item. LoadDataTemplate creates the widgets from top to bottom:
 * a header with type and location, a code line, a from-to date strip and a thin selection flag on
 * the right edge. Tapping anywhere on the row raises root.OnCourseSelected, with the row's item as
 * the command parameter. CreateDateLabel, CreatePlatformValue and LookupColor are helpers for that
 * build, and LookupColor walks parentValues before falling back to the application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class PlanningPage : BaseContentPage
    {
        private sealed partial class CourseCellTemplate
        {
            /// <summary>
            /// Each call builds a new ViewCell and a new widget tree, so rows never share widgets.
            /// Every binding path here is resolved against whatever binding context the list gives
            /// the cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Giving the cell its own name scope keeps any names inside one row separate from
                // the page's names and from those of other rows.
                NameScope.SetNameScope(cell, new NameScope());

                var cellLayout = new StackLayout();
                cellLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BoxColor"));
                cellLayout.Padding = new Thickness(0);

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The handler is attached to the layout rather than to the cell. A tap on any
                // child that does not handle the tap itself therefore selects the course.
                tapGestureRecognizer.Tapped += root.OnCourseSelected;
                // The path "." binds the parameter to the whole bound item, so the handler can
                // tell which course was tapped.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cellLayout.GestureRecognizers.Add(tapGestureRecognizer);

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var contentLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20, 14, 6, 11)
                };

                var headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // A 23 by 4 grey bar with no content acts as a small marker before the course type
                // text.
                var typeMarker = new StackLayout
                {
                    WidthRequest = 23,
                    HeightRequest = 4,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                // The color is read once, while the template is built. A later change to the
                // MediumGray resource does not reach cells that already exist.
                typeMarker.BackgroundColor = LookupColor("MediumGray");
                typeMarker.HorizontalOptions = LayoutOptions.Start;
                typeMarker.VerticalOptions = LayoutOptions.End;
                headerLayout.Children.Add(typeMarker);

                var courseTypeLabel = new Label();
                courseTypeLabel.SetBinding(Label.TextProperty, new Binding("CourseType"));
                courseTypeLabel.TextColor = LookupColor("MediumGray");
                courseTypeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                // Gives 16 on iOS and 14 on Android and UWP.
                courseTypeLabel.FontSize = CreatePlatformValue(16d, 14d, 14d);
                // On UWP the type label is aligned toward the bottom of the header, while iOS and
                // Android keep it at the top.
                courseTypeLabel.VerticalOptions = CreatePlatformValue(LayoutOptions.StartAndExpand, LayoutOptions.StartAndExpand, LayoutOptions.EndAndExpand);
                headerLayout.Children.Add(courseTypeLabel);

                var locationLabel = new Label();
                locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
                locationLabel.TextColor = LookupColor("MediumGray");
                // EndAndExpand pushes the location text toward the right, just before the pin
                // image added after it.
                locationLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                locationLabel.FontSize = CreatePlatformValue(16d, 14d, 14d);
                locationLabel.VerticalOptions = CreatePlatformValue(LayoutOptions.StartAndExpand, LayoutOptions.StartAndExpand, LayoutOptions.EndAndExpand);
                headerLayout.Children.Add(locationLabel);

                var locationImage = new Image
                {
                    WidthRequest = 17,
                    HorizontalOptions = LayoutOptions.End,
                    Source = "locationblack.png"
                };
                headerLayout.Children.Add(locationImage);
                contentLayout.Children.Add(headerLayout);

                var codeLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var codeLabel = new Label();
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                codeLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                codeLabel.HorizontalOptions = LayoutOptions.Start;
                codeLabel.FontSize = 16;
                codeLayout.Children.Add(codeLabel);

                // The "Digit." tag is fixed text. Only its visibility is bound, so it shows just
                // for items whose IsDigitalized is true.
                var digitalLabel = new Label
                {
                    Text = "Digit.",
                    FontSize = 16,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                digitalLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDigitalized"));
                codeLayout.Children.Add(digitalLabel);
                contentLayout.Children.Add(codeLayout);

                // Spacing 3 keeps the day, month and year parts of each date close together. The
                // arrow between the two dates adds its own 6-unit side margins.
                var datesLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 3,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The day, month and year come from the same From value through three labels with
                // different format strings. For day 5 of a month, "{0:dd}" gives "05". The month
                // name from "{0:MMM}" depends on the current culture.
                var fromDayLabel = CreateDateLabel("From", "{0:dd}");
                fromDayLabel.FontSize = 26;
                // The large 26-point day and the 15-point month and year are all aligned to their
                // bottom edge. The 3-unit bottom margin on the smaller labels lifts them so their
                // text lines up with the bold day.
                fromDayLabel.VerticalTextAlignment = TextAlignment.End;
                fromDayLabel.FontAttributes = FontAttributes.Bold;
                datesLayout.Children.Add(fromDayLabel);

                var fromMonthLabel = CreateDateLabel("From", "{0:MMM}");
                fromMonthLabel.FontSize = 15;
                fromMonthLabel.VerticalTextAlignment = TextAlignment.End;
                fromMonthLabel.Margin = new Thickness(0, 0, 0, 3);
                fromMonthLabel.FontAttributes = FontAttributes.Bold;
                datesLayout.Children.Add(fromMonthLabel);

                var fromYearLabel = CreateDateLabel("From", "{0:yyyy}");
                fromYearLabel.VerticalTextAlignment = TextAlignment.End;
                fromYearLabel.Margin = new Thickness(0, 0, 0, 3);
                fromYearLabel.FontSize = 15;
                datesLayout.Children.Add(fromYearLabel);

                var arrowImage = new Image
                {
                    WidthRequest = 10,
                    Margin = new Thickness(6, 2),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "arrowrightgray.png"
                };
                datesLayout.Children.Add(arrowImage);

                var toDayLabel = CreateDateLabel("To", "{0:dd}");
                toDayLabel.FontSize = 26;
                toDayLabel.VerticalTextAlignment = TextAlignment.End;
                toDayLabel.FontAttributes = FontAttributes.Bold;
                datesLayout.Children.Add(toDayLabel);

                var toMonthLabel = CreateDateLabel("To", "{0:MMM}");
                toMonthLabel.FontSize = 15;
                toMonthLabel.Margin = new Thickness(0, 0, 0, 3);
                toMonthLabel.FontAttributes = FontAttributes.Bold;
                datesLayout.Children.Add(toMonthLabel);

                var toYearLabel = CreateDateLabel("To", "{0:yyyy}");
                toYearLabel.VerticalTextAlignment = TextAlignment.End;
                toYearLabel.Margin = new Thickness(0, 0, 0, 3);
                toYearLabel.FontSize = 15;
                datesLayout.Children.Add(toYearLabel);

                var outOfTimeFrameImage = new Image();
                outOfTimeFrameImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutOfTimeFrame"));
                outOfTimeFrameImage.WidthRequest = 20;
                // EndAndExpand takes up the leftover width, so the icon sits at the far right of
                // the date strip when it is visible.
                outOfTimeFrameImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                outOfTimeFrameImage.Source = "online.png";
                datesLayout.Children.Add(outOfTimeFrameImage);

                contentLayout.Children.Add(datesLayout);
                rowLayout.Children.Add(contentLayout);

                var selectionFlag = new StackLayout();
                // The 3-unit-wide strip takes its color from the item's FlagSelectedColor, so the
                // item decides how a selected row looks.
                selectionFlag.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FlagSelectedColor"));
                selectionFlag.WidthRequest = 3;
                selectionFlag.HorizontalOptions = LayoutOptions.End;
                rowLayout.Children.Add(selectionFlag);

                cellLayout.Children.Add(rowLayout);
                cell.View = cellLayout;
                return cell;
            }

            /// <summary>
            /// Returns a label whose text is the bound value formatted with stringFormat, and whose
            /// color follows the item's TextColor like the code label does. Callers set the font
            /// size, margins and weight afterwards.
            /// </summary>
            private static Label CreateDateLabel(string path, string stringFormat)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
                label.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.End;
                return label;
            }

            /// <summary>
            /// The OnPlatform object is returned as a plain T through its implicit conversion,
            /// which picks the value that matches the running platform. Only iOS, Android and UWP
            /// get one of the given values here.
            /// </summary>
            private static T CreatePlatformValue<T>(T iosValue, T androidValue, T uwpValue)
            {
                var onPlatform = new OnPlatform<T>();
                onPlatform.Platforms.Add(new On { Platform = new List<string>(1) { "iOS" }, Value = iosValue });
                onPlatform.Platforms.Add(new On { Platform = new List<string>(1) { "Android" }, Value = androidValue });
                onPlatform.Platforms.Add(new On { Platform = new List<string>(1) { "UWP" }, Value = uwpValue });
                return onPlatform;
            }

            /// <summary>
            /// Searches the dictionaries in order: each VisualElement in parentValues, first to
            /// last, and then the application's resources. The first dictionary that holds the key
            /// wins, and parentValues entries that are not visual elements are skipped.
            /// </summary>
            private Color LookupColor(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The cast assumes the resource is a Color, so a value of any other type
                        // under the same key throws instead of being skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return (Color)value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return (Color)applicationValue;

                // A key found in no dictionary is an error, so a missing color stops the cell from
                // being built instead of falling back to a default.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
