/*
 * Drives a two-step trainee registration form shown as a modal page. Next and Back move a step
 * counter that switches which half of the form is visible. Yes and No record the IsNotProhibited
 * answer and recolour the answer buttons. OnRegistration validates TraineeRegistrationCurrent,
 * maps it to a TraineeRegistrationSaveModel and saves it with the stored token. After a successful
 * save, shared personal details are copied into the first entry of
 * ListRemainingTraineeRegistrations and a page is pushed for it; when none remain, planning and
 * tasks are reloaded and broadcast through MessagingCenter. Validation and save errors end in
 * StopWithMessage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models.TraineeRegistration;
using TrainingByRalsaro.Views;
using Xamarin.Forms;
using TraineeRegistrationModel = TrainingByRalsaro.Models.TraineeRegistration.TraineeRegistrationModel;

namespace TrainingByRalsaro.ViewModels
{
    public class TraineeRegistrationScreenViewModel : PageBaseViewModel
    {
        private bool _stepRegistration1;
        private bool _stepRegistration2;
        private bool _buttonNextVisible;
        private bool _buttonBackEnable;
        private string _stepNumberPage;
        private bool _isMaintenance;
        private bool _isFlight;
        private bool _clickButtonProhibited;
        private bool _isEnableRegistrationButton;
        private Color _colorYesButton;
        private Color _colorNoButton;
        private Color _borderColoYesButton;
        private Color _borderColorNoButton;
        /// <summary>
        /// Current form step. It starts at 1 and is moved by NextButton and BackButton, but only
        /// the values 1 and 2 change what ScreenManagement shows.
        /// </summary>
        private int stepNumber = 1;

        public INavigation Navigation { get; set; }
        public ICommand NextButtonCommand { get; }
        public ICommand BackButtonCommand { get; }
        public ICommand RegistrationCommand { get; }
        public ICommand YesButtonCommand { get; }
        public ICommand NoButtonCommand { get; }
        public TraineeRegistrationViewModel TraineeRegistrationCurrent { get; set; }
        /// <summary>
        /// Registrations still to be filled after the current one. After a successful save, the
        /// first entry receives the current trainee's shared details and is passed, with the whole
        /// list, to a new TraineeRegistrationPage.
        /// </summary>
        public List<TraineeRegistrationViewModel> ListRemainingTraineeRegistrations { get; set; }

        /// <summary>
        /// Sets the same state as ScreenManagement's step 1 and leaves the registration button
        /// disabled. Both answer buttons are painted MediumGray so neither Yes nor No looks chosen,
        /// which requires MediumGray in the application resources.
        /// </summary>
        public TraineeRegistrationScreenViewModel()
        {
            TraineeRegistrationCurrent = new TraineeRegistrationViewModel();
            ListRemainingTraineeRegistrations = new List<TraineeRegistrationViewModel>();
            IsBusy = false;
            WelcomeCourse = "WELCOME";
            StepNumberPage = "1/2";
            StepRegistration1 = true;
            StepRegistration2 = false;
            IsEnableRegistrationButton = false;
            ButtonNextVisible = true;
            ButtonBackEnable = false;
            ClickButtonProhibited = false;
            ColorYesButton = (Color)Application.Current.Resources["MediumGray"];
            ColorNoButton = (Color)Application.Current.Resources["MediumGray"];
            BorderColorNoButton = (Color)Application.Current.Resources["MediumGray"];
            BorderColorYesButton = (Color)Application.Current.Resources["MediumGray"];
            NextButtonCommand = new Command(NextButton);
            BackButtonCommand = new Command(BackButton);
            RegistrationCommand = new Command(OnRegistration);
            YesButtonCommand = new Command(YesButton);
            NoButtonCommand = new Command(NoButton);
            Title = "REGISTRATION COURSE";
        }

        public Color BorderColorYesButton
        {
            get { return _borderColoYesButton; }
            set
            {
                _borderColoYesButton = value;
                OnPropertyChanged("BorderColorYesButton");
            }
        }

        public Color BorderColorNoButton
        {
            get { return _borderColorNoButton; }
            set
            {
                _borderColorNoButton = value;
                OnPropertyChanged("BorderColorNoButton");
            }
        }

        /// <summary>
        /// Set to true by YesButton or NoButton once either answer is clicked, and never set back
        /// to false in this class.
        /// </summary>
        public bool ClickButtonProhibited
        {
            get { return _clickButtonProhibited; }
            set
            {
                _clickButtonProhibited = value;
                OnPropertyChanged("ClickButtonProhibited");
            }
        }

        public bool IsEnableRegistrationButton
        {
            get { return _isEnableRegistrationButton; }
            set
            {
                _isEnableRegistrationButton = value;
                OnPropertyChanged("IsEnableRegistrationButton");
            }
        }

        public bool IsCertificationFormular { get; set; }

        public bool IsMaintenance
        {
            get { return _isMaintenance; }
            set
            {
                _isMaintenance = value;
                OnPropertyChanged("IsMaintenance");
            }
        }

        public bool IsFlight
        {
            get { return _isFlight; }
            set
            {
                _isFlight = value;
                OnPropertyChanged("IsFlight");
            }
        }

        /// <summary>
        /// WelcomeCourse and IsCertificationFormular are auto-properties that raise no change
        /// notification, so later changes are not pushed to bound views.
        /// </summary>
        public string WelcomeCourse { get; set; }

        public bool ButtonNextVisible
        {
            get { return _buttonNextVisible; }
            set
            {
                _buttonNextVisible = value;
                OnPropertyChanged("ButtonNextVisible");
            }
        }

        public bool ButtonBackEnable
        {
            get { return _buttonBackEnable; }
            set
            {
                _buttonBackEnable = value;
                OnPropertyChanged("ButtonBackEnable");
            }
        }

        public bool StepRegistration1
        {
            get { return _stepRegistration1; }
            set
            {
                _stepRegistration1 = value;
                OnPropertyChanged("StepRegistration1");
            }
        }

        public bool StepRegistration2
        {
            get { return _stepRegistration2; }
            set
            {
                _stepRegistration2 = value;
                OnPropertyChanged("StepRegistration2");
            }
        }

        public string StepNumberPage
        {
            get { return _stepNumberPage; }
            set
            {
                _stepNumberPage = value;
                OnPropertyChanged("StepNumberPage");
            }
        }

        public Color ColorYesButton
        {
            get { return _colorYesButton; }
            set
            {
                _colorYesButton = value;
                OnPropertyChanged("ColorYesButton");
            }
        }

        public Color ColorNoButton
        {
            get { return _colorNoButton; }
            set
            {
                _colorNoButton = value;
                OnPropertyChanged("ColorNoButton");
            }
        }

        /// <summary>
        /// Runs as async void from RegistrationCommand, so every failure is caught here. It marks
        /// the view busy and disables the button, collects missing required fields, then checks for
        /// '&lt;' or '&gt;' before mapping and saving. An invalid email stops at once with its own
        /// message, before later fields are checked.
        /// </summary>
        public async void OnRegistration()
        {
            // Records whether this modal has already been closed. The catch block uses it so it
            // does not pop a second page when the failure comes after PopModalAsync, for example
            // while reloading planning or pushing the next page.
            bool modalPopped = false;
            try
            {
                IsBusy = true;
                IsEnableRegistrationButton = false;
                bool hasMissingField = false;
                var missingFields = new List<string>();
                var current = TraineeRegistrationCurrent;

                // A selection counts as missing when nothing is chosen or the chosen entry has no
                // Id.
                if (current.GenderSelected == null || !current.GenderSelected.Id.HasValue)
                {
                    hasMissingField = true;
                    missingFields.Add("Sex");
                }
                if (string.IsNullOrEmpty(current.FirstName))
                {
                    hasMissingField = true;
                    missingFields.Add("First name");
                }
                if (string.IsNullOrEmpty(current.LastName))
                {
                    hasMissingField = true;
                    missingFields.Add("Surname");
                }
                if (string.IsNullOrEmpty(current.Email))
                {
                    hasMissingField = true;
                    missingFields.Add("Email");
                }
                else if (!IsValidEmail(current.Email))
                {
                    StopWithMessage("Please enter a valid email.");
                    return;
                }
                // Date of birth must be strictly before today. A date of today or later is
                // reported as missing, the same as no value.
                if (!current.DateOfBirth.HasValue || current.DateOfBirth.Value.Date >= DateTime.Now.Date)
                {
                    hasMissingField = true;
                    missingFields.Add("Date of birth");
                }
                if (string.IsNullOrEmpty(current.BirthCity))
                {
                    hasMissingField = true;
                    missingFields.Add("Place of birth");
                }
                if (current.BirthCountrySelected == null || !current.BirthCountrySelected.Id.HasValue)
                {
                    hasMissingField = true;
                    missingFields.Add("Country of birth");
                }
                if (current.CitizenshipSelected == null || !current.CitizenshipSelected.Id.HasValue)
                {
                    hasMissingField = true;
                    missingFields.Add("Nationality");
                }
                if (string.IsNullOrEmpty(current.PassportNumber))
                {
                    hasMissingField = true;
                    missingFields.Add("ID/Passport No.");
                }
                // License nationality and prefix rank are required only for flight courses, and
                // license nationality is checked by its Code rather than its Id.
                if (IsFlight)
                {
                    if (current.LicenseNationalitySelected == null || string.IsNullOrEmpty(current.LicenseNationalitySelected.Code))
                    {
                        hasMissingField = true;
                        missingFields.Add("License Nationality");
                    }
                    if (current.PrefixRankSelected == null || !current.PrefixRankSelected.Id.HasValue)
                    {
                        hasMissingField = true;
                        missingFields.Add("Prefix Rank");
                    }
                }

                // Computed before the missing-field check but reported only after it, so a form
                // with both problems shows the missing-field message first.
                bool hasSecurityError = HasSecurityError(current);

                if (hasMissingField)
                {
                    // Chooses singular or plural wording. For example, missing First name and
                    // Email gives "The following fields are required: First name, Email".
                    string format = missingFields.Count > 1
                        ? "The following fields are required: {0}"
                        : "The following field is required: {0}";
                    StopWithMessage(string.Format(format, string.Join(", ", missingFields)));
                    return;
                }
                if (hasSecurityError)
                {
                    StopWithMessage("Security Exception: some characters are considered potentially dangerous.");
                    return;
                }

                // The date of birth is sent as invariant-culture text with no offset, or an empty
                // string when absent. Optional selections pass null through the ?. operators.
                var saveModel = new TraineeRegistrationSaveModel
                {
                    CourseId = current.CourseId,
                    FN = current.FirstName,
                    LN = current.LastName,
                    Id = current.TraineeId,
                    TcCode = current.TcCode,
                    AdditionalInfo = new TraineeRegistrationModel
                    {
                        CourseDateEnd = current.CourseDateEnd,
                        CourseDateFrom = current.CourseDateFrom,
                        CourseDomain = current.CourseDomain,
                        CourseLocation = current.CourseLocation,
                        CourseNumber = current.CourseNumber,
                        CourseType = current.CourseType,
                        Crew = current.Crew,
                        DateOfBirthStr = current.DateOfBirth.HasValue
                            ? current.DateOfBirth.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                            : "",
                        GenderId = current.GenderSelected?.Id,
                        Email = current.Email,
                        PersoPhone = current.PersoPhone,
                        Hotel = current.Hotel,
                        GroupLeadContact = current.GroupLeadContact,
                        BirthCity = current.BirthCity,
                        LicenseNumber = current.LicenseNumber,
                        LicenseNationalityCode = current.LicenseNationalitySelected?.Code,
                        TraineeOrganization = current.TraineeOrganization,
                        BirthCountryCode = current.BirthCountrySelected?.Code,
                        CitizenshipCode = current.CitizenshipSelected?.Code,
                        PassportNumber = current.PassportNumber,
                        VisaNumber = current.VisaNumber,
                        IsNotProhibited = current.IsNotProhibited,
                        PrefixRankId = current.PrefixRankSelected?.Id
                    }
                };
                // Flight courses do not send the prohibition answer, so IsNotProhibited is cleared
                // to null.
                if (IsFlight)
                {
                    saveModel.AdditionalInfo.IsNotProhibited = null;
                }

                // The token stays empty when nothing is stored under the Token key name.
                string token = "";
                string tokenKey = Enums.ApplicationProperties.Token.ToString();
                if (Application.Current.Properties.ContainsKey(tokenKey))
                {
                    token = Application.Current.Properties[tokenKey].ToString();
                }

                TraineeRegistrationResult result = await TraineeRegistrationHelper.SaveRegistration(saveModel, token);
                if (result.IsOk)
                {
                    // Only person-level details are carried over. The next entry keeps its own
                    // names, ids, course data, TcCode and IsNotProhibited.
                    if (ListRemainingTraineeRegistrations.Count > 0)
                    {
                        var next = ListRemainingTraineeRegistrations[0];
                        next.DateOfBirth = current.DateOfBirth;
                        next.GenderSelected = current.GenderSelected;
                        next.Email = current.Email;
                        next.PersoPhone = current.PersoPhone;
                        next.Hotel = current.Hotel;
                        next.GroupLeadContact = current.GroupLeadContact;
                        next.BirthCity = current.BirthCity;
                        next.LicenseNumber = current.LicenseNumber;
                        next.LicenseNationalitySelected = current.LicenseNationalitySelected;
                        next.TraineeOrganization = current.TraineeOrganization;
                        next.BirthCountrySelected = current.BirthCountrySelected;
                        next.CitizenshipSelected = current.CitizenshipSelected;
                        next.PassportNumber = current.PassportNumber;
                        next.VisaNumber = current.VisaNumber;
                        next.PrefixRankSelected = current.PrefixRankSelected;
                        // The current modal is popped before the next page is pushed. modalPopped
                        // is set in between so that a failing push is not followed by another pop.
                        await Navigation.PopModalAsync();
                        modalPopped = true;
                        await Navigation.PushModalAsync(new TraineeRegistrationPage(ListRemainingTraineeRegistrations, Navigation));
                        return;
                    }

                    // With no registrations left, the modal closes and planning and trainee tasks
                    // are reloaded. The results are broadcast on the MyTasksLoaded and
                    // PlanningLoaded keys, with IsRedirectPlanningScreen set to false.
                    await Navigation.PopModalAsync();
                    modalPopped = true;
                    var planningResult = await PlanningHelper.LoadPlanning(true);
                    MyTasksViewModel myTasks = await TraineeTasksHelper.LoadTraineeTasks(planningResult.HasPtrTasks, planningResult.HasAttendance, planningResult.HasAssessment, true);
                    MessagingCenter.Send(myTasks, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
                    var planningRefresh = new Models.PlanningRefreshModel
                    {
                        ListSessions = planningResult.Sessions,
                        IsRedirectPlanningScreen = false
                    };
                    MessagingCenter.Send(planningRefresh, Enums.MessagingCenterKey.PlanningLoaded.ToString());
                    return;
                }

                // A save whose result is not IsOk shows the error, re-enables the button and
                // closes the modal.
                StopWithMessage("An error occured while trying to save registration. Please try later.");
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // The exception is reported to the analytics helper and not rethrown.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                StopWithMessage("An error occured while trying to save registration. Please try later.");
                if (!modalPopped)
                {
                    await Navigation.PopModalAsync();
                }
            }
        }

        /// <summary>
        /// Sends the text on the ApplicationMessage key for display elsewhere and returns the view
        /// to an editable state: button enabled and busy flag cleared.
        /// </summary>
        private void StopWithMessage(string message)
        {
            MessagingCenter.Send(message, Enums.MessagingCenterKey.ApplicationMessage.ToString());
            IsEnableRegistrationButton = true;
            IsBusy = false;
        }

        /// <summary>
        /// Returns true when any of 19 text values, including the inherited Title, contains '&lt;'
        /// or '&gt;'; null values are skipped. For example, a Hotel of "A&lt;B" makes it true even
        /// if no other value has those characters.
        /// </summary>
        private bool HasSecurityError(TraineeRegistrationViewModel traineeRegistration)
        {
            var values = new List<string>
            {
                traineeRegistration.BirthCity,
                traineeRegistration.Company,
                traineeRegistration.CourseDomain,
                traineeRegistration.CourseLocation,
                traineeRegistration.CourseNumber,
                traineeRegistration.CourseType,
                traineeRegistration.Crew,
                traineeRegistration.Email,
                traineeRegistration.FirstName,
                traineeRegistration.GroupLeadContact,
                traineeRegistration.Hotel,
                traineeRegistration.LastName,
                traineeRegistration.LicenseNumber,
                traineeRegistration.PassportNumber,
                traineeRegistration.VisaNumber,
                traineeRegistration.PersoPhone,
                traineeRegistration.TcCode,
                traineeRegistration.Title,
                traineeRegistration.TraineeOrganization
            };
            return values.Any(value => value != null && (value.Contains("<") || value.Contains(">")));
        }

        /// <summary>
        /// Increments the step counter and redraws. ScreenManagement shows the Next button only on
        /// step 1.
        /// </summary>
        private void NextButton()
        {
            stepNumber++;
            ScreenManagement(stepNumber);
        }

        /// <summary>
        /// Decrements the step counter and redraws. ScreenManagement enables the Back button only
        /// on step 2.
        /// </summary>
        private void BackButton()
        {
            stepNumber--;
            ScreenManagement(stepNumber);
        }

        /// <summary>
        /// Maps a step to the visible form half, the button states and the "n/2" label. A step
        /// other than 1 or 2 matches no case and leaves all of them as they were.
        /// </summary>
        private void ScreenManagement(int stepNumber)
        {
            switch (stepNumber)
            {
                case 1:
                    StepRegistration1 = true;
                    StepRegistration2 = false;
                    ButtonBackEnable = false;
                    ButtonNextVisible = true;
                    StepNumberPage = "1/2";
                    break;
                case 2:
                    StepRegistration1 = false;
                    StepRegistration2 = true;
                    ButtonBackEnable = true;
                    ButtonNextVisible = false;
                    StepNumberPage = "2/2";
                    break;
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                return Regex.IsMatch(email, "^([A-Za-z0-9_\\-\\.])+\\@([A-Za-z0-9_\\-\\.])+\\.([A-Za-z]{2,6})$");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                return false;
            }
        }

        /// <summary>
        /// Records a Yes answer (IsNotProhibited true), highlights Yes in LightBlue with a
        /// MediumBlue border and resets No to MediumGray.
        /// </summary>
        private void YesButton()
        {
            TraineeRegistrationCurrent.IsNotProhibited = true;
            ColorYesButton = (Color)Application.Current.Resources["LightBlue"];
            BorderColorYesButton = (Color)Application.Current.Resources["MediumBlue"];
            ColorNoButton = (Color)Application.Current.Resources["MediumGray"];
            BorderColorNoButton = (Color)Application.Current.Resources["MediumGray"];
            ClickButtonProhibited = true;
        }

        /// <summary>
        /// Mirrors YesButton for a No answer (IsNotProhibited false), highlighting No and resetting
        /// Yes to MediumGray.
        /// </summary>
        private void NoButton()
        {
            TraineeRegistrationCurrent.IsNotProhibited = false;
            ColorNoButton = (Color)Application.Current.Resources["LightBlue"];
            BorderColorNoButton = (Color)Application.Current.Resources["MediumBlue"];
            ColorYesButton = (Color)Application.Current.Resources["MediumGray"];
            BorderColorYesButton = (Color)Application.Current.Resources["MediumGray"];
            ClickButtonProhibited = true;
        }
    }
}
