/*
 * Generic popup whose result is of type T. It hosts a supplied view over a dimmed background.
 * Callers await PageClosedTask, which completes only when the completion source receives a result.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class InputAlertDialogBase<T> : PopupPage
    {
        /// <summary>
        /// The setter is public, and PageClosedTask follows whichever source is currently assigned.
        /// </summary>
        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; set; }
        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public InputAlertDialogBase(View contentBody)
        {
            Content = contentBody;
            // Black at 0.4 alpha dims the page behind while keeping it visible.
            BackgroundColor = new Color(0,0,0,0.4);
            PageClosedTaskCompletionSource = new TaskCompletionSource<T>();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            // Brings the content to full opacity over 250 milliseconds.
            return Content.FadeTo(1, 250);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
