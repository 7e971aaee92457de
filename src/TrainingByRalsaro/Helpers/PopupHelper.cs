/*
 * Shows a modal popup that asks for an email address and waits for the user's answer. The OK and
 * Cancel handlers complete the popup's task completion source, and the awaiting method then pops
 * the popup and returns the text. OK gives back a validated address and Cancel an empty string,
 * while empty or invalid input keeps the popup open with a validation message.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TrainingByRalsaro.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class PopupHelper
    {
        public static async Task<string> EmailInputPopup(string titleText, string descriptionText, string placeHolderText, string okButtonText, string cancelButtonText)
        {
            var inputView = new EmailInputView(titleText, descriptionText, placeHolderText, okButtonText, cancelButtonText, "Please enter an email.");
            var popup = new InputAlertDialogBase<string>(inputView);

            // TrySetResult lets only the first completion count, so later taps after the result is
            // set are ignored.
            inputView.OKButtonEventHandler += (sender, obj) =>
            {
                inputView = (EmailInputView) sender;
                if (!string.IsNullOrEmpty(inputView.TextInputResult))
                {
                    if (!IsValidEmail(inputView.TextInputResult))
                    {
                        inputView.SetValidationText("Please enter a valid email.");
                        inputView.IsValidationLabelVisible = true;
                        return;
                    }
                    else
                    {
                        inputView.IsValidationLabelVisible = false;
                        popup.PageClosedTaskCompletionSource.TrySetResult(inputView.TextInputResult);
                    }
                }
                else
                {
                    inputView.SetValidationText("Please enter an email.");
                    inputView.IsValidationLabelVisible = true;
                }
            };

            inputView.CancelButtonEventHandler += (sender, obj) =>
            {
                inputView.IsValidationLabelVisible = false;
                popup.PageClosedTaskCompletionSource.TrySetResult("");
            };

            // The popup is pushed first and then awaited. Popping it afterwards removes the
            // topmost popup, which is assumed to be this one.
            await PopupNavigation.Instance.PushAsync(popup);
            var result = await popup.PageClosedTask;

            await PopupNavigation.Instance.PopAsync();

            return result;
        }

        private static bool IsValidEmail(string email)
        {
            try
            {
                return Regex.IsMatch(email,
                    @"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,6})$");
            }
            catch (Exception e)
            {
                // Any exception from the regex is reported to analytics and treated as an invalid
                // address.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(e);
                return false;
            }
        }
    }
}
