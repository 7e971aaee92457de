/*
 * Builds, in code, the list-cell template that the tablet planning page uses for trainee rows.
 * LoadDataTemplate returns a DataTemplate whose factory creates fresh labels, a button and nested
 * stack layouts for each cell. It binds them to properties of the row's item and wraps them in a
 * ViewCell. Colors, the button font and a converter come from FindTemplateResource, which looks in
 * the page's resources before the application's. Those keys must therefore be defined by the time
 * cells are created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class PlanningPage : BaseContentPage
    {
        /// <summary>
        /// Returns a template rather than a view. The lambda below runs each time the list needs a
        /// new cell, so every cell owns its own controls, and the resource lookups happen then, not
        /// when this method is called.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var traineeNameLabel = new Label
                {
                    FontSize = 16,
                    TextColor = (Color)FindTemplateResource("LightBlue"),
                };
                traineeNameLabel.SetBinding(Label.TextProperty, "TraineeNameAndCrew");

                var roleLabel = new Label
                {
                    TextColor = (Color)FindTemplateResource("MediumGray")
                };
                roleLabel.SetBinding(Label.TextProperty, "Role");

                var missionsLabel = new Label
                {
                    FontSize = 12,
                    TextColor = (Color)FindTemplateResource("MediumGray")
                };
                missionsLabel.SetBinding(Label.TextProperty, "MissionsStr");

                // NoWrap plus a 50-unit minimum width keeps the customer text on one line at the
                // right of the row. The name column, set to StartAndExpand, takes up whatever
                // width remains.
                var customerLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = (Color)FindTemplateResource("MediumBlue"),
                    FontSize = 14,
                    MinimumWidthRequest = 50
                };
                customerLabel.SetBinding(Label.TextProperty, "Customer");

                var gradeSheetButton = new Button
                {
                    FontFamily = (string)FindTemplateResource("FontAwesomeSolid"),
                    Text = "\uF19D",
                    FontSize = 20,
                    BackgroundColor = (Color)FindTemplateResource("LightGray"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BorderRadius = 20,
                    BorderWidth = 1,
                    Padding = 0,
                    Margin = new Thickness(10, 0, 0, 0),
                };
                // Binding to "." hands the whole row item to the button as its command parameter,
                // so the item can be reached from the sender in the click handler.
                gradeSheetButton.SetBinding(Button.CommandParameterProperty, ".");
                // Text and border read the same color path, so the glyph and its ring always
                // match.
                gradeSheetButton.SetBinding(Button.TextColorProperty, "GradeSheetPictoColor.Color");
                gradeSheetButton.SetBinding(Button.BorderColorProperty, "GradeSheetPictoColor.Color");
                gradeSheetButton.Clicked += OpenGradeSheet_Clicked;
                // The button shows only when HasGradeSheet is true and its enclosing
                // subscriptionLayout is also visible. IsSeatActive separately disables it while
                // leaving it shown.
                gradeSheetButton.SetBinding(VisualElement.IsVisibleProperty, "HasGradeSheet");
                gradeSheetButton.SetBinding(VisualElement.IsEnabledProperty, "IsSeatActive");

                var subscriptionLayout = new StackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    Children =
                    {
                        gradeSheetButton
                    }
                };
                // TraineeSubscription passes through the converter stored under
                // InverseBooleanConverter before it drives visibility, so this wrapper and the
                // button inside it both depend on that converted value.
                subscriptionLayout.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("TraineeSubscription", converter: (IValueConverter)FindTemplateResource("InverseBooleanConverter")));

                // The bottom margin of 1 leaves a one-unit strip between consecutive rows, so the
                // gray row backgrounds stay visually separated.
                var root = new StackLayout
                {
                    BackgroundColor = (Color)FindTemplateResource("LightGray"),
                    Padding = new Thickness(12, 8),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 1,
                    Margin = new Thickness(0, 0, 0, 1),
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 0,
                            Children =
                            {
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    Spacing = 0,
                                    Children =
                                    {
                                        traineeNameLabel,
                                        roleLabel,
                                        missionsLabel
                                    }
                                },
                                customerLabel,
                                new Image
                                {
                                    HorizontalOptions = LayoutOptions.End,
                                    WidthRequest = 28,
                                    Source = ImageSource.FromFile("companyblue.png")
                                },
                                subscriptionLayout
                            }
                        }
                    }
                };

                return new ViewCell
                {
                    View = root
                };
            });
        }

        /// <summary>
        /// Checks the page's own Resources first, then Application.Current.Resources, so a page
        /// entry overrides an application-wide entry with the same key. Returns null when neither
        /// holds the key or either dictionary is absent.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Callers cast this result directly. For value-type casts such as Color, a null here
            // makes the unboxing throw while the cell is being built. The string cast for the font
            // family simply receives null.
            return null;
        }

    }
}
