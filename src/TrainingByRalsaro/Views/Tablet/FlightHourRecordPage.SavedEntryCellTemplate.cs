/*
 * Builds the row template for a list of saved flight-hour entries. LoadDataTemplate returns a
 * DataTemplate whose factory lays out five bound text labels and a remove button in a six-column
 * grid. It wraps that grid in a StackLayout that carries the row's opacity and tap handling, and
 * returns it as a ViewCell. The remove button and the tap both pass the row's bound item to page
 * handlers, RemoveSavedEntry_Clicked and OnFhrSavedEntrySelected, so those handlers get the entry
 * itself.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.Views.Tablet;

namespace TrainingByRalsaro.Views.Tablet
{
	public partial class FlightHourRecordPage : BaseContentPage
	{
		/// <summary>
		/// The factory lambda runs once for each cell it creates, so every cell gets its own views
		/// and its own handler subscriptions. Bindings resolve against that cell's BindingContext
		/// item.
		/// </summary>
		DataTemplate LoadDataTemplate()
		{
			return new DataTemplate(() =>
			{
				var opacityView = new Grid { Padding = new Thickness(0) };
				opacityView.RowSpacing = 1;
				opacityView.ColumnSpacing = 1;
				// The single 30-unit row matches the 30 height requested by every label and the
				// button, so the content fits the row's height.
				opacityView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				// Star widths of 5:2:2:2:2:2 total 15 parts. With 600 units of width, the pilot
				// column gets 200 and each other column gets 80, before the 1-unit column spacing.
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				opacityView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                //Pilot
				var lblPilot = new Label { Padding = new Thickness(5, 0, 0, 0), HeightRequest = 30, FontAttributes = FontAttributes.Bold, FontSize = 12, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lblPilot.SetBinding(Label.TextProperty, new Binding("Pilot"));
                // Labels set only Grid.Column. Their row stays at the default of 0, which is the
                // single row defined above.
                lblPilot.SetValue(Grid.ColumnProperty, 0);
                opacityView.Children.Add(lblPilot);

                //Role
                var lblRole = new Label { Padding = new Thickness(5, 0, 0, 0), HeightRequest = 30, FontAttributes = FontAttributes.Bold, FontSize = 12, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lblRole.SetBinding(Label.TextProperty, new Binding("Role"));
                lblRole.SetValue(Grid.ColumnProperty, 1);
                opacityView.Children.Add(lblRole);
				//From
                var lblFrom = new Label { Padding = new Thickness(5, 0, 0, 0), HeightRequest = 30, FontAttributes = FontAttributes.Bold, FontSize = 12, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lblFrom.SetBinding(Label.TextProperty, new Binding("FromStr"));
                lblFrom.SetValue(Grid.ColumnProperty, 2);
                opacityView.Children.Add(lblFrom);
				//To
                var lblTo = new Label { Padding = new Thickness(5, 0, 0, 0), HeightRequest = 30, FontAttributes = FontAttributes.Bold, FontSize = 12, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lblTo.SetBinding(Label.TextProperty, new Binding("ToStr"));
                lblTo.SetValue(Grid.ColumnProperty, 3);
                opacityView.Children.Add(lblTo);
				//FlightTime
				var lblFlightTime = new Label { Padding = new Thickness(5, 0, 0, 0), HeightRequest = 30, FontAttributes = FontAttributes.Bold, FontSize = 12, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lblFlightTime.SetBinding(Label.TextProperty, new Binding("FlightTimeStr"));
                lblFlightTime.SetValue(Grid.ColumnProperty, 4);
                opacityView.Children.Add(lblFlightTime);

				//Remove
				var btnRemove = new Button
                               {
									Text = "\uF1F8",
									FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"],
									TextColor = (Color)Application.Current.Resources["LightBlue"],
									VerticalOptions = LayoutOptions.Start,
									HorizontalOptions = LayoutOptions.Start,
									WidthRequest = 30,
									HeightRequest = 30,
									BorderRadius = 15,
									BorderWidth = 1,
									BorderColor = (Color)Application.Current.Resources["LightBlue"],
									Margin = new Thickness(10,0,0,0),
									BackgroundColor = Color.White,
									FontSize = new OnPlatform<double>
									{
										Platforms =
										{
											new On { Platform = new List<string> { "Android" }, Value = 8d },
											new On { Platform = new List<string> { "iOS" }, Value = 15d },
											new On { Platform = new List<string> { "UWP" }, Value = 8d }
										}
									}
								};
                btnRemove.SetValue(Grid.ColumnProperty, 5);
                // The button shows only when the bound item's IsEditable is true, so the remove
                // control is hidden on entries that are not editable.
                btnRemove.SetBinding(Button.IsVisibleProperty, new Binding("IsEditable"));
                // Binding to "." sets the whole row item as CommandParameter, which the Clicked
                // handler can read from the sender button.
                btnRemove.SetBinding(Button.CommandParameterProperty, new Binding("."));
				btnRemove.Clicked += RemoveSavedEntry_Clicked;

				opacityView.Children.Add(btnRemove);
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += OnFhrSavedEntrySelected;
				// This uses the same whole-item binding as the button. In Xamarin.Forms, the
				// Tapped event args carry this CommandParameter as their Parameter.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var opacity = new StackLayout();
				// Binding Opacity on the outer layout fades the entire row, grid and button
				// together, from the item's Opacity value.
				opacity.SetBinding(StackLayout.OpacityProperty, new Binding("Opacity"));
				// The recognizer sits on the outer layout, so a tap anywhere in the row raises
				// Tapped.
				opacity.GestureRecognizers.Add(tapGestureRecognizer);
				opacity.Children.Add(opacityView);

				return new ViewCell { View = opacity };
			});
		}
	}
}
