using System;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A request for the export of my flight hour records over a period (sent by MyProfileHelper.SaveExportFhr).
    /// </summary>
    public class MyExportFhrViewModel : PageBaseViewModel
    {
        private DateTime _startDateTime;
        private DateTime _endDateTime;
        private string _message;
        private bool _hasError;
        private bool _showMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyExportFhrViewModel"/> class: the last year.
        /// </summary>
        public MyExportFhrViewModel()
        {
            EndDateTime = DateTime.Today;
            StartDateTime = DateTime.Today.AddYears(-1);
        }

        /// <summary>
        /// Gets or sets the start of the period.
        /// </summary>
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                _startDateTime = value;
                OnPropertyChanged(nameof(StartDateTime));
            }
        }

        /// <summary>
        /// Gets or sets the end of the period.
        /// </summary>
        public DateTime EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                _endDateTime = value;
                OnPropertyChanged(nameof(EndDateTime));
            }
        }

        /// <summary>
        /// Gets or sets the answer message.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the request was refused.
        /// </summary>
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the message is shown.
        /// </summary>
        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                _showMessage = value;
                OnPropertyChanged(nameof(ShowMessage));
            }
        }
    }
}
