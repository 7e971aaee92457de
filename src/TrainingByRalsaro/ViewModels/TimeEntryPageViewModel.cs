/*
 * Holds the state of a time entry popup: the time and date being picked, which picker it serves,
 * the session, and whether the date is shown too.
 */
using System;
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.ViewModels
{
    public class TimeEntryPageViewModel : PageBaseViewModel
    {
        public TimeEntryPageViewModel()
        {

        }

        public TimeSpan Time { get; set; }
        public DateTime Date { get; set; }
        public Constants.FlightTimePicker TimePickerType { get; set; }
        public bool IsBlockOnOff { get; set; }
        public int Id { get; set; }
        public string TcCode { get; set; }
        public string TimeEntryTitle { get; set; }

        public SessionViewModel Session { get; set; }

        private bool _DisplayWithDate { get; set; }

        /// <summary>
        /// Changing DisplayWithDate also raises the two properties derived from it, so the popup
        /// height and the glyph update together; the other properties raise no notifications.
        /// </summary>
        public bool DisplayWithDate
        {
            get { return _DisplayWithDate; }
            set
            {
                _DisplayWithDate = value;
                OnPropertyChanged("DisplayWithDate");
                OnPropertyChanged("TimeEntryHeightRequest");
                OnPropertyChanged("TextFontAwesomeExtendedDisplay");
            }
        }

        public bool IsDateFormat { get; set; }

        /// <summary>
        /// 270 when only the time is shown, 400 when the date is shown as well.
        /// </summary>
        public int TimeEntryHeightRequest
        {
            get
            {
                if (!DisplayWithDate)
                {
                    return 270;
                }

                return 400;
            }
        }


        /// <summary>
        /// Switches between two icon-font glyph codes depending on DisplayWithDate.
        /// </summary>
        public string TextFontAwesomeExtendedDisplay
        {
            get
            {
                if (!DisplayWithDate)
                {
                    return "\uF13A";
                }

                return "\uF139";
            }
        }
    }
}
