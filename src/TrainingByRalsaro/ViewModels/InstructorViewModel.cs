/*
 * Instructor model built on PilotViewModel, plus a small role item used in its selectable role
 * collection. The instructor fixes its PilotType and builds its photo URL from its code. Its phone
 * and mail commands pass the number or address to platform services resolved through
 * DependencyService.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class InstructorRoleViewModel : PageBaseViewModel
    {
        public int Id { get; set; }
        public String Role { get; set; }
    }

    public class InstructorViewModel : PilotViewModel
    {
        public InstructorViewModel()
        {
            PhoneCommand = new Command(OnPhone);
            MailCommand = new Command(OnMail);
            Missions = new System.Collections.Generic.List<FlightMissionViewModel>();
        }

        public override PilotType PilotType => PilotType.Instructor;

        /// <summary>
        /// Not created in the constructor, so it stays null until assigned.
        /// </summary>
        public ObservableCollection<InstructorRoleViewModel> InstructorFhrRoles { get; set; }

        private InstructorRoleViewModel _selectedInstructorFhrRole;
        public InstructorRoleViewModel SelectedInstructorFhrRole
        {
            get => _selectedInstructorFhrRole;
            set
            {
                _selectedInstructorFhrRole = value;
                OnPropertyChanged(nameof(SelectedInstructorFhrRole));
            }
        }

        public string Code { get; set; }
        public ICommand PhoneCommand { get; }
        public ICommand MailCommand { get; }
        /// <summary>
        /// Joined with one space; a null name part is treated as an empty string.
        /// </summary>
        public string FirstAndLastName => FirstName + " " + LastName;
        public string Phone { get; set; }
        public string Email { get; set; }

        public bool HasPhone => !string.IsNullOrEmpty(Phone);
        public bool HasEmail => !string.IsNullOrEmpty(Email);

        public void OnPhone()
        {
            DependencyService.Get<IPhoneHelper>().Call(Phone);
        }

        public void OnMail()
        {
            DependencyService.Get<IMailHelper>().Send(Email);
        }

        /// <summary>
        /// Appends the instructor path to the backend base; for example, Code "AB1" gives the base
        /// followed by "Instructor/AB1/Photo".
        /// </summary>
        public override string UrlPhoto => BackendHelper.UrlMCTWSBase + "Instructor/" + Code + "/Photo";
    }
}
