// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation (see PopupPage.cs for how popups are shown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        /// <summary>The popup navigation of the application.</summary>
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        private class PopupNavigationImpl : IPopupNavigation
        {
            private readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                var mainPage = Application.Current?.MainPage;
                if (mainPage == null)
                    throw new InvalidOperationException("The application has no main page to show popups on.");
                // As Rg.Plugins.Popup: the popup lies over the whole window, parented to the main page; the pages
                // beneath neither disappear nor appear again.
                page.Parent = mainPage;
                stack.Add(page);
                page.SendAppearing();
                if (animate && page.IsAnimationEnabled)
                    await page.AppearingAnimationAsync();
            }

            public Task PopAsync(bool animate = true)
            {
                var page = stack.LastOrDefault();
                if (page == null)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return RemovePageAsync(page, animate);
            }

            public async Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (!stack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                if (animate && page.IsAnimationEnabled)
                    await page.DisappearingAnimationAsync();
                stack.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Imported by SessionDetailPage and the tablet PlanningPage; nothing of it is called.</summary>
    public static class NavigationExtension
    {
    }
}

namespace Rg.Plugins.Popup
{
    using Rg.Plugins.Popup.Services;

    /// <summary>
    /// Init does nothing in this stub, unlike Rg.Plugins.Popup, whose Init sets up the Android
    /// platform that shows popups.
    /// </summary>
    public static class Popup
    {
        /// <summary>Initialises the plugin for the activity.</summary>
        public static void Init(Android.Content.Context context)
        {
        }

        /// <summary>The back key: the top popup handles it or closes; true when a popup was shown, otherwise the
        /// handler (the activity's own back handling) runs.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(popup));
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
