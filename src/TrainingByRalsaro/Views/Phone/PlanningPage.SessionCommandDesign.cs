/*
 * Builds the planning screen in code and binds it by property path to a PlanningViewModel that the
 * constructor creates. The screen has a course banner, a date header with a hidden date picker, a
 * pull-to-refresh session list, and a grid of status messages. Flags such as
 * HasSubscriptionsAndSessions and NotHasSubscriptionsAndSessions decide whether the list or the
 * message grid is shown. Appearing, pulling the list, picking a date and pressing Refresh each run
 * a view-model command. Tapping a session either opens its place page or shows an information
 * alert.
 */
using System;
using FontAwesome;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using CommonServiceLocator;
using TrainingByRalsaro.Common.Behaviors;
using TrainingByRalsaro.Common.Services;
using TrainingByRalsaro.Common.Constants;
using Rg.Plugins.Popup.Extensions;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanningPage : BaseContentPage
    {
        /// <summary>
        /// These controls are kept as fields because the event handlers below reach them after
        /// construction.
        /// </summary>
        private NoNetworkControl NoNetworkControl;
        private StackLayout HeaderCurrentDate;
        private DatePicker CurrentDatePicker;
        private ListView ListSessions;
        private StackLayout NoSubscriptionMessage;
        private StackLayout NoActivityMessage;
        private StackLayout NetworkPartnerMessage;
        private StackLayout LoadingIndicator;
        private Button AddSubscriptionButton;

        public PlanningPage() : base()
        {
            InitializeComponent();

            // The context is assigned after the tree is built, and the path bindings on the child
            // controls only resolve once it flows down to them.
            BindingContext = new PlanningViewModel();
        }

        /// <summary>
        /// The cast throws if the application resources hold no entry for the key or the entry is
        /// not a Color.
        /// </summary>
        private static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        private static Label CreateCourseLabel()
        {
            return new Label
            {
                TextColor = Color.White,
                FontSize = 12
            };
        }

        private static Label CreateMessageLabel()
        {
            return new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ResourceColor("MediumBlue")
            };
        }

        /// <summary>
        /// Each message layout is put in grid row 0, so they overlap in the same cell and only
        /// their visibility bindings decide which one shows.
        /// </summary>
        private static StackLayout CreateMessageLayout(string isVisiblePath)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Grid.SetRow(layout, 0);
            layout.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);

            return layout;
        }

        /// <summary>
        /// Binding paths here are plain strings, so they must match view-model property names; a
        /// misspelled path throws nothing and just leaves the control unbound.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("InverseBooleanConverter", new InverseBooleanConverter());

            this.SetBinding(TitleProperty, "Title");
            BackgroundColor = ResourceColor("LightGray");

            var rootLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = ResourceColor("LightGray")
            };

            NoNetworkControl = new NoNetworkControl { IsVisible = false };
            rootLayout.Children.Add(NoNetworkControl);

            var versionLayout = new StackLayout();
            versionLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplayVersionInformation");
            versionLayout.Children.Add(new VersionInformation());
            rootLayout.Children.Add(versionLayout);

            var courseLayout = new StackLayout
            {
                Padding = new Thickness(15, 3),
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                BackgroundColor = ResourceColor("StrongBlue"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            courseLayout.SetBinding(VisualElement.IsVisibleProperty, "HasSelectedCourse");

            var courseTypeLabel = CreateCourseLabel();
            courseTypeLabel.SetBinding(Label.TextProperty, "SelectedCourse.CourseType");
            courseLayout.Children.Add(courseTypeLabel);

            var dashLabel = CreateCourseLabel();
            dashLabel.Text = "-";
            courseLayout.Children.Add(dashLabel);

            var fromDayLabel = CreateCourseLabel();
            fromDayLabel.SetBinding(Label.TextProperty, "SelectedCourse.From", stringFormat: "{0:dd MMM}");
            fromDayLabel.FontAttributes = FontAttributes.Bold;
            courseLayout.Children.Add(fromDayLabel);

            var fromYearLabel = CreateCourseLabel();
            fromYearLabel.SetBinding(Label.TextProperty, "SelectedCourse.From", stringFormat: "{0:yyyy}");
            courseLayout.Children.Add(fromYearLabel);

            var arrowLabel = CreateCourseLabel();
            arrowLabel.Text = ">";
            courseLayout.Children.Add(arrowLabel);

            var toDayLabel = CreateCourseLabel();
            toDayLabel.SetBinding(Label.TextProperty, "SelectedCourse.To", stringFormat: "{0:dd MMM}");
            toDayLabel.FontAttributes = FontAttributes.Bold;
            courseLayout.Children.Add(toDayLabel);

            var toYearLabel = CreateCourseLabel();
            toYearLabel.SetBinding(Label.TextProperty, "SelectedCourse.To", stringFormat: "{0:yyyy}");
            courseLayout.Children.Add(toYearLabel);

            rootLayout.Children.Add(courseLayout);

            HeaderCurrentDate = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ResourceColor("LightGray2"),
                Padding = new Thickness(15, 7)
            };
            HeaderCurrentDate.SetBinding(VisualElement.IsVisibleProperty, "HasSubscriptionsAndSessions");

            var currentDateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            var currentDateTap = new TapGestureRecognizer();
            currentDateTap.Tapped += OnCurrentDateTapped;
            currentDateLayout.GestureRecognizers.Add(currentDateTap);

            var currentDateLabel = new Label
            {
                TextColor = ResourceColor("MediumBlue"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            currentDateLabel.SetBinding(Label.TextProperty, "CurrentSelectedDate", stringFormat: "{0:dd MMM yyyy}");
            currentDateLayout.Children.Add(currentDateLabel);

            currentDateLayout.Children.Add(new Image
            {
                WidthRequest = 25,
                Source = ImageSource.FromFile("picker.png"),
                VerticalOptions = LayoutOptions.Center
            });

            HeaderCurrentDate.Children.Add(currentDateLayout);

            CurrentDatePicker = new DatePicker
            {
                IsVisible = false,
                Format = "dd MMM yyyy",
                TextColor = ResourceColor("MediumBlue"),
                BackgroundColor = ResourceColor("LightGray2")
            };
            CurrentDatePicker.DateSelected += CurrentDatePicker_DateSelected;
            HeaderCurrentDate.Children.Add(CurrentDatePicker);

            var lastUpdateLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            lastUpdateLayout.Children.Add(new Label
            {
                Text = "Last update",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.End,
                TextColor = ResourceColor("MediumBlue")
            });

            var lastUpdateLabel = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.End,
                TextColor = ResourceColor("MediumBlue")
            };
            lastUpdateLabel.SetBinding(Label.TextProperty, "LastDateUpdate", stringFormat: "{0:dd MMM yyyy HH:mm}");
            lastUpdateLayout.Children.Add(lastUpdateLabel);

            HeaderCurrentDate.Children.Add(lastUpdateLayout);
            rootLayout.Children.Add(HeaderCurrentDate);

            ListSessions = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsPullToRefreshEnabled = true,
                BackgroundColor = ResourceColor("LightGray"),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 10)
            };
            ListSessions.Refreshing += ListSessions_Refreshing;
            ListSessions.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            ListSessions.BindingContextChanged += ListSessions_BindingContextChanged;
            ListSessions.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Sessions");
            ListSessions.SetBinding(VisualElement.IsVisibleProperty, "HasSubscriptionsAndSessions");
            ListSessions.ItemTemplate = new DataTemplate(LoadSessionTemplate);
            rootLayout.Children.Add(ListSessions);

            var messagesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            messagesGrid.SetBinding(VisualElement.IsVisibleProperty, "NotHasSubscriptionsAndSessions");
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            NoSubscriptionMessage = CreateMessageLayout("HasNoSubscription");

            var noSubscriptionLabel = CreateMessageLabel();
            noSubscriptionLabel.Text = "You don't have any subcription yet";
            NoSubscriptionMessage.Children.Add(noSubscriptionLabel);

            var addNewLabel = CreateMessageLabel();
            addNewLabel.Text = "add a new one to receive";
            NoSubscriptionMessage.Children.Add(addNewLabel);

            var yourPlanningLabel = CreateMessageLabel();
            yourPlanningLabel.Text = "your planning.";
            NoSubscriptionMessage.Children.Add(yourPlanningLabel);

            messagesGrid.Children.Add(NoSubscriptionMessage);

            NoActivityMessage = CreateMessageLayout("HasSubscriptionsNoSession");

            var noActivityLabel = CreateMessageLabel();
            noActivityLabel.Text = "You don't have activities to display.";
            NoActivityMessage.Children.Add(noActivityLabel);

            var refreshButton = new Button
            {
                TextColor = ResourceColor("MediumBlue"),
                Text = "Refresh",
                FontSize = 16
            };
            refreshButton.Clicked += RefreshPlanningClicked;
            NoActivityMessage.Children.Add(refreshButton);

            messagesGrid.Children.Add(NoActivityMessage);

            NetworkPartnerMessage = CreateMessageLayout("IsDisplayNetworkPartner");

            var networkPartnerLabel = CreateMessageLabel();
            networkPartnerLabel.SetBinding(Label.TextProperty, "NetworkPartnerSentence");
            NetworkPartnerMessage.Children.Add(networkPartnerLabel);

            messagesGrid.Children.Add(NetworkPartnerMessage);

            LoadingIndicator = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(LoadingIndicator, 0);
            LoadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);

            LoadingIndicator.Children.Add(new ActivityIndicator
            {
                Color = ResourceColor("MediumBlue"),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50
            });

            var loadingLabel = CreateMessageLabel();
            loadingLabel.Text = "Loading...";
            LoadingIndicator.Children.Add(loadingLabel);

            messagesGrid.Children.Add(LoadingIndicator);

            AddSubscriptionButton = new Button
            {
                Text = "ADD SUBSCRIPTION",
                BackgroundColor = ResourceColor("LightBlue"),
                TextColor = Color.White
            };
            Grid.SetRow(AddSubscriptionButton, 1);
            AddSubscriptionButton.SetBinding(Button.CommandProperty, "AddSubscriptionCommand");
            AddSubscriptionButton.SetBinding(VisualElement.IsVisibleProperty, "HasNoSubscription");
            messagesGrid.Children.Add(AddSubscriptionButton);

            rootLayout.Children.Add(messagesGrid);

            Content = rootLayout;
        }

        /// <summary>
        /// On every appearance the offline banner is hidden and sessions are loaded again, before
        /// the base class handles the event.
        /// </summary>
        protected override void OnAppearing()
        {
            NoNetworkControl.IsVisible = false;

            var viewModel = BindingContext as PlanningViewModel;

            if (viewModel != null)
            {
                viewModel.LoadSessionCommand.Execute(null);
            }

            base.OnAppearing();
        }

        private void _noNetworkControl_DismissButtonClicked(object sender, System.EventArgs e)
        {
            NoNetworkControl.IsVisible = false;
        }

        async void Cell_Tapped(object sender, System.EventArgs e)
        {
            // Each cell is expected to be a WidgetCell whose binding context is the Session it
            // shows.
            var cell = (WidgetCellView.WidgetCell)sender;
            var session = (Session)cell.BindingContext;
            
            var viewModel = (PlanningViewModel) BindingContext;

            if (viewModel == null)
                return;
            
            try
            {
                // A session without a valid place never navigates; it ends at one of the returns
                // below.
                if (session.Place == null || !session.Place.IsValid)
                {
                        if (viewModel.CurrentUser.Role != Role.TPE || 
                            viewModel.CurrentUser.RoleVerification != RoleVerificationType.Pending &&
                            viewModel.CurrentUser.RoleVerification != RoleVerificationType.None)
                        {
                            viewModel.SelectSessionsSubscriptions(session);
                        }
                    
                // && binds tighter than ||, so this returns for a pending TPE user or for any user
                // whose verification is None, and everyone else sees the alert.
                if (viewModel.CurrentUser.Role == Role.TPE &&
                    viewModel.CurrentUser.RoleVerification == RoleVerificationType.Pending || 
                    viewModel.CurrentUser.RoleVerification == RoleVerificationType.None)
                {
                    return;
                }
                else
                {
                        string displayedMessage = AppService.GetRightMessage(ServiceMessages.NO_POSITION_SUBSCRIPTION_ANONYMOUS, ServiceMessages.NO_POSITION_SUBSCRIPTION_AUTHENTICATED, ServiceMessages.NO_POSITION_SUBSCRIPTION_AUTHENTICATED_WITHOUT_ASKROLE);

                        await DisplayAlert(RessourcesNoZoom.OneInformation, displayedMessage, RessourcesNoZoom.ButtonOk);
                    }


                    return;
                }

                var newPage = new PlacePage
                {
                    SelectedPlace = session.Place
                };

                await Navigation.PushAsync(newPage);

                return;
            }
            catch (Exception)
            {
               // Any exception is swallowed here, so a failing tap simply does nothing.
               return;
            }
        }

        async void OnCurrentDateTapped(object sender, System.EventArgs e)
        {
            // The picker itself is hidden, and focusing it opens its dialog, so the date label
            // acts as the picker.
            CurrentDatePicker.Focus();
        }

        private void ListSessions_Refreshing(object sender, EventArgs e)
        {
            var viewModel = BindingContext as PlanningViewModel;

            viewModel.ReloadSessionCommand.Execute(null);

            // The spinner is cleared right after the reload command is started, and IsRefreshing
            // is also bound to IsBusy.
            ListSessions.IsRefreshing = false;
        }

        private void CurrentDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            var viewModel = BindingContext as PlanningViewModel;

            if (viewModel != null)
            {
                // The chosen date is stored on the view model before the by-date reload runs.
                viewModel.GetCurrentDate = e.NewDate;

                viewModel.ReloadSessionsByDateCommand.Execute(null);
            }
        }

        private void ListSessions_BindingContextChanged(object sender, EventArgs e)
        {
            // The picker is shown only when there is at least one session, subscriptions are
            // selected, and some session has IsForOutOfTime set to true. This check runs only when
            // the list's binding context changes.
            CurrentDatePicker.IsVisible = ((PlanningViewModel)BindingContext).Sessions != null && ((PlanningViewModel)BindingContext).Sessions.Any() 
                                          && ((PlanningViewModel)BindingContext).HasSubscriptionsSelected 
                                          && ((PlanningViewModel)BindingContext).Sessions.Any(session => session.IsForOutOfTime is true);
        }

        async void RefreshPlanningClicked(object sender, EventArgs e)
        {
            // The cast throws if the context is some other type, so the null check below only
            // covers a context that is null.
            var viewModel = (PlanningViewModel)BindingContext;

            if (viewModel != null)
                     viewModel.ReloadSessionCommand.Execute(null);
        }
    }
}
