/*
 * Builds the profile view model through MyProfileHelper, binds it to the page content and keeps
 * the last constructed page in a static field so ClearMessagingCenter can remove its LoadMyProfile
 * subscription. A LoadMyProfile message refreshes the subscription list on the bound view model.
 * Tapping export opens a popup that shares the same view model. Choosing a subscription marks it
 * alone as selected, then fetches its personal data and stores it on the view model.
 */
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using static Xamarin.Essentials.Permissions;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : BaseContentPage
    {
        private bool _userTapped = false;
        /// <summary>
        /// Null until a page is constructed, then holds the most recently constructed page.
        /// </summary>
        private static MyProfilePage instance = null;

        public static MyProfilePage GetInstance()
        {
            return instance;
        }
        public MyProfilePage()
        {
            this.InitializeComponent();
            Title = "My Profile";
            MyProfilePageViewModel myProfilePageViewModel = MyProfileHelper.LoadMyProfilePage();
            this.Content.BindingContext = myProfilePageViewModel;

            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.LoadMyProfile.ToString(),
                (value) =>
                {
                    var myProfilePageVM = (MyProfilePageViewModel)this.Content.BindingContext;
                    MyProfileHelper.RefreshSubscriptionList(myProfilePageVM);
                });
            // Set after subscribing, so ClearMessagingCenter reaches only the page stored here.
            instance = this;
        }

        public static void ClearMessagingCenter()
        {
            var instance = GetInstance();
            if (instance != null)
            {
                MessagingCenter.Unsubscribe<string>(instance, Enums.MessagingCenterKey.LoadMyProfile.ToString()); ;
            }
        }

        private async void MyExportFhr_Clicked(object sender, EventArgs e)
        {
            // While the popup push is awaited the flag stays true, so a second tap in that time
            // returns without pushing another popup.
            if (_userTapped)
                return;

            _userTapped = true;

            var viewModel = (MyProfilePageViewModel)this.Content.BindingContext;
            MyProfileSubscriptionsPage subscriptionsPage = new MyProfileSubscriptionsPage(viewModel);
            await PopupNavigation.Instance.PushAsync(subscriptionsPage);

            _userTapped = false;
        }
        async void OnSelectedSubscription(object s, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with a null item, and this
            // return ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            // Deselect Item
            ((ListView)s).SelectedItem = null;

            // Retrieves the selected subscription
            var selectedSubscription = (MyProfileSubscriptionViewModel)e.SelectedItem;

            // Retrieves the viewwModel
            var myProfilePageVM = (MyProfilePageViewModel)this.Content.BindingContext;

            // Changes current selection
            selectedSubscription.IsSelected = true;
            // Clears IsSelected on every other entry so exactly one subscription stays flagged.
            var allOtherSubscriptions = myProfilePageVM.SubscriptionList.Where(o => o != selectedSubscription).ToList();
            foreach (var subscription in allOtherSubscriptions)
            {
                subscription.IsSelected = false;
            }

            myProfilePageVM.SelectedSubscription = selectedSubscription;

            // Display loading indicator
            myProfilePageVM.IsBusy = true;


            // Retrieves the personnal data from the selected subscription
            var resultPersonalData = await MyProfileHelper.GetPersonalData(selectedSubscription);

            myProfilePageVM.IsBusy = false;

            // The personal data is assigned on the main thread because setting it on the bound
            // view model updates the UI.
            Device.BeginInvokeOnMainThread(() =>
            {

                // Set the subscription to the view model
                myProfilePageVM.SelectedSubscription.MyProfilePersonalData = resultPersonalData;

            });
        }
    }
}
