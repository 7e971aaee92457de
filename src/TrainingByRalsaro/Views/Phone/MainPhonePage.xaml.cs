/*
 * Phone shell page with a slide-out menu and a detail area. The constructor wires menu selection,
 * starts loading data without awaiting it, and shows a disclaimer modal until acknowledged. It
 * also subscribes to text alerts and to trainee registration lists. Picking a menu item replaces
 * the detail with that item's page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPhonePage : MasterDetailPage
	{
		public MainPhonePage()
		{
			InitializeComponent();

			MasterPage.ListView.ItemSelected += ListView_ItemSelected;

			// Not awaited, so the constructor carries on while loading runs.
			Helpers.InitHelper.LoadDataAsync(this);

			IconImageSource = "slideout.png";

			// Only the key's presence is checked, not its stored value.
			if (!Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.DisclaimerOk.ToString()))
            {
				Navigation.PushModalAsync(new TrainingByRalsaro.Views.DisclaimerPage());
            }


            MessagingCenter.Subscribe<string>(
			this,
			Enums.MessagingCenterKey.ApplicationMessage.ToString(),
			(message) =>
				{
				DisplayAlert("", message, "Ok");
				});

			MessagingCenter.Subscribe<List<ViewModels.TraineeRegistrationViewModel>>(
				this,
				Enums.MessagingCenterKey.TrainneRegistrationLoaded.ToString(),
				(ListTraineeRegistrationViewModel) =>
				{
					// A null or empty list opens no page.
					if (ListTraineeRegistrationViewModel != null && ListTraineeRegistrationViewModel.Count > 0)
					{
						Navigation.PushModalAsync(new TraineeRegistrationPage(ListTraineeRegistrationViewModel, Navigation));
					}
				});
		}

		void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as Models.MenuItemViewModel;
			if (item == null)
				return;

			var page = item.Page;

			page.Title = item.Title;

			// A fresh NavigationPage each time drops the previous detail's navigation stack.
			Detail = new NavigationPage(page);
			IsPresented = false;

			// Clearing the selection lets the same item be tapped again. The null selection this
			// raises exits at the early return.
			MasterPage.ListView.SelectedItem = null;
		}
	}
}
