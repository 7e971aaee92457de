/*
 * Builds in code the list cell for one mission row. The cell is a bordered frame with two rows: a
 * top row holding the teaching-unit label, the duration-update button and the grade-sheet button,
 * and a bottom row holding the from and to time buttons, an arrow glyph and the status picker.
 * Each control binds to properties of the row's binding context. Clicks and picker changes are
 * routed to handlers on the owning page held in root. Resources are looked up on that page first
 * and then on the application, and platform-specific sizes are picked by OnPlatformValue.
 */
using Xamarin.Forms;
using TrainingByRalsaro.Common.Controls;

namespace TrainingByRalsaro.Views.Tablet
{
	public partial class FlightHourRecordPage : BaseContentPage
	{
		private sealed partial class MissionCellTemplate
		{
			/// <summary>
			/// The owning page. It must be assigned before LoadDataTemplate runs, because every
			/// resource lookup and every event subscription dereferences it.
			/// </summary>
			internal FlightHourRecordPage root;

			/// <summary>
			/// Each call builds a fresh control tree and wraps it in a ViewCell returned as object.
			/// Every cell it builds subscribes the page's handlers, so one handler serves all rows
			/// and tells them apart by the sender.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var frame = new Frame
				{
					Style = (Style)FindResource("fhrTraineeInstructor_Frame"),
					Margin = new Thickness(0, 5, 0, 0),
					BorderColor = (Color)FindResource("OceanBlue"),
					Padding = OnPlatformValue(new Thickness(5, 5), new Thickness(5, 8), new Thickness(5, 5)),
					HeightRequest = OnPlatformValue<double>(90, 90, 90)
				};
				// The binding runs IsMissionPax through the inverse-boolean converter, so the
				// whole frame is hidden when IsMissionPax is true.
				frame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMissionPax")
				{
					Converter = (IValueConverter)FindResource("InverseBooleanConverter")
				});

				var teachingUnitLabel = new Label
				{
					TextColor = (Color)FindResource("LightBlue"),
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					FontSize = OnPlatformValue<double>(16, 16, 14)
				};
				teachingUnitLabel.SetBinding(Label.TextProperty, "TeachingUnit");

				var updateDurationButton = new Button
				{
					Text = "\uF2F2",
					FontFamily = (string)FindResource("FontAwesomeSolid"),
					Style = (Style)FindResource("PrimaryClickableButton"),
					HeightRequest = 35,
					WidthRequest = 50,
					FontSize = OnPlatformValue<double>(16, 16, 16)
				};
				updateDurationButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
				// The "." path binds CommandParameter to the row's binding context itself, so a
				// handler can reach the mission through the sender button's CommandParameter.
				updateDurationButton.SetBinding(Button.CommandParameterProperty, ".");
				updateDurationButton.Clicked += root.UpdateMissionDuration_Clicked;

				var gradeSheetButton = new Button
				{
					FontFamily = (string)FindResource("FontAwesomeSolid"),
					Text = "\uF19D",
					VerticalOptions = LayoutOptions.StartAndExpand,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					WidthRequest = 40,
					HeightRequest = 40,
					CornerRadius = 20,
					BorderWidth = 1,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					BackgroundColor = Color.White,
					FontSize = OnPlatformValue<double>(16, 20, 16)
				};
				gradeSheetButton.SetBinding(Button.CommandParameterProperty, ".");
				gradeSheetButton.SetBinding(Button.TextColorProperty, "GradeSheetAccessColor");
				gradeSheetButton.SetBinding(Button.BorderColorProperty, "GradeSheetAccessColor");
				gradeSheetButton.Clicked += root.OpenGradeSheetFromMission_Clicked;
				gradeSheetButton.SetBinding(VisualElement.IsVisibleProperty, "GradeSheetIsVisible");

				var fromTimeButton = new Button
				{
					BackgroundColor = Color.White,
					BorderWidth = 1,
					BorderColor = Color.Black,
					WidthRequest = 60,
					HeightRequest = 40
				};
				fromTimeButton.SetBinding(Button.TextProperty, "FromTimeStr");
				// When IsEditable is false, the time buttons stay visible but disabled, while the
				// duration button is hidden instead.
				fromTimeButton.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
				fromTimeButton.SetBinding(Button.CommandParameterProperty, ".");
				fromTimeButton.Clicked += root.FromTimeMissionButtonClicked;

				var arrowLabel = new Label
				{
					FontFamily = (string)FindResource("FontAwesomeSolid"),
					Text = "\uF105",
					FontSize = 20,
					WidthRequest = 10,
					Margin = new Thickness(5, 0, 5, 0),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center
				};

				var toTimeButton = new Button
				{
					BackgroundColor = Color.White,
					BorderWidth = 1,
					BorderColor = Color.Black,
					WidthRequest = 60,
					HeightRequest = 40
				};
				toTimeButton.SetBinding(Button.TextProperty, "ToTimeStr");
				toTimeButton.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
				toTimeButton.SetBinding(Button.CommandParameterProperty, ".");
				toTimeButton.Clicked += root.ToTimeMissionButtonClicked;

				var statusPicker = new PickerPlaceholder
				{
					PlaceHolder = "Select...",
					TitleColor = (Color)FindResource("MediumBlue"),
					TextColor = (Color)FindResource("MediumBlue"),
					HeightRequest = 30,
					FontSize = 13,
					Style = (Style)FindResource("fhrSpecificPickerMissionStatus"),
					Margin = new Thickness(0, 0, 30, 0),
					ItemDisplayBinding = new Binding("Name"),
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				statusPicker.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
				statusPicker.SetBinding(VisualElement.IsVisibleProperty, "IsStatusVisible");
				statusPicker.SetBinding(Picker.ItemsSourceProperty, "AllStatusMissions");
				// TwoWay writes the user's choice back to SelectedStatus on the row, alongside the
				// page's SelectedIndexChanged handler.
				statusPicker.SetBinding(Picker.SelectedItemProperty, "SelectedStatus", BindingMode.TwoWay);
				statusPicker.SelectedIndexChanged += root.PickerMissionStatusSelectedIndexChanged;

				frame.Content = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children =
					{
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Children =
							{
								teachingUnitLabel,
								new StackLayout
								{
									IsVisible = true,
									Margin = new Thickness(10, 0, 10, 0),
									WidthRequest = 35,
									Children =
									{
										updateDurationButton
									}
								},
								gradeSheetButton
							}
						},
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Margin = new Thickness(0),
							Padding = new Thickness(0),
							Children =
							{
								fromTimeButton,
								arrowLabel,
								toTimeButton,
								statusPicker
							}
						}
					}
				};

				// The frame is the ViewCell's only view, so hiding the frame leaves an empty cell.
				return new ViewCell
				{
					View = frame
				};
			}

			/// <summary>
			/// Page resources win over application resources. If a key is missing from both, the
			/// application dictionary's indexer throws. A value of the wrong type makes the
			/// caller's cast throw.
			/// </summary>
			private object FindResource(string key)
			{
				if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
					return value;
				return Application.Current.Resources[key];
			}

			private static T OnPlatformValue<T>(T android, T iOS, T uwp)
			{
				// For example, OnPlatformValue<double>(16, 20, 16) yields 20 on iOS, which sets
				// the grade-sheet font size.
				switch (Device.RuntimePlatform)
				{
					case Device.Android:
						return android;
					case Device.iOS:
						return iOS;
					case Device.UWP:
						return uwp;
					// Any other platform gets default(T): 0 for a double size, or a zero Thickness
					// for padding.
					default:
						return default(T);
				}
			}
		}
	}
}
