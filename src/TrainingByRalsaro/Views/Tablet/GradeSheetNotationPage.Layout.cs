/*
 * Builds the tablet grade-sheet page in code: a hidden no-network banner, a header sharing the
 * page's binding context, a tappable back row wired to CloseCurrentPage, and a topic card
 * carousel.
 */
using TrainingByRalsaro.Common.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class GradeSheetNotationPage : ContentPage
    {
        private NoNetworkControl NoNetworkControl;
        private GradeSheetHeader Header;
        private CarouselView NotationCards;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("InverseBooleanConverter", new InverseBooleanConverter());

            var pageLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F5F5F5")
            };

            this.NoNetworkControl = new NoNetworkControl { IsVisible = false };
            pageLayout.Children.Add(this.NoNetworkControl);

            Header = new GradeSheetHeader();
            Header.SetBinding(BindableObject.BindingContextProperty, ".");
            Header.HeightRequest = 160;
            pageLayout.Children.Add(Header);

            var backRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            var backButton = new FlexLayout
            {
                JustifyContent = FlexJustify.Start,
                Margin = new Thickness(20, 10, 0, 0),
                WidthRequest = 300
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += CloseCurrentPage;
            backButton.GestureRecognizers.Add(backTap);

            var backIcon = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"],
                Text = "\uF053",
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 20,
                TextColor = Color.Black
            };
            backButton.Children.Add(backIcon);

            var backLabel = new Label
            {
                Text = "Back to competencies grid",
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            backButton.Children.Add(backLabel);

            backRow.Children.Add(backButton);
            backRow.Children.Add(new StackLayout());
            pageLayout.Children.Add(backRow);

            NotationCards = new CarouselView
            {
                Margin = new Thickness(0, 10, 0, 20),
                PeekAreaInsets = new Thickness(250)
            };
            NotationCards.SetBinding(ItemsView.ItemsSourceProperty, "CurrentGradeSheet.GradeSheetAssessmentsTopics");

            var templateLoader = new NotationCardTemplate { root = this };
            var notationCardTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { notationCardTemplate, NotationCards, pageLayout, this };
            NotationCards.ItemTemplate = notationCardTemplate;
            pageLayout.Children.Add(NotationCards);

            Content = pageLayout;
        }

        private sealed partial class NotationCardTemplate
        {
            /// <summary>
            /// Filled only after the DataTemplate exists, because the template itself is built from
            /// this loader's LoadDataTemplate.
            /// </summary>
            internal object[] parentValues;
            internal GradeSheetNotationPage root;
        }
    }
}
