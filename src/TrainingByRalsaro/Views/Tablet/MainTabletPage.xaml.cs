/*
 * Builds the tablet's tabbed main page with one tab per tablet menu entry, then listens on
 * MessagingCenter for messages that show alerts, open the trainee registration modal, add or
 * remove tabs, and refresh tab counters. Each tab is a NavigationPage mapped to its
 * MenuItemViewModel in menuItems. CreateTab fills that map, RemoveMenu drops entries from it, and
 * SetCounter reads it. Tabs are found by the id read back from their AutomationId, which CreateTab
 * sets. Adding and removing tabs is dispatched to the main thread, while counter updates run on
 * the sending thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    /// <summary>
    /// The tablet main page: a tab per menu entry; entries come and go as subscriptions change.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabletPage : TabbedPage
    {
        /// <summary>
        /// The keys are the NavigationPage wrappers held in Children, not menuItem.Page, so a tab
        /// found in Children leads straight to its entry.
        /// </summary>
        private readonly Dictionary<Page, MenuItemViewModel> menuItems = new Dictionary<Page, MenuItemViewModel>();

        public MainTabletPage()
        {
            InitializeComponent();

            foreach (var menuItem in MenuItemStore.GetTabletMenu())
            {
                Children.Add(CreateTab(menuItem));
            }

            // The call is not awaited, so the constructor continues at once and never observes the
            // loading's result.
            InitHelper.LoadDataAsync(this);

            // The disclaimer is pushed whenever the DisclaimerOk key is absent from the
            // application properties; the key's stored value is never checked.
            if (!Application.Current.Properties.ContainsKey(ApplicationProperties.DisclaimerOk.ToString()))
            {
                Navigation.PushModalAsync(new DisclaimerPage());
            }

            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.ApplicationMessage.ToString(), message =>
            {
                DisplayAlert("", message, "Ok");
            });

            MessagingCenter.Subscribe<List<TraineeRegistrationViewModel>>(this, MessagingCenterKey.TrainneRegistrationLoaded.ToString(), listTraineeRegistrationViewModel =>
            {
                // A null or empty list opens no registration page.
                if (listTraineeRegistrationViewModel != null && listTraineeRegistrationViewModel.Count > 0)
                {
                    Navigation.PushModalAsync(new TraineeRegistrationPage(listTraineeRegistrationViewModel, Navigation));
                }
            });

            // Menu entries added when a subscription gives access to them
            SubscribeAddMenu(MessagingCenterKey.RefreshMenuMyTasks, Constants.ID_MENU_MY_TASKS, MenuItemStore.GetMyTaskTabletMenu);
            SubscribeAddMenu(MessagingCenterKey.RefreshMenuFeedback, Constants.ID_MENU_FEEDBACK, MenuItemStore.GetFeedbackTabletMenu);
            SubscribeAddMenu(MessagingCenterKey.RefreshMenuMyProfile, Constants.ID_MENU_MY_PROFILE, MenuItemStore.GetMyProfileTabletMenu);
            SubscribeAddMenu(MessagingCenterKey.RefreshMenuSynchronization, Constants.ID_MENU_SYNCHRONIZATION, MenuItemStore.GetSynchronizationMenu);

            // Menu entries removed when the last subscription giving access to them is deleted
            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RefreshMenuRemoveMyTasks.ToString(), param =>
            {
                // Removing My Tasks also removes Feedback. RemoveMenu does nothing for an id
                // without a tab, so either tab may already be gone.
                RemoveMenu(Constants.ID_MENU_MY_TASKS);
                RemoveMenu(Constants.ID_MENU_FEEDBACK);
            });

            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RefreshMenuRemoveMyProfile.ToString(), param =>
            {
                // My Profile is kept while either a trainee or an instructor subscription remains.
                if (!SubscriptionHelper.HasTraineeSubscription() && !SubscriptionHelper.HasInstructorSubscription())
                {
                    RemoveMenu(Constants.ID_MENU_MY_PROFILE);
                }
            });

            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RefreshMenuRemoveSynchronization.ToString(), param =>
            {
                RemoveMenu(Constants.ID_MENU_SYNCHRONIZATION);
            });

            // Counters of the tasks and feedbacks to do
            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RefreshTasksNumber.ToString(), param =>
            {
                // If the My Tasks tab is absent, SetCounter finds no page and the count is
                // dropped.
                SetCounter(Constants.ID_MENU_MY_TASKS, TraineeTasksHelper.GetTraineeTasksNumber());
            });

            MessagingCenter.Subscribe<string>(this, MessagingCenterKey.RefreshFeedbackNumber.ToString(), param =>
            {
                SetCounter(Constants.ID_MENU_FEEDBACK, FeedbackHelper.GetTraineeFeedbackNumber());
            });
        }

        /// <summary>
        /// Creates the tab of a menu entry: a navigation page holding the entry's page, tagged with its id and order.
        /// </summary>
        private NavigationPage CreateTab(MenuItemViewModel menuItem)
        {
            // The inner page gets the plain title, while the tab title may carry the counter. For
            // example, Title "My tasks" with a counter gives "My tasks " followed by CounterStr.
            menuItem.Page.Title = menuItem.Title;

            var navigationPage = new NavigationPage(menuItem.Page)
            {
                Title = menuItem.HasCounter ? string.Format("{0} {1}", menuItem.Title, menuItem.CounterStr) : menuItem.Title,
                IconImageSource = menuItem.Icon,
                BarBackgroundColor = (Color)Application.Current.Resources["LightBlue"],
                BarTextColor = Color.White
            };
            // The id is what SubscribeAddMenu, RemoveMenu and SetCounter match tabs by; the order
            // is stored with it for InsertPageByOrder.
            navigationPage.SetAutomationId(menuItem.Id, menuItem.Order);
            // The indexer overwrites an existing key instead of throwing as Add would.
            menuItems[navigationPage] = menuItem;

            return navigationPage;
        }

        /// <summary>
        /// On each message with this key, the tab is created from a fresh entry given by
        /// getMenuItem. Repeated messages add at most one tab per id.
        /// </summary>
        private void SubscribeAddMenu(MessagingCenterKey key, int menuId, Func<MenuItemViewModel> getMenuItem)
        {
            MessagingCenter.Subscribe<string>(this, key.ToString(), param =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The check runs inside the queued action, so when two messages are queued,
                    // the second sees the tab the first inserted.
                    if (!Children.Any(o => o.GetIdFromAutomationId() == menuId))
                    {
                        this.InsertPageByOrder(CreateTab(getMenuItem()));
                    }
                });
            });
        }

        /// <summary>
        /// Removes the tab with this id and its map entry on the main thread; an id without a tab
        /// is ignored.
        /// </summary>
        private void RemoveMenu(int menuId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = Children.FirstOrDefault(o => o.GetIdFromAutomationId() == menuId);
                if (page != null)
                {
                    this.RemovePageById(menuId);
                    // The page found above is the map key; after RemovePageById it is no longer
                    // reachable through Children.
                    menuItems.Remove(page);
                }
            });
        }

        /// <summary>
        /// Runs on the sending thread, without main-thread dispatch. It does nothing unless both
        /// the tab and its entry exist.
        /// </summary>
        private void SetCounter(int menuId, int counter)
        {
            var page = Children.FirstOrDefault(o => o.GetIdFromAutomationId() == menuId);
            if (page != null && menuItems.TryGetValue(page, out var menuItem))
            {
                menuItem.Counter = counter;
                // The title is rebuilt the same way as in CreateTab, so a counter that no longer
                // counts leaves the plain title.
                page.Title = menuItem.HasCounter ? string.Format("{0} {1}", menuItem.Title, menuItem.CounterStr) : menuItem.Title;
            }
        }
    }
}
