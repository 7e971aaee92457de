/*
 * Builds the navigation menus for phone and tablet layouts as lists of MenuItemViewModel, each
 * carrying an Id, title, icon, a newly constructed page and an Order value. Both builders start
 * from five fixed entries (Planning, Site Info, Subscriptions, News, About). They then add entries
 * depending on the subscriptions SubscriptionHelper reports and on the IsDigital application
 * property, append the Admin entry and sort with MenuItemComparer. The Get...Menu factory methods
 * supply the added entries, and the tablet builder uses IsItemAlreadyInMenu so My Profile is added
 * at most once. Every call constructs new page instances, so each call yields a new menu rather
 * than a cached one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Views;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Services
{
    public class MenuItemStore
    {
        /// <summary>
        /// Phone menu Ids run 1 to 7 plus 10, and the Order values of the added entries (45, 46,
        /// 49) fall between News at 40 and About at 50. Returns an ObservableCollection filled from
        /// the sorted list, whereas the tablet builder returns the List itself.
        /// </summary>
        public static ObservableCollection<MenuItemViewModel> GetPhoneMenu()
        {
            List<MenuItemViewModel> menuItemViewModels = new List<MenuItemViewModel>()
            {
                
                new MenuItemViewModel()
                {
                    Id = 1,
                    Title ="Planning",
                    Icon="menuplanning.png",
                    Page = new Views.Phone.PlanningPage(),
                    Order= 10
                },
                new MenuItemViewModel()
                {
                    Id = 2,
                    Title ="Site Info",
                    Icon="menusiteinfo.png",
                    Page = new Views.Phone.SiteInfoPage(),
                    Order= 20
                }
                ,
                new MenuItemViewModel()
                {
                    Id = 3,
                    Title ="Subscriptions",
                    Icon="menunews.png",
                    Page = new SubscriptionsPage(),
                    Order= 30
                }
                ,
                new MenuItemViewModel()
                {
                    Id = 4,
                    Title ="News",
                    Icon="menunews.png",
                    Page = new Views.Phone.NewsPage(),
                    Order= 40
                },
                new MenuItemViewModel()
                {
                    Id = 5,
                    Title ="About",
                    Icon="menuabout.png",
                    Page = new AboutPage(),
                    Order= 50
                }
            };

            // Only trainees get My Tasks and My Feedback; a trainee whose IsDigital is false, or
            // who has no IsDigital property, still gets My Feedback.
            if (SubscriptionHelper.HasTraineeSubscription())
            {
                // The key check keeps a missing IsDigital property from throwing; when the key is
                // present, the stored value has to be a bool or the cast below throws.
                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.IsDigital.ToString()))
                {
                    var isDigital = (bool)Application.Current.Properties[Enums.ApplicationProperties.IsDigital.ToString()];
                    if (isDigital)
                    {
                        menuItemViewModels.Add(GetMyTaskPhoneMenu());
                    }
                }

                menuItemViewModels.Add(GetFeedbackPhoneMenu());
            }

            // Admin is added for every user, whatever the subscriptions.
            menuItemViewModels.Add(GetAdminMenu());
            menuItemViewModels.Sort(new MenuItemComparer());

            return new ObservableCollection<MenuItemViewModel>(menuItemViewModels);
        }

        /// <summary>
        /// Counter is evaluated once from TraineeTasksHelper when the item is built, so it holds
        /// the task count at the time the menu was built.
        /// </summary>
        public static MenuItemViewModel GetMyTaskPhoneMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 6,
                Title = "My Tasks",
                Icon = "menusubscriptions.png",
                Page = new MyTasksPage(),
                Order = 45,
                Counter = TraineeTasksHelper.GetTraineeTasksNumber()
            };
        }

        public static MenuItemViewModel GetFeedbackPhoneMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 7,
                Title = "My Feedback",
                Icon = "feedback.png",
                Page = new FeedbackPage(),
                Order = 46
            };
        }

        /// <summary>
        /// Tablet menu: the same five fixed entries with white icon variants, plus My Tasks and My
        /// Feedback for trainees, My Profile for trainees or instructors, Synchro for instructors
        /// and Admin for everyone. A user with both subscriptions still gets a single My Profile
        /// entry, because each branch checks for Id 8 before adding it.
        /// </summary>
        public static List<MenuItemViewModel> GetTabletMenu()
        {
            List<MenuItemViewModel> menuItemViewModels = new List<MenuItemViewModel>()
            {
                new MenuItemViewModel()
                {
                    Id = 1,
                    Title = "Planning",
                    Icon = "menuplanningwhite.png",
                    Page = new Views.Tablet.PlanningPage(),
                    Order=10
                },
                new MenuItemViewModel()
                {
                    Id = 2,
                    Title ="Site Info",
                    Icon="menusiteinfowhite.png",
                    Page = new Views.Tablet.SiteInfoPage(),
                    Order= 20
                }
                ,
                new MenuItemViewModel()
                {
                    Id = 3,
                    Title ="Subscriptions",
                    Icon="menunewswhite.png",
                    Page = new SubscriptionsPage(),
                    Order= 30
                }
                ,
                new MenuItemViewModel()
                {
                    Id = 4,
                    Title ="News",
                    Icon="menunewswhite.png",
                    Page = new Views.Phone.NewsPage(),
                    Order= 40
                },
                new MenuItemViewModel()
                {
                    Id = 5,
                    Title ="About",
                    Icon="menuaboutwhite.png",
                    Page = new AboutPage(),
                    Order= 50
                }
            };

            if (SubscriptionHelper.HasTraineeSubscription())
            {
                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.IsDigital.ToString()))
                {
                    var isDigital = (bool)Application.Current.Properties[Enums.ApplicationProperties.IsDigital.ToString()];
                    if (isDigital)
                    {
                        menuItemViewModels.Add(GetMyTaskTabletMenu());
                    }
                }


                // Id 8 is the My Profile entry; checking by Id here and again in the instructor
                // branch is what keeps a user with both subscriptions from getting it twice.
                bool isItemAlreadyInMenu = IsItemAlreadyInMenu(menuItemViewModels, 8);
                if (!isItemAlreadyInMenu)
                {
                    menuItemViewModels.Add(GetMyProfileTabletMenu());
                }

                menuItemViewModels.Add(GetFeedbackTabletMenu());
            }
            if (SubscriptionHelper.HasInstructorSubscription())
            {
                //add synchronize menu item for instructor
                bool isItemAlreadyInMenu = IsItemAlreadyInMenu(menuItemViewModels, 8);
                // Skipped when the trainee branch already added My Profile, so
                // GetMyProfileTabletMenu and its messaging-center clear run at most once per
                // GetTabletMenu call.
                if (!isItemAlreadyInMenu)
                {
                    menuItemViewModels.Add(GetMyProfileTabletMenu());
                }

                menuItemViewModels.Add(GetSynchronizationMenu());
            }
            menuItemViewModels.Add(GetAdminMenu());
            menuItemViewModels.Sort(new MenuItemComparer());

            return menuItemViewModels;
        }

        /// <summary>
        /// Linear scan comparing Ids; a null or empty menu returns false.
        /// </summary>
        private static bool IsItemAlreadyInMenu(List<MenuItemViewModel> menu, int id)
        {
            if (menu != null && menu.Count > 0)
            {
                foreach (var item in menu)
                {
                    if (item.Id == id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static MenuItemViewModel GetMyTaskTabletMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 6,
                Title = "My Tasks",
                Icon = "menusubscriptionwhite.png",
                Page = new MyTasksPage(),
                Order = 45,
                Counter = TraineeTasksHelper.GetTraineeTasksNumber()
            };
        }

        public static MenuItemViewModel GetFeedbackTabletMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 7,
                Title = "My Feedback",
                Icon = "feedbackwhite.png",
                Page = new FeedbackPage(),
                Order = 46
            };
        }

        /// <summary>
        /// The clear happens before the new MyProfilePage is constructed. The entry reuses the
        /// feedback icon and takes Order 47, after My Feedback at 46.
        /// </summary>
        public static MenuItemViewModel GetMyProfileTabletMenu()
        {
            //remove subscribe to message bcenter to prevent from recreating connection
            MyProfilePage.ClearMessagingCenter();

            return new MenuItemViewModel()
            {
                Id = 8,
                Title = "My Profile",
                Icon = "feedbackwhite.png",
                Page = new MyProfilePage(),
                Order = 47

            };
        }

        public static MenuItemViewModel GetSynchronizationMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 9,
                Title = "Synchro",
                Icon = "menusynchronizewhite.png",
                Page = new Views.Phone.SynchronizationPage(),
                Order = 48
            };
        }

        /// <summary>
        /// Shared by both menus with Id 10 and Order 49, the highest of the added entries; it
        /// reuses the synchronization icon.
        /// </summary>
        public static MenuItemViewModel GetAdminMenu()
        {
            return new MenuItemViewModel()
            {
                Id = 10,
                Title = "Admin",
                Icon = "menusynchronizewhite.png",
                Page = new AdministrationPage(),
                Order = 49
            };
        }
    }
}
