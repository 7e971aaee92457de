// Stand-in for Rg.Plugins.Popup: PopupPage, PopupNavigation, Popup.Init / SendBackPressed and the navigation extensions.
// As the real plugin, a popup lies over the whole window (above the modal pages), parented to the main page, in a stack
// of its own (PopupStack, the top of which the Device prints); the pages beneath get no Appearing/Disappearing.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current screen.</summary>
    public class PopupPage : ContentPage
    {
        /// <summary>Whether a tap on the background closes the popup.</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>Whether the popup's content keeps clear of the system bars (no layout here: kept only).</summary>
        public bool HasSystemPadding { get; set; } = true;

        /// <summary>Whether the popup's content moves up over the keyboard (no layout here: kept only).</summary>
        public bool HasKeyboardOffset { get; set; } = true;

        /// <summary>Whether PushAsync/PopAsync run the popup's animations.</summary>
        public bool IsAnimationEnabled { get; set; } = true;

        protected virtual Task OnAppearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisappearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisappearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>A tap on the background; true closes the popup.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        internal async Task AppearingAnimationAsync()
        {
            await OnAppearingAnimationBeginAsync();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task DisappearingAnimationAsync()
        {
            await OnDisappearingAnimationBeginAsync();
            await OnDisappearingAnimationEndAsync();
        }
    }
}
