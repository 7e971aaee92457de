/*
 * Holds the state of the planning page: the session list, the selected course and its network
 * partner, the flags that choose which empty-state or information message is shown, and the tablet
 * filters. Each message flag is computed from HasSubscriptions, HasSessions, IsNetworkPartner and
 * the inherited IsBusy. The setters of those inputs and the IsBusy change notification all go
 * through RefreshMessages, which re-raises the whole group. The filter properties keep no state of
 * their own; they read and write PlanningFilterHelper. The add-subscription command only posts a
 * MessagingCenter message for another page to act on.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Services;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// The planning page: sessions, selected course, messages and filters
    /// </summary>
    public class PlanningViewModel : PageBaseViewModel
    {
        private ObservableCollection<SessionViewModel> _sessions;
        private bool _hasSubscriptions;
        private bool _hasSessions;
        private bool _isNetworkPartner;
        private string _networkPartner;
        private CourseViewModel _selectedCourse;
        private DateTime? _lastDateUpdate;
        private DateTime _currentSelectedDate;
        private bool _isSessionSelected;

        public PlanningViewModel()
        {
            Sessions = new ObservableCollection<SessionViewModel>();
            // Today has no time part, so the planning scrolls to the current day until something
            // else sets this date.
            CurrentSelectedDate = DateTime.Today;
            AddSubscriptionCommand = new Command(OnAddSubscription);

            // IsBusy comes from the base class and raises only its own name, so this handler
            // re-raises the message flags that read it. Without it, a message computed while
            // loading would stay on screen after loading ends.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsBusy")
                    RefreshMessages();
            };
        }

        #region Sessions
        public ObservableCollection<SessionViewModel> Sessions
        {
            get { return _sessions; }
            set
            {
                _sessions = value;
                OnPropertyChanged("Sessions");
            }
        }

        public bool HasSubscriptions
        {
            get { return _hasSubscriptions; }
            set
            {
                _hasSubscriptions = value;
                OnPropertyChanged("HasSubscriptions");
                // The message flags below read this value, so they are re-raised after each set.
                // This happens even when the value did not change, since the setter does not
                // compare old and new values.
                RefreshMessages();
            }
        }

        public bool HasSessions
        {
            get { return _hasSessions; }
            set
            {
                _hasSessions = value;
                OnPropertyChanged("HasSessions");
                RefreshMessages();
            }
        }

        /// <summary>
        /// Scroll to the current date once the list is shown
        /// </summary>
        public bool IsScroll { get; set; }

        /// <summary>
        /// Date of the last planning load (none before the first one)
        /// </summary>
        public DateTime? LastDateUpdate
        {
            get { return _lastDateUpdate; }
            set
            {
                _lastDateUpdate = value;
                OnPropertyChanged("LastDateUpdate");
            }
        }

        /// <summary>
        /// Date the planning is scrolled to (today by default)
        /// </summary>
        public DateTime CurrentSelectedDate
        {
            get { return _currentSelectedDate; }
            set
            {
                _currentSelectedDate = value;
                OnPropertyChanged("CurrentSelectedDate");
            }
        }

        /// <summary>
        /// The detail of a session is shown (tablet)
        /// </summary>
        public bool IsSessionSelected
        {
            get { return _isSessionSelected; }
            set
            {
                _isSessionSelected = value;
                OnPropertyChanged("IsSessionSelected");
            }
        }
        #endregion

        #region Course
        public CourseViewModel SelectedCourse
        {
            get { return _selectedCourse; }
            set
            {
                _selectedCourse = value;
                OnPropertyChanged("SelectedCourse");
                // HasSelectedCourse is derived from this value and has no setter of its own, so
                // its notification is raised here.
                OnPropertyChanged("HasSelectedCourse");
            }
        }

        public bool HasSelectedCourse => SelectedCourse != null;

        /// <summary>
        /// The selected course is run by a network partner
        /// </summary>
        public bool IsNetworkPartner
        {
            get { return _isNetworkPartner; }
            set
            {
                _isNetworkPartner = value;
                OnPropertyChanged("IsNetworkPartner");
                // IsDisplayNetworkPartner and HasSubscriptionsNoSession both read this flag and
                // are re-raised through RefreshMessages.
                RefreshMessages();
            }
        }

        public string NetworkPartner
        {
            get { return _networkPartner; }
            set
            {
                _networkPartner = value;
                OnPropertyChanged("NetworkPartner");
                // NetworkPartnerSentence embeds this name, so it is re-raised too. A null name
                // leaves an empty gap in the sentence rather than failing.
                OnPropertyChanged("NetworkPartnerSentence");
            }
        }

        public string NetworkPartnerSentence => $"This course is run by our network partner {NetworkPartner}. Its sessions are not displayed.";
        #endregion

        #region Messages
        /// <summary>
        /// Example with HasSubscriptions true, HasSessions false, IsNetworkPartner true and IsBusy
        /// false: this flag and HasNoSubscription are false and IsDisplayNetworkPartner is true.
        /// HasSubscriptionsNoSession is false because it excludes the partner case, so only one
        /// message applies.
        /// </summary>
        public bool HasSubscriptionsAndSessions => HasSubscriptions && HasSessions;

        /// <summary>
        /// Unlike the message flags after it, this one ignores IsBusy and can be true while
        /// loading.
        /// </summary>
        public bool NotHasSubscriptionsAndSessions => !HasSubscriptionsAndSessions;

        public bool HasNoSubscription => !HasSubscriptions && !IsBusy;

        public bool IsDisplayNetworkPartner => IsNetworkPartner && HasSubscriptions && !HasSessions && !IsBusy;

        public bool HasSubscriptionsNoSession => HasSubscriptions && !HasSessions && !IsBusy && !IsDisplayNetworkPartner;

        /// <summary>
        /// The app version is obsolete: grade sheets and flight hour records are read-only
        /// </summary>
        public bool DisplayVersionInformation => VersionHelper.IsObsoleteVersion;

        public ICommand AddSubscriptionCommand { get; }

        /// <summary>
        /// Raises every message flag at once. Any new flag that reads HasSubscriptions,
        /// HasSessions, IsNetworkPartner or IsBusy has to be added here, or its binding will not
        /// update.
        /// </summary>
        private void RefreshMessages()
        {
            OnPropertyChanged("HasSubscriptionsAndSessions");
            OnPropertyChanged("NotHasSubscriptionsAndSessions");
            OnPropertyChanged("HasNoSubscription");
            OnPropertyChanged("IsDisplayNetworkPartner");
            OnPropertyChanged("HasSubscriptionsNoSession");
        }

        /// <summary>
        /// Opens the subscriptions screen of the menu (its page holds the training centres sent at start-up)
        /// </summary>
        private void OnAddSubscription()
        {
            // The sender is typed string, so only subscribers registered for string senders with
            // the key's enum name receive the message. If no page is subscribed, the send has no
            // effect.
            MessagingCenter.Send("", Enums.MessagingCenterKey.RedirectSubscriptionPage.ToString());
        }
        #endregion

        #region Filters (tablet)
        public bool FilterShowCancelledFlight
        {
            // The filter values live in PlanningFilterHelper, not in this instance, so anything
            // else reading the helper sees the same value. A change made directly on the helper
            // raises no notification from this view model.
            get { return PlanningFilterHelper.FilterShowCancelledFlight; }
            set
            {
                PlanningFilterHelper.FilterShowCancelledFlight = value;
                OnPropertyChanged("FilterShowCancelledFlight");
            }
        }

        public bool FilterShowOnlySessionsWithMissingGradeSheet
        {
            get { return PlanningFilterHelper.FilterShowOnlySessionsWithMissingGradeSheet; }
            set
            {
                PlanningFilterHelper.FilterShowOnlySessionsWithMissingGradeSheet = value;
                OnPropertyChanged("FilterShowOnlySessionsWithMissingGradeSheet");
            }
        }

        public bool FilterShowSessionsWithValidatedGradeSheet
        {
            get { return PlanningFilterHelper.FilterShowSessionsWithValidatedGradeSheet; }
            set
            {
                PlanningFilterHelper.FilterShowSessionsWithValidatedGradeSheet = value;
                OnPropertyChanged("FilterShowSessionsWithValidatedGradeSheet");
            }
        }

        public bool DisplayExtendedFilters
        {
            get { return PlanningFilterHelper.DisplayExtendedFilters; }
            set
            {
                PlanningFilterHelper.DisplayExtendedFilters = value;
                OnPropertyChanged("DisplayExtendedFilters");
                // The arrow text is read from PlanningFilterHelper and is raised here so its
                // binding reads it again after the flag changes.
                OnPropertyChanged("TextFontAwesomeExtendedFilters");
            }
        }

        /// <summary>
        /// Arrow of the extended filters button (up when shown)
        /// </summary>
        public string TextFontAwesomeExtendedFilters => PlanningFilterHelper.TextFontAwesomeExtendedFilters;
        #endregion
    }
}
