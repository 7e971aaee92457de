/*
 * Builds, in code, the item template for the grading section of the page and keeps a typed
 * reference to the page's view model. The constructor hands LoadGradeSheetCardTemplate to a
 * DataTemplate, so each item gets its own card whose bindings resolve against that item: a header
 * with title, badge and status icons, a grade picker, and a row of past sessions. Tap gestures on
 * the title and the badge carry the item's Order and Id as command parameters into
 * OpenNotationPage and OpenGradeSheetInfoPage. Styles, fonts, colours and converters all come
 * through FindResource, which checks the page dictionary before the application's.
 */
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Common.Controls;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
	public partial class GradeSheetPage : BaseContentPage
	{
        /// <summary>
        /// Reassigned on every binding context change; it holds null whenever the context is not a
        /// GradeSheetPageViewModel.
        /// </summary>
        GradeSheetPageViewModel viewModel;
		public GradeSheetPage ()
		{
			InitializeComponent ();
			// The factory delegate is called by the template each time it needs a new view, so no
			// view instance is shared between cards.
			grdGradingSheetSection.ItemTemplate = new DataTemplate(LoadGradeSheetCardTemplate);
		}

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as cast yields null instead of throwing when the context is some other type.
            viewModel = BindingContext as GradeSheetPageViewModel;
        }

        #endregion//Overrides

        #region Templates

        /// <summary>
        /// The binding paths below are relative to the item bound to the card, not to the page's
        /// view model.
        /// </summary>
        object LoadGradeSheetCardTemplate()
        {
            // Card title, tapping opens the notation page
            var titleLayout = new StackLayout
            {
                WidthRequest = 270,
                Margin = new Thickness(0, 12, 0, 0)
            };
            var notationTap = new TapGestureRecognizer();
            notationTap.Tapped += OpenNotationPage;
            // Binding Order into CommandParameter lets the handler read the tapped card's Order
            // from the recognizer it receives as sender.
            notationTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Order");
            titleLayout.GestureRecognizers.Add(notationTap);

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "Name");
            titleLabel.Style = (Style)FindResource("GradeSheetCardTitle");
            titleLayout.Children.Add(titleLabel);

            // Info badge, tapping opens the grade sheet info page
            var infoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40
            };
            var infoTap = new TapGestureRecognizer();
            infoTap.Tapped += OpenGradeSheetInfoPage;
            // Same pattern as the title tap, but the badge passes the item's Id.
            infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");
            infoLayout.GestureRecognizers.Add(infoTap);

            var infoIcon = new Label
            {
                FontFamily = (string)FindResource("FontAwesomeSolid"),
                Text = "\uF129",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                TextColor = (Color)FindResource("MediumBlue"),
                Margin = new Thickness(0)
            };
            infoIcon.SetBinding(VisualElement.BackgroundColorProperty, "AssessmentCardBackgroundColor");
            // The icon binds IsVersion1Visible directly, while the count and OBTitle labels bind
            // the same flag through InverseBooleanConverter, so one flag switches the badge's
            // content.
            infoIcon.SetBinding(VisualElement.IsVisibleProperty, "IsVersion1Visible");
            infoLayout.Children.Add(infoIcon);

            var observableCountLabel = new Label
            {
                FontSize = 12,
                TextColor = (Color)FindResource("MediumBlue")
            };
            observableCountLabel.SetBinding(Label.TextProperty, "ObservableCountStr");
            observableCountLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsVersion1Visible", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
            observableCountLabel.HorizontalTextAlignment = TextAlignment.End;
            observableCountLabel.Padding = new Thickness(0);
            observableCountLabel.Margin = new Thickness(0);
            observableCountLabel.FontAttributes = FontAttributes.Bold;
            // The 14 of this label plus the 26 of the OBTitle label add up to the badge's 40
            // height request.
            observableCountLabel.HeightRequest = 14;
            infoLayout.Children.Add(observableCountLabel);

            var obTitleLabel = new Label();
            obTitleLabel.SetBinding(Label.TextProperty, "OBTitle");
            obTitleLabel.Padding = new Thickness(0);
            obTitleLabel.FontSize = 16;
            obTitleLabel.FontAttributes = FontAttributes.Bold;
            obTitleLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            obTitleLabel.HorizontalOptions = LayoutOptions.Center;
            obTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            obTitleLabel.VerticalTextAlignment = TextAlignment.Start;
            obTitleLabel.WidthRequest = 40;
            obTitleLabel.HeightRequest = 26;
            obTitleLabel.TextColor = (Color)FindResource("MediumBlue");
            // The negative top margin pulls the title up by 10 so it sits tight under the count
            // label inside the 40 by 40 badge.
            obTitleLabel.Margin = new Thickness(0, -10, 0, 0);
            obTitleLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsVersion1Visible", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
            infoLayout.Children.Add(obTitleLabel);

            var innerInfoFrame = new Frame
            {
                Padding = new Thickness(1),
                CornerRadius = 5,
                HasShadow = false,
                Content = infoLayout
            };

            // The outer frame draws the gray border around the inner frame; each frame adds 1 of
            // padding.
            var outerInfoFrame = new Frame
            {
                CornerRadius = 5,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(1),
                BorderColor = (Color)FindResource("MediumGray"),
                HasShadow = false,
                HeightRequest = 40,
                WidthRequest = 40,
                Content = innerInfoFrame
            };

            var infoContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            infoContainer.Children.Add(outerInfoFrame);

            // Status icons
            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(3, 12, 10, 0)
            };
            // Each icon shows only while its own boolean property is true, so several can appear
            // side by side. The error icon is larger, 20 against 15, and takes its own colour key.
            statusLayout.Children.Add(CreateStatusIcon("\uF4FF", "IsModified", 15, "MediumGray"));
            statusLayout.Children.Add(CreateStatusIcon("\uF10B", "SavedLocally", 15, "MediumGray"));
            statusLayout.Children.Add(CreateStatusIcon("\uF0C2", "SavedInDatabase", 15, "MediumGray"));
            statusLayout.Children.Add(CreateStatusIcon("\uF12A", "HasError", 20, "StatusKOColor"));

            // SpaceBetween places the title at the start, the status icons at the end and the
            // badge in between.
            var headerLayout = new FlexLayout
            {
                JustifyContent = FlexJustify.SpaceBetween,
                HeightRequest = 40
            };
            headerLayout.Children.Add(titleLayout);
            headerLayout.Children.Add(infoContainer);
            headerLayout.Children.Add(statusLayout);

            // Grade picker
            var noteLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 12, 12, 0)
            };
            var notePicker = new NotePicker();
            // The picker is editable only while TraineeValue.IsNotEditable converts to true
            // through InverseBooleanConverter.
            notePicker.SetBinding(NotePicker.EditableProperty,
                new Binding("TraineeValue.IsNotEditable", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
            notePicker.SetBinding(NotePicker.ValueProperty, "TraineeValue.Value");
            notePicker.HeightRequest = 30;
            noteLayout.Children.Add(notePicker);

            // Past sessions
            var historyLayout = new StackLayout();
            // BindableLayout creates one child per entry of DisplayHistoSessionsInCard, built from
            // CreateGradeHistoryTemplate, and lays them out in a horizontal row 50 high.
            historyLayout.SetBinding(BindableLayout.ItemsSourceProperty, "DisplayHistoSessionsInCard");
            historyLayout.HeightRequest = 50;
            historyLayout.Margin = new Thickness(0, 5, 12, 0);
            historyLayout.Orientation = StackOrientation.Horizontal;
            BindableLayout.SetItemTemplate(historyLayout, CreateGradeHistoryTemplate());

            var cardContent = new StackLayout
            {
                WidthRequest = 350,
                HeightRequest = 132
            };
            cardContent.Children.Add(headerLayout);
            cardContent.Children.Add(noteLayout);
            cardContent.Children.Add(historyLayout);

            var card = new Frame
            {
                Margin = new Thickness(5),
                CornerRadius = 10,
                HasShadow = false,
                BorderColor = (Color)FindResource("MediumGray")
            };
            // The card and the badge icon bind the same AssessmentCardBackgroundColor, so the icon
            // blends into its card.
            card.SetBinding(VisualElement.BackgroundColorProperty, "AssessmentCardBackgroundColor");
            card.Padding = GetCardPadding();
            card.Content = cardContent;

            // The template returns this wrapper, so the card's margin of 5 applies inside the root
            // view of the item.
            var root = new StackLayout();
            root.Children.Add(card);
            return root;
        }

        /// <summary>
        /// Builds one glyph label in the solid icon font whose visibility follows a boolean path on
        /// the item and whose colour is looked up by resource key.
        /// </summary>
        Label CreateStatusIcon(string glyph, string visibilityPath, double fontSize, string colorKey)
        {
            var icon = new Label
            {
                FontFamily = (string)FindResource("FontAwesomeSolid"),
                Text = glyph
            };
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            icon.FontSize = fontSize;
            // The cast throws if the resource under colorKey is not a Color.
            icon.TextColor = (Color)FindResource(colorKey);
            return icon;
        }

        /// <summary>
        /// Android and UWP get a left padding of 20, iOS gets 7, both with 7 at the bottom; any
        /// other platform gets default(Thickness), which is zero on every side.
        /// </summary>
        static Thickness GetCardPadding()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.UWP:
                    return new Thickness(20, 0, 0, 7);
                case Device.iOS:
                    return new Thickness(7, 0, 0, 7);
                default:
                    return default(Thickness);
            }
        }

        object FindResource(string key)
        {
            // Page resources win, so a page can override an application resource under the same
            // key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // Without a TryGetValue check here, a key present in neither dictionary fails in the
            // indexer instead of returning null.
            return Application.Current.Resources[key];
        }

        #endregion//Templates
    }
}
