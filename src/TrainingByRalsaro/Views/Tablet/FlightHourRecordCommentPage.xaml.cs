/*
 * A popup page that shares a flight hour record view model with its caller and lets the user
 * either close it or confirm validation of the record. Validation asks for confirmation, calls the
 * helper with the view model's session, reports failures in an alert popup and then closes the
 * page. A tap flag blocks re-entry while this runs. Edits to the comment box keep a character
 * count on the view model up to date.
 */
namespace TrainingByRalsaro.Views.Tablet {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using TrainingByRalsaro.ViewModels;
    using TrainingByRalsaro.Helpers;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FlightHourRecordCommentPage : Rg.Plugins.Popup.Pages.PopupPage {
        
        /// <summary>
        /// Set while a validation tap is being handled, so repeated taps on Validate are ignored
        /// until it finishes.
        /// </summary>
        private bool _userTapped = false;
        
        public FlightHourRecordCommentPage(FlightHourRecordPageViewModel vm) {
            this.InitializeComponent();
            // The view model is bound to Content, not to the page, so the handlers below read it
            // back from Content.BindingContext.
            this.Content.BindingContext = vm;
            // A tap outside the popup does not dismiss it.
            this.CloseWhenBackgroundIsClicked = false;
        }
        
        private async void CancelButton_Clicked(object sender, System.EventArgs e) {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
        
        private async void ValidateButton_Clicked(object sender, System.EventArgs e) {
            if (this._userTapped)
            {
                return;
            }
            this._userTapped = true;

            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;
            var sessionVm = vm.Session;

            var validationConfirmation = await this.DisplayAlert("", "This action will validate the flight hour record / debriefing. Are you sure to continue?", "Yes", "No");
            if (validationConfirmation)
            {
                vm.IsBusy = true;
                vm.HasError = false;

                try
                {
                    await AbInitioHelper.ValidateFlightHourRecords(sessionVm);
                }
                catch (Exception ex)
                {
                    string message = ex.Message;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FlightHourRecordHelper.DisplayAlertPopupMessage("An error occured while trying to validate this flight hour record.");
                    });
                }
                finally
                {
                    vm.IsBusy = false;
                }

                // Runs after IsBusy is cleared, whether validation succeeded or failed.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }

            // Also reached when the user answers No, so the button works again.
            this._userTapped = false;
        }

        private void Comment_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = (FlightHourRecordPageViewModel)Content.BindingContext;

            // A null new value is treated as empty, giving a count of 0.
            var editorText = e.NewTextValue ?? string.Empty;
            var numberOfCharacters = CountNumberOfCharacters(editorText);
            vm.CommentCharacterCount = numberOfCharacters.ToString();
        }

        /// <summary>
        /// Counts UTF-16 chars, the same as Length: "abc" gives 3, and an emoji made of a surrogate
        /// pair counts as 2.
        /// </summary>
        private int CountNumberOfCharacters(string text)
        {
            int count = 0;

            foreach (var i in text)
            {
                count += 1;
            }

            return count;
        }
    }
}
