/*
 * Lets the user pick one physical resource or one flight cancellation reason for a flight, then
 * saves that choice. The constructor binds the page content to a DropDownPopupPageViewModel, and
 * every handler reads that view model back from Content.BindingContext. The selection handlers
 * clear the item already flagged IsSelected and then flag the tapped one. The validate handler
 * reads that flag, calls the matching save helper, broadcasts a refresh message through
 * MessagingCenter and closes the popup. A shared tap flag stops the validate and cancel buttons
 * from running while either one is already running.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DropDownPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
        /// <summary>
        /// Set while a button handler runs, so repeated taps return at once, and cleared only after
        /// the popup has been popped.
        /// </summary>
        bool _userTapped;
        
        public DropDownPopup(TrainingByRalsaro.ViewModels.DropDownPopupPageViewModel vm) {
            this.InitializeComponent();
            // The view model is set on Content rather than on the page, so every handler must read
            // it back from Content.BindingContext.
            this.Content.BindingContext = vm;
        }

        async void ValidateButton_Clicked(object sender, System.EventArgs e) {
            if (_userTapped)
                return;
            _userTapped = true;
            var vm = (TrainingByRalsaro.ViewModels.DropDownPopupPageViewModel)Content.BindingContext;
            vm.IsBusy = true;
            var isSaved = false;
            // DropDownItemName chooses which list this popup edits. The two checks are
            // independent, so a name that matches neither skips saving but still closes the popup.
            if (vm.DropDownItemName == Constants.DropDownItemName.FlightPhysicalResource)
            {
                var selectedPhysicalResource = vm.PhysicalResources.Where(o => o.IsSelected).FirstOrDefault();
                if (selectedPhysicalResource != null)
                {
                    var isPhysicalResourceSaved = await Helpers.AbInitioHelper.SavePhysicalResourceFhr(vm.FlightId, selectedPhysicalResource.Code,
                        selectedPhysicalResource.TrainingCenterCode, true);
                    isSaved = isPhysicalResourceSaved;
                    // Sent whenever a resource was selected, even if the save returned false.
                    // SavedInDatabase tells listeners the outcome.
                    MessagingCenter.Send<Models.PhysicalResourcePlanningRefreshModel>(
                        new Models.PhysicalResourcePlanningRefreshModel()
                        { FlightId = vm.FlightId, PhysicalResourceCode = selectedPhysicalResource?.Code, SavedInDatabase = isSaved },
                        Enums.MessagingCenterKey.RefreshPhysicalResourcePlanning.ToString());
                }
                else
                {
                    // With nothing selected, only a message is sent, and the popup still closes
                    // below.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string>("Please select a physical resource.", Enums.MessagingCenterKey.ApplicationMessage.ToString()));
                }
            }

            if (vm.DropDownItemName == Constants.DropDownItemName.FlightCancellationReason)
            {
                var selectedCancellationReason = vm.FlightCancellationReasonLabels.Where(o => o.IsSelected).FirstOrDefault();
                if (selectedCancellationReason != null)
                {
                    // The local time at validation is passed as the change date.
                    var dateOfChange = DateTime.Now;
                    var isCancellationReasonSaved = await Helpers.AbInitioHelper.SaveFlightCancellationReason(vm.FlightId, selectedCancellationReason.Id, dateOfChange, true);
                    isSaved = isCancellationReasonSaved;
                    MessagingCenter.Send<Models.FlightPlanningRefreshModel>(
                        new Models.FlightPlanningRefreshModel()
                        { FlightId = vm.FlightId, SavedInDatabase = isSaved },
                        Enums.MessagingCenterKey.RefreshFlightCancellationPlanning.ToString());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string>("Please select a cancellation reason.", Enums.MessagingCenterKey.ApplicationMessage.ToString()));
                }
            }
            vm.IsBusy = false;
            // The popup closes in every branch, after IsBusy has been reset.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            _userTapped = false;
        }

        /// <summary>
        /// Shares the tap flag with the validate handler, so cancel is ignored while a save is in
        /// progress.
        /// </summary>
        async void CancelButton_Clicked(object sender, System.EventArgs e) {
            if (_userTapped)
                return;
            _userTapped = true;
            // Close popup.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            _userTapped = false;
        }

        private void PhysicalResource_Selected(object s, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            var listview = (ListView)s;
            // Clearing the ListView selection raises this event again with a null item, which the
            // guard above returns from. The choice is then held only in IsSelected.
            listview.SelectedItem = null;
            var vm = (TrainingByRalsaro.ViewModels.DropDownPopupPageViewModel)Content.BindingContext;
            var alreadySelectedPhysicalResource = vm.PhysicalResources.Where(o => o.IsSelected).FirstOrDefault();
            if (alreadySelectedPhysicalResource != null)
                alreadySelectedPhysicalResource.IsSelected = false;
            var selectedPhysicalResource = (TrainingByRalsaro.ViewModels.PhysicalResourceViewModel)e.SelectedItem;
            // The tapped row is matched back by Code, so if two resources share a code, the first
            // one gets flagged. For example, tapping the second of two rows with code A flags the
            // first.
            var newSelectedPhysicalResource = vm.PhysicalResources.Where(o => o.Code == selectedPhysicalResource.Code).FirstOrDefault();
            if (newSelectedPhysicalResource != null)
                newSelectedPhysicalResource.IsSelected = true;
        }

        private void CancellationReason_Selected(object s, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            var listview = (ListView)s;
            listview.SelectedItem = null;
            var vm = (TrainingByRalsaro.ViewModels.DropDownPopupPageViewModel)Content.BindingContext;
            var alreadySelectedCancellationReason = vm.FlightCancellationReasonLabels.Where(o => o.IsSelected).FirstOrDefault();
            if (alreadySelectedCancellationReason != null)
                alreadySelectedCancellationReason.IsSelected = false;
            var selectedCancellationReason = (TrainingByRalsaro.ViewModels.FlightCancellationReasonLabelViewModel)e.SelectedItem;
            // This works the same way as the physical resource handler, but it matches the tapped
            // row by Name. If names repeat, the first reason with that name is flagged.
            var newSelectedCancellationReason = vm.FlightCancellationReasonLabels.Where(o => o.Name == selectedCancellationReason.Name).FirstOrDefault();
            if (newSelectedCancellationReason != null)
                newSelectedCancellationReason.IsSelected = true;
        }
    }
}
