/*
 * Shows one trainee registration at a time, taken from the head of a queue passed in by the
 * caller, and gates the send button behind three on-screen switches. The constructor consumes the
 * first list entry, hands the shrunken list on as the remaining queue, and sets the maintenance or
 * flight flags from the course domain. Each switch handler stores its value and recomputes the
 * view model's enable flag, which is also recomputed whenever ClickButtonProhibited changes.
 */
using System;
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraineeRegistrationPage : ContentPage
    {
        public TraineeRegistrationScreenViewModel TraineeRegistrationScreenViewModel { get; set; }

        #region Constructor
        /// <summary>
        /// Throws when the list is empty, because index 0 is read before anything else.
        /// </summary>
        public TraineeRegistrationPage(List<TraineeRegistrationViewModel> ListTraineeRegistrationVM, INavigation navigation)
        {
            InitializeComponent();

            TraineeRegistrationScreenViewModel = new TraineeRegistrationScreenViewModel
            {
                TraineeRegistrationCurrent = ListTraineeRegistrationVM[0]
            };

            //Iterator List get data and remove
            ListTraineeRegistrationVM.Remove(ListTraineeRegistrationVM[0]);

            //List TraineeRegistration pending
            TraineeRegistrationScreenViewModel.ListRemainingTraineeRegistrations = ListTraineeRegistrationVM;

            //Validation if course is Maintenance or Flight
            switch (TraineeRegistrationScreenViewModel.TraineeRegistrationCurrent.CourseDomain)
            {
                case "M":
                case "I":
                case "S":
                    TraineeRegistrationScreenViewModel.IsMaintenance = true;
                    TraineeRegistrationScreenViewModel.IsFlight = false;
                    break;
                case "F":
                    TraineeRegistrationScreenViewModel.IsMaintenance = false;
                    TraineeRegistrationScreenViewModel.IsFlight = true;
                    TraineeRegistrationScreenViewModel.ClickButtonProhibited = true;                    
                    break;
                default:
                    TraineeRegistrationScreenViewModel.IsMaintenance = false;
                    TraineeRegistrationScreenViewModel.IsFlight = false;
                    TraineeRegistrationScreenViewModel.ClickButtonProhibited = true;                    
                    break;
            }

            //Injected Navigation
            TraineeRegistrationScreenViewModel.Navigation = navigation;

            //Carregar ViewModel
            Content.BindingContext = TraineeRegistrationScreenViewModel;

            //Start buttons send disable
            ButtonSendRegistration.IsEnabled = false;
            // Lets a later change to ClickButtonProhibited re-run the check without a switch being
            // toggled.
            TraineeRegistrationScreenViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "ClickButtonProhibited") EnableRegistrationButton(); };
        }
        #endregion

        #region Events Onscreen
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page cannot be left that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        #endregion

        #region Methods
        bool switchCertificate;
        void SwitchToggled(object sender, ToggledEventArgs e)
        {
            switchCertificate = e.Value;

            //Verify data to enable button send            
            EnableRegistrationButton();
        }

        bool switchPicturesDevice;
        void SwitchToggledPicturesDevice(object sender, ToggledEventArgs e)
        {
            switchPicturesDevice = e.Value;

            //Verify data to enable button send            
            EnableRegistrationButton();
        }

        bool switchConfirmInfo;
        void SwitchToggledConfirm(object sender, ToggledEventArgs e)
        {
            switchConfirmInfo = e.Value;

            //Verify data to enable button send            
            EnableRegistrationButton();
        }

        void EnableRegistrationButton()
        {
            // All four values must be true; for example, with all three switches on but
            // ClickButtonProhibited false, the result is false.
            TraineeRegistrationScreenViewModel.IsEnableRegistrationButton = ((switchCertificate) && (switchPicturesDevice) && (switchConfirmInfo && TraineeRegistrationScreenViewModel.ClickButtonProhibited));
        }

        /// <summary>
        /// The modal push is not awaited, so this handler returns before the help page appears.
        /// </summary>
        void OnHelperMyTask(object sender, System.EventArgs e)
        {
            //Adicionar a tela 
            Navigation.PushModalAsync(new Help("Help My Tasks", true, false, false));
        }
        #endregion
    }
}
