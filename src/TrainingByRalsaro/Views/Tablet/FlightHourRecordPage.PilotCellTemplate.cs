/*
 * Builds in code the list cell for one entry on the tablet flight hour record page: a ViewCell
 * holding a Frame with a name label above a horizontal row of duration, role controls, a grade
 * sheet button and a chevron. Each control binds by property name to the cell's binding context,
 * so the item supplies text, visibility and enabled states. The owning page must be in root before
 * LoadDataTemplate runs, because resources are found through it and the picker, switch and button
 * events go to its handlers. ForPlatform picks sizes and paddings per platform.
 */
using TrainingByRalsaro.Common.Controls;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
	public partial class FlightHourRecordPage : BaseContentPage
	{
		private sealed partial class FlightHourRecordCellTemplate
		{
			/// <summary>
			/// Owning page. It is dereferenced by FindResource and by each event subscription
			/// below, so LoadDataTemplate throws if it is still null.
			/// </summary>
			internal FlightHourRecordPage root;

			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				// Each call makes a fresh scope on its own cell, so the switch name registered
				// below is unique per row rather than per page.
				Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

				var frame = new Frame();
				frame.Style = (Style)FindResource("fhrTraineeInstructor_Frame");
				frame.Padding = new Thickness(0, 5, 0, 0);
				frame.SetBinding(Frame.BorderColorProperty, "BorderColor");
				// This platform value is the padding that applies: Android 5 all round, iOS 5
				// horizontal and 8 vertical, UWP 5 all round.
				frame.Padding = ForPlatform(new Thickness(5, 5), new Thickness(5, 8), new Thickness(5, 5));

				var contentStack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				var nameLabel = new Label
				{
					TextColor = (Color)FindResource("LightBlue"),
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					FontSize = ForPlatform(16d, 16d, 14d)
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				contentStack.Children.Add(nameLabel);

				var detailsStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(0),
					Padding = new Thickness(0)
				};

				var durationLabel = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = ForPlatform(16d, 16d, 14d)
				};
				durationLabel.SetBinding(Label.TextProperty, "FlightPhaseDurationStr");
				detailsStack.Children.Add(durationLabel);

				var roleStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Start
				};

				var observerStack = new StackLayout
				{
					Margin = new Thickness(5, 0, 0, 0)
				};
				// The OBS label shows only when IsTraineePax is true.
				observerStack.SetBinding(VisualElement.IsVisibleProperty, "IsTraineePax");

				var observerLabel = new Label
				{
					Text = "OBS",
					TextColor = (Color)FindResource("MediumBlue"),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = ForPlatform(16d, 16d, 14d)
				};
				observerStack.Children.Add(observerLabel);
				roleStack.Children.Add(observerStack);

				// Looked up once and reused for the three inverted bindings below.
				var inverseBooleanConverter = (IValueConverter)FindResource("InverseBooleanConverter");

				var rolePickerStack = new StackLayout();
				// Binds the same IsTraineePax flag as the OBS stack, but through the converter, so
				// the picker is the alternative to the observer label.
				rolePickerStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTraineePax", converter: inverseBooleanConverter));

				var rolePicker = new PickerPlaceholder();
				rolePicker.SetValue(PickerPlaceholder.PlaceHolderProperty, "Select...");
				rolePicker.TitleColor = (Color)FindResource("MediumBlue");
				rolePicker.TextColor = (Color)FindResource("MediumBlue");
				rolePicker.SetBinding(VisualElement.IsEnabledProperty, "IsTraineePickerEditable");
				rolePicker.HeightRequest = 40d;
				rolePicker.FontSize = 13d;
				rolePicker.WidthRequest = 100d;
				rolePicker.Margin = new Thickness(0, 0, 30, 0);
				rolePicker.SetBinding(Picker.ItemsSourceProperty, "TraineeFhrRoles");
				rolePicker.ItemDisplayBinding = new Binding("Role");
				// TwoWay so a user's choice writes back to SelectedTraineeFhrRole, while
				// SelectedIndexChanged also informs the page.
				rolePicker.SetBinding(Picker.SelectedItemProperty, "SelectedTraineeFhrRole", BindingMode.TwoWay);
				rolePicker.HorizontalOptions = LayoutOptions.CenterAndExpand;
				// Subscribed once per created cell; the page handler gets this picker as sender.
				rolePicker.SelectedIndexChanged += root.PickerTraineeRoleSelectedIndexChanged;
				rolePickerStack.Children.Add(rolePicker);
				roleStack.Children.Add(rolePickerStack);

				var pfPmContainer = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand
				};

				var pfPmStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				pfPmStack.SetBinding(VisualElement.IsVisibleProperty, "IsPfPmSwitchVisible");

				var pfLabel = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Text = "PF",
					Style = (Style)FindResource("fhrDataCards_Label")
				};
				pfPmStack.Children.Add(pfLabel);

				var pfPmSwitch = new Switch();
				// Registered in this cell's scope so the switch can be found by name within the
				// row.
				nameScope.RegisterName("PfPmSwitchToggle", pfPmSwitch);
				// StyleId is filled only when unset, keeping any value already present.
				if (pfPmSwitch.StyleId == null)
				{
					pfPmSwitch.StyleId = "PfPmSwitchToggle";
				}
				pfPmSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
				pfPmSwitch.OnColor = (Color)FindResource("LightGray");
				pfPmSwitch.ThumbColor = Color.Green;
				// Switch raises Toggled whenever IsToggled changes, including when this binding
				// sets it, so the page handler also runs as rows are bound.
				pfPmSwitch.SetBinding(Switch.IsToggledProperty, "PfPmSwitchToggle");
				pfPmSwitch.Margin = new Thickness(0, 7, 0, 0);
				pfPmSwitch.Toggled += root.PfOrPmSwitch_Toggled;
				pfPmSwitch.HorizontalOptions = LayoutOptions.Center;
				pfPmSwitch.WidthRequest = ForPlatform(50d, 60d, 50d);
				pfPmStack.Children.Add(pfPmSwitch);

				var pmLabel = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Text = "PM",
					Style = (Style)FindResource("fhrDataCards_Label")
				};
				pfPmStack.Children.Add(pmLabel);
				pfPmContainer.Children.Add(pfPmStack);
				roleStack.Children.Add(pfPmContainer);
				detailsStack.Children.Add(roleStack);

				var gradeSheetStack = new StackLayout
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0)
				};
				// The grade sheet area shows only when IsFlight is false, and the button inside
				// additionally needs HasGradeSheet.
				gradeSheetStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFlight", converter: inverseBooleanConverter));

				var gradeSheetButton = new Button();
				gradeSheetButton.FontFamily = (string)FindResource("FontAwesomeSolid");
				gradeSheetButton.Text = "\uF19D";
				// Binds the whole row item, so the Clicked handler can read the item from the
				// button's CommandParameter.
				gradeSheetButton.SetBinding(Button.CommandParameterProperty, ".");
				gradeSheetButton.TextColor = (Color)FindResource("LightBlue");
				gradeSheetButton.VerticalOptions = LayoutOptions.Center;
				gradeSheetButton.HorizontalOptions = LayoutOptions.EndAndExpand;
				gradeSheetButton.WidthRequest = 40d;
				gradeSheetButton.HeightRequest = 40d;
				// A radius of 20 on a 40 by 40 button gives a round outline.
				gradeSheetButton.SetValue(Button.BorderRadiusProperty, 20);
				gradeSheetButton.BorderWidth = 1d;
				gradeSheetButton.BorderColor = (Color)FindResource("LightBlue");
				gradeSheetButton.Margin = new Thickness(0, 0, 0, 0);
				gradeSheetButton.Padding = new Thickness(0, 0, 0, 0);
				gradeSheetButton.BackgroundColor = Color.White;
				gradeSheetButton.Clicked += root.OpenGradeSheet_Clicked;
				gradeSheetButton.SetBinding(VisualElement.IsVisibleProperty, "HasGradeSheet");
				gradeSheetButton.FontSize = ForPlatform(16d, 20d, 16d);
				gradeSheetStack.Children.Add(gradeSheetButton);
				detailsStack.Children.Add(gradeSheetStack);

				var selectedIconStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness(0, 0, 0, 0)
				};
				// The chevron needs both DisplaySelectedIcon on its stack and IsTraineePax false
				// on the label itself.
				selectedIconStack.SetBinding(VisualElement.IsVisibleProperty, "DisplaySelectedIcon");

				var selectedIconLabel = new Label
				{
					FontFamily = (string)FindResource("FontAwesomeSolid"),
					Text = "\uF105",
					FontSize = 20d,
					TextColor = (Color)FindResource("MediumBlue")
				};
				selectedIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTraineePax", converter: inverseBooleanConverter));
				selectedIconStack.Children.Add(selectedIconLabel);
				detailsStack.Children.Add(selectedIconStack);

				contentStack.Children.Add(detailsStack);
				frame.Content = contentStack;
				cell.View = frame;
				return cell;
			}

			/// <summary>
			/// Page resources are checked first and shadow application ones with the same key; the
			/// callers' casts throw if a value has another type.
			/// </summary>
			private object FindResource(string key)
			{
				if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
				{
					return value;
				}
				// The application dictionary's indexer throws KeyNotFoundException when the key is
				// absent there too.
				return Application.Current.Resources[key];
			}

			/// <summary>
			/// Arguments are ordered Android, iOS, UWP; any other platform gets default(T), so
			/// ForPlatform(16d, 16d, 14d) yields 14 on UWP and 0 on an unlisted platform, and a
			/// Thickness yields zero padding.
			/// </summary>
			private static T ForPlatform<T>(T android, T iOS, T uwp)
			{
				switch (Device.RuntimePlatform)
				{
					case Device.Android:
						return android;
					case Device.iOS:
						return iOS;
					case Device.UWP:
						return uwp;
					default:
						return default(T);
				}
			}
		}
	}
}
