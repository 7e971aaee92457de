using Xamarin.Forms;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class GradeSheetNotationPage : ContentPage
    {
        private sealed partial class NotationCardTemplate
        {
            /// <summary>
            /// Builds one carousel card for an assessment topic. Bindings read the topic: Name,
            /// Description, Order, HasHistoSessions and the DisplayLastTraineeHistoSession fields.
            /// Each call makes new views, so no view is shared between cards.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var titleLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                titleLabel.SetBinding(Label.TextProperty, "Name");
                // TailTruncation keeps the name on one line inside the fixed 50-unit row.
                var titleLayout = new StackLayout { HeightRequest = 50d };
                titleLayout.Children.Add(titleLabel);

                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                var descriptionLayout = new StackLayout
                {
                    HeightRequest = Device.RuntimePlatform == Device.Android ? 70d
                        : Device.RuntimePlatform == Device.iOS ? 120d
                        : 0d
                };
                descriptionLayout.Children.Add(descriptionLabel);

                // Fonts and colors come from FindResource below, which throws for a missing key
                // rather than returning null.
                var calendarIcon = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeRegular"),
                    Text = "\uF073",
                    Padding = new Thickness(0d, 0d, 10d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 26d,
                    TextColor = (Color)FindResource("MediumBlue")
                };
                Grid.SetColumn(calendarIcon, 0);

                var sessionDateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindResource("MediumGray")
                };
                // Session fields all go through DisplayLastTraineeHistoSession, so the card shows
                // only that one session. The full list opens from the history button.
                sessionDateLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.SessionStartDate", stringFormat: "{0:dd MMM yyyy}");

                var sessionTimeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindResource("MediumGray"),
                    Margin = new Thickness(0d, 0d, 10d, 0d)
                };
                sessionTimeLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.SessionStartTime");

                var unitLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindResource("MediumGray")
                };
                unitLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.TU");

                var sessionLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                sessionLayout.Children.Add(calendarIcon);
                sessionLayout.Children.Add(sessionDateLabel);
                sessionLayout.Children.Add(sessionTimeLabel);
                sessionLayout.Children.Add(unitLabel);

                var valueLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)FindResource("MediumBlue")
                };
                valueLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.Value");

                var separatorLabel = new Label
                {
                    Text = "/",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)FindResource("MediumBlue")
                };

                var totalLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)FindResource("MediumBlue")
                };
                totalLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.TotalNumberOfPoint");

                var scoreLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Score, NA and NO each show by their own flag and are spread across the header by
                // SpaceBetween.
                scoreLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayLastTraineeHistoSession.IsValueANumber");
                scoreLayout.Children.Add(valueLabel);
                scoreLayout.Children.Add(separatorLabel);
                scoreLayout.Children.Add(totalLabel);

                var notApplicableLabel = new Label
                {
                    Text = "NA",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)FindResource("MediumBlue")
                };
                var notApplicableLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                notApplicableLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayLastTraineeHistoSession.IsValueEqualToNA");
                notApplicableLayout.Children.Add(notApplicableLabel);

                var notObservedLabel = new Label
                {
                    Text = "NO",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)FindResource("MediumBlue")
                };
                var notObservedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                notObservedLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayLastTraineeHistoSession.IsValueEqualToNO");
                notObservedLayout.Children.Add(notObservedLabel);

                var headerLayout = new FlexLayout { JustifyContent = FlexJustify.SpaceBetween };
                headerLayout.Children.Add(sessionLayout);
                headerLayout.Children.Add(scoreLayout);
                headerLayout.Children.Add(notApplicableLayout);
                headerLayout.Children.Add(notObservedLayout);

                var commentTitleLabel = new Label
                {
                    Text = "Comment",
                    TextColor = (Color)FindResource("MediumGray")
                };
                var commentLabel = new Label { TextColor = Color.Black };
                commentLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.Comment");
                var commentLayout = new StackLayout { Margin = new Thickness(0d, 0d, 0d, 10d) };
                commentLayout.Children.Add(commentTitleLabel);
                commentLayout.Children.Add(commentLabel);

                var missingTitleLabel = new Label
                {
                    Text = "Missing Exercises",
                    TextColor = (Color)FindResource("MediumGray")
                };
                var missingLabel = new Label { TextColor = Color.Black };
                missingLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.MissingMission");
                var missingLayout = new StackLayout { Margin = new Thickness(0d, 0d, 0d, 10d) };
                // Missing exercises and observable behaviors hide when their flags are false. The
                // comment block is always shown.
                missingLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayLastTraineeHistoSession.HasMissingMission");
                missingLayout.Children.Add(missingTitleLabel);
                missingLayout.Children.Add(missingLabel);

                var observablesTitleLabel = new Label
                {
                    Text = "Observable Behaviors",
                    TextColor = (Color)FindResource("MediumGray")
                };
                var observablesLabel = new Label { TextColor = Color.Black };
                observablesLabel.SetBinding(Label.TextProperty, "DisplayLastTraineeHistoSession.ObservableCodesListStr");
                var observablesLayout = new StackLayout();
                observablesLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayLastTraineeHistoSession.HasObservables");
                observablesLayout.Children.Add(observablesTitleLabel);
                observablesLayout.Children.Add(observablesLabel);

                var lastSessionLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                lastSessionLayout.Children.Add(headerLayout);
                lastSessionLayout.Children.Add(commentLayout);
                lastSessionLayout.Children.Add(missingLayout);
                lastSessionLayout.Children.Add(observablesLayout);

                var lastSessionContainer = new StackLayout
                {
                    WidthRequest = 300d,
                    Margin = new Thickness(0d, 0d, 0d, 15d)
                };
                lastSessionContainer.Children.Add(lastSessionLayout);

                var historyLayout = new StackLayout();
                // The whole last-session block shows only when the topic HasHistoSessions.
                historyLayout.SetBinding(VisualElement.IsVisibleProperty, "HasHistoSessions");
                historyLayout.Children.Add(lastSessionContainer);

                var historyScroll = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = historyLayout
                };

                var historyIcon = new Label
                {
                    Margin = new Thickness(10d, 0d, 5d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = (string)FindResource("FontAwesomeSolid"),
                    Text = "\uF1DA",
                    FontSize = 20d,
                    TextColor = Color.White,
                    WidthRequest = 20d
                };

                var historyTap = new TapGestureRecognizer();
                // All cards share the page's OpenHistoryPage handler. The topic's Order, bound as
                // CommandParameter, is what tells one card's tap from another's.
                historyTap.Tapped += root.OpenHistoryPage;
                historyTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Order");

                var historyButtonContent = new StackLayout();
                historyButtonContent.GestureRecognizers.Add(historyTap);
                historyButtonContent.Children.Add(historyIcon);

                var historyButtonLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };
                historyButtonLayout.Children.Add(historyButtonContent);

                // 70 wide with 10 padding on each side leaves 50 inside. The 20-wide icon and its
                // 10 + 5 side margins take 35 of that.
                var historyButtonFrame = new Frame
                {
                    CornerRadius = 10f,
                    Padding = new Thickness(10d),
                    WidthRequest = 70d,
                    BackgroundColor = Color.FromHex("#86A6B8"),
                    HasShadow = false,
                    Margin = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS
                        ? new Thickness(0d, 0d, 0d, 5d)
                        : new Thickness(0d),
                    Content = historyButtonLayout
                };

                var historyButtonFlex = new FlexLayout();
                historyButtonFlex.Children.Add(historyButtonFrame);

                var cardLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                cardLayout.Children.Add(titleLayout);
                cardLayout.Children.Add(descriptionLayout);
                cardLayout.Children.Add(historyScroll);
                cardLayout.Children.Add(historyButtonFlex);

                var cardFrame = new Frame
                {
                    Margin = new Thickness(30d, 0d, 0d, 0d),
                    CornerRadius = 10f,
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = cardLayout
                };

                var templateRoot = new ContentView { Content = cardFrame };
                return templateRoot;
            }

            /// <summary>
            /// Tries each VisualElement in parentValues in order, then the application resources.
            /// The DataTemplate entry is not a VisualElement and is passed over, so the order is
            /// carousel, page layout, page.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }
                // Unlike the history page's lookup, the indexer throws KeyNotFoundException for a
                // missing key instead of returning null.
                return Application.Current.Resources[key];
            }
        }
    }
}
