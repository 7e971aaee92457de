using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// Popup of my profile: requests the export of my flight hour records for the selected subscription.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfileSubscriptionsPage : PopupPage
    {
        private bool _userTapped = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyProfileSubscriptionsPage"/> class.
        /// </summary>
        /// <param name="viewModel">The view model of my profile page.</param>
        public MyProfileSubscriptionsPage(MyProfilePageViewModel viewModel)
        {
            InitializeComponent();
            Content.BindingContext = viewModel;
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = (MyProfilePageViewModel)Content.BindingContext;
            if (_userTapped || viewModel.SelectedSubscription == null)
            {
                return;
            }

            _userTapped = true;
            var myExportFhr = viewModel.SelectedSubscription.MyExportFhr;
            myExportFhr.IsBusy = true;
            await MyProfileHelper.SaveExportFhr(viewModel);
            myExportFhr.IsBusy = false;
            _userTapped = false;
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
