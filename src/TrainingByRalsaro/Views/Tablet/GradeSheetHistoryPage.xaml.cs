/*
 * Shows a popup with the grading history of one assessment topic, built around a list whose row
 * layout is created in code rather than XAML. The topic view model becomes the binding source for
 * the page content, and each row's controls bind to properties of the history item that row shows.
 * For each row, the sidebar colour is picked from boolean grade flags, the header shows either a
 * score or an NA/NO marker, and then the instructor and detail sections follow. Colours, fonts and
 * styles come from FindResource, which checks the page resources before the application resources.
 */
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetHistoryPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Constructor & Destructors

        public GradeSheetHistoryPage()
            : base()
        {
            // Builds the XAML tree that declares HistoryList and Content, so the view model
            // constructor chains here before it touches either of them.
            InitializeComponent();
        }

        /// <summary>
        /// Shows the history of a topic: its previous sessions, latest first.
        /// </summary>
        /// <param name="vm">The topic.</param>
        public GradeSheetHistoryPage(GradeSheetAssessmentTopicViewModel vm)
            : this()
        {
            // A DataTemplate built from a factory calls CreateHistoryItemCell once for each cell
            // it needs, so no controls are shared between rows; the bindings inside resolve
            // against that row's item.
            HistoryList.ItemTemplate = new DataTemplate(CreateHistoryItemCell);
            // Setting the context on Content rather than on the page lets every XAML binding below
            // it inherit the topic view model.
            Content.BindingContext = vm;
        }

        #endregion

        #region Item template

        /// <summary>
        /// Each row is a fixed-width two-column grid. With a 350 width, the 0.025 and 1 star
        /// columns split it to about 8.5 units for the sidebar and 341.5 for the body. The body
        /// sits in a ScrollView, so long comments can scroll inside the row.
        /// </summary>
        private ViewCell CreateHistoryItemCell()
        {
            var grid = new Grid
            {
                WidthRequest = 350,
                Margin = new Thickness(0, 0, 0, 15)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.025, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var sidebar = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 2,
                CornerRadius = 5
            };
            Grid.SetColumn(sidebar, 0);
            // Each trigger watches one boolean flag on the item. Values 3, 4 and 5 all map to the
            // same OK style, so those grades look alike; 1, 2 and the combined NA/NO case each get
            // their own style.
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualToNANO", "histoNotationSidebarNA"));
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualTo1", "histoNotationSidebar1"));
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualTo2", "histoNotationSidebar2"));
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualTo3", "histoNotationSidebarOK"));
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualTo4", "histoNotationSidebarOK"));
            sidebar.Triggers.Add(CreateSidebarTrigger("IsValueEqualTo5", "histoNotationSidebarOK"));
            grid.Children.Add(sidebar);

            var scrollView = new ScrollView();
            Grid.SetColumn(scrollView, 1);

            var body = new StackLayout { Orientation = StackOrientation.Vertical };

            // Header: session date, time, training unit and score
            var header = new FlexLayout { JustifyContent = FlexJustify.SpaceBetween };

            var sessionLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            sessionLayout.Children.Add(new Label
            {
                FontFamily = (string)FindResource("FontAwesomeRegular"),
                Text = "\uF073",
                Padding = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 20,
                TextColor = (Color)FindResource("MediumBlue")
            });

            var dateLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("MediumGray")
            };
            // The format gives a two-digit day, an abbreviated month name and a four-digit year;
            // the month name follows the current culture.
            dateLabel.SetBinding(Label.TextProperty, new Binding("SessionStartDate", stringFormat: "{0:dd MMM yyyy}"));
            sessionLayout.Children.Add(dateLabel);

            var timeLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("MediumGray"),
                Margin = new Thickness(0, 0, 10, 0)
            };
            timeLabel.SetBinding(Label.TextProperty, new Binding("SessionStartTime"));
            sessionLayout.Children.Add(timeLabel);

            var trainingUnitLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 18,
                TextColor = (Color)FindResource("MediumGray")
            };
            trainingUnitLabel.SetBinding(Label.TextProperty, new Binding("TU"));
            sessionLayout.Children.Add(trainingUnitLabel);
            header.Children.Add(sessionLayout);

            var scoreLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The score, NA and NO blocks all sit in the same header slot and each one's
            // visibility comes from its own flag. The score shows as three labels side by side, so
            // a Value of 3 with a total of 5 reads as 3, /, 5.
            scoreLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValueANumber"));
            var valueLabel = new Label
            {
                FontSize = 18,
                TextColor = (Color)FindResource("MediumBlue")
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            scoreLayout.Children.Add(valueLabel);
            scoreLayout.Children.Add(new Label
            {
                Text = "/",
                FontSize = 18,
                TextColor = (Color)FindResource("MediumBlue")
            });
            var totalLabel = new Label
            {
                FontSize = 18,
                TextColor = (Color)FindResource("MediumBlue")
            };
            totalLabel.SetBinding(Label.TextProperty, new Binding("TotalNumberOfPoint"));
            scoreLayout.Children.Add(totalLabel);
            header.Children.Add(scoreLayout);

            // Shown in place of the score when the item's NA flag is set; the text is fixed rather
            // than bound.
            var notApplicableLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            notApplicableLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValueEqualToNA"));
            notApplicableLayout.Children.Add(new Label
            {
                Text = "NA",
                FontSize = 18,
                TextColor = (Color)FindResource("MediumBlue")
            });
            header.Children.Add(notApplicableLayout);

            var notObservedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            notObservedLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValueEqualToNO"));
            notObservedLayout.Children.Add(new Label
            {
                Text = "NO",
                FontSize = 18,
                TextColor = (Color)FindResource("MediumBlue")
            });
            header.Children.Add(notObservedLayout);
            body.Children.Add(header);

            // Instructor
            var instructorLayout = new FlexLayout
            {
                Margin = new Thickness(0, 0, 0, -5),
                JustifyContent = FlexJustify.SpaceBetween
            };
            instructorLayout.Children.Add(new Label
            {
                Text = "Instructor",
                TextColor = (Color)FindResource("MediumGray"),
                FontSize = 16
            });
            var instructorLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 16
            };
            // The instructor appears as a code taken directly from the item, not as a formatted
            // name.
            instructorLabel.SetBinding(Label.TextProperty, new Binding("InstructorCode"));
            instructorLayout.Children.Add(instructorLabel);
            body.Children.Add(instructorLayout);

            // Comment
            body.Children.Add(CreateDetailSection("Comment", "Comment", null));

            // Missing exercises
            body.Children.Add(CreateDetailSection("Missing Exercices", "MissingMission", "HasMissingMission"));

            // Observable behaviors
            body.Children.Add(CreateDetailSection("Observable Behaviors", "ObservableCodesListStr", "HasObservables"));

            // The header, instructor and detail sections all live inside the scrolling body, so
            // only the sidebar stays outside the scroll area.
            scrollView.Content = body;
            grid.Children.Add(scrollView);

            var root = new StackLayout();
            root.Children.Add(grid);

            // The grid is wrapped in a StackLayout so that the bottom margin of 15 is kept as
            // spacing between rows.
            return new ViewCell { View = root };
        }

        /// <summary>
        /// Builds a titled detail block whose text comes from valuePath. Passing a null
        /// visibilityPath leaves the block always visible, which is how the Comment section is
        /// built. The title's -8 bottom margin pulls the value label up close under it.
        /// </summary>
        private StackLayout CreateDetailSection(string title, string valuePath, string visibilityPath)
        {
            var section = new StackLayout { Orientation = StackOrientation.Vertical };
            // Visibility is bound only when a flag path is given, so items without missing
            // exercises or observables hide those sections completely.
            if (visibilityPath != null)
                section.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));

            section.Children.Add(new Label
            {
                Text = title,
                TextColor = (Color)FindResource("MediumGray"),
                FontSize = 16,
                Margin = new Thickness(0, 0, 0, -8)
            });

            var valueLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 16
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath));
            section.Children.Add(valueLabel);

            return section;
        }

        private DataTrigger CreateSidebarTrigger(string bindingPath, string styleKey)
        {
            // While the bound property on the row's item matches Value, the setter replaces the
            // BoxView's Style. When it stops matching, the earlier style comes back.
            var trigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding(bindingPath),
                Value = "true"
            };
            // The style is looked up once, when the row is built, and not again each time the
            // trigger fires.
            trigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = FindResource(styleKey)
            });
            return trigger;
        }

        /// <summary>
        /// Looks in the page dictionary first, so a page-level key hides an application-level key
        /// with the same name. It returns null when neither dictionary holds the key.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // Application.Current and its Resources are checked for null before the lookup, so a
            // missing application or dictionary falls through to the null result instead of
            // throwing.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        #endregion
    }
}
