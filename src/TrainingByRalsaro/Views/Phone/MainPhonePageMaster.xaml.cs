/*
 * Builds the phone master menu page, binds it to a new view model and keeps its menu in step with
 * MessagingCenter string messages. The constructor registers five handlers that all edit the view
 * model's MenuItems list: two add the Feedback or MyTasks entry when it is missing, one removes
 * both, and two refresh their counters.
 */
namespace TrainingByRalsaro.Views.Phone {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPhonePageMaster : ContentPage {
	    
        /// <summary>
        /// Public handle on the XAML list, filled in by the constructor.
        /// </summary>
        public ListView ListView;
        
        public MainPhonePageMasterViewModel MainPhonePageMasterViewModel { get; set; }
        
        public MainPhonePageMaster() {
            this.InitializeComponent();

            MainPhonePageMasterViewModel = new MainPhonePageMasterViewModel();
            
            BindingContext = MainPhonePageMasterViewModel;

            // MenuItemsListView exists only after InitializeComponent has run, so this assignment
            // must follow it.
            ListView = MenuItemsListView;

            // Subscribe to refresh menu messages
            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshMenuFeedback.ToString(), param =>
            {
                // The Any check keeps the entry from being added twice when the message repeats.
                // Insert at index 4 makes it the fifth item, so if Feedback is added first and
                // MyTasks second, MyTasks takes index 4 and pushes Feedback to 5.
                if (!MainPhonePageMasterViewModel.MenuItems.Any(o => o.Id == (int)Enums.MenuTagId.Feedback))
                    MainPhonePageMasterViewModel.MenuItems.Insert(4, Services.MenuItemStore.GetFeedbackPhoneMenu());
            });

            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshMenuMyTasks.ToString(), param =>
            {
                if (!MainPhonePageMasterViewModel.MenuItems.Any(o => o.Id == (int)Enums.MenuTagId.MyTasks))
                    MainPhonePageMasterViewModel.MenuItems.Insert(4, Services.MenuItemStore.GetMyTaskPhoneMenu());
            });

            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshMenuRemoveMyTasks.ToString(), param =>
            {
                // Each entry is looked up separately, so one that is already missing is skipped
                // without affecting the other.
                var itemMyTask = MainPhonePageMasterViewModel.MenuItems.FirstOrDefault(o => o.Id == (int)Enums.MenuTagId.MyTasks);
                if (itemMyTask != null)
                    MainPhonePageMasterViewModel.MenuItems.Remove(itemMyTask);

                var itemFeedback = MainPhonePageMasterViewModel.MenuItems.FirstOrDefault(o => o.Id == (int)Enums.MenuTagId.Feedback);
                if (itemFeedback != null)
                    MainPhonePageMasterViewModel.MenuItems.Remove(itemFeedback);
            });

            // subscribe to nb tasks, feedback  messages
            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshTasksNumber.ToString(), param =>
            {
                var item = MainPhonePageMasterViewModel.MenuItems.FirstOrDefault(o => o.Id == (int)Enums.MenuTagId.MyTasks);
                if (item != null)
                {
                    // A count message that arrives while the entry is absent is dropped, and the
                    // counter is set only by a later message.
                    item.Counter = Helpers.TraineeTasksHelper.GetTraineeTasksNumber();
                }
            });

            MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.RefreshFeedbackNumber.ToString(), param =>
            {
                var item = MainPhonePageMasterViewModel.MenuItems.FirstOrDefault(o => o.Id == (int)Enums.MenuTagId.Feedback);
                if (item != null)
                {
                    // Same rule as the task counter: nothing happens without the Feedback entry.
                    item.Counter = Helpers.FeedbackHelper.GetTraineeFeedbackNumber();
                }
            });
        }
    }
}
