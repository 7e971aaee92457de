/*
 * Shows a popup where the user types a time, or a date and time, into two-digit fields. Each field
 * is checked as it changes and again when the user validates. The constructor fills the fields
 * from the TimeEntryPageViewModel's Time or Date, or, in block on/off mode, from the session's
 * flight through ApplyDefaultTimeToEntries. The _Changed handlers turn a field red while its text
 * is out of range. ValidateButton_Clicked re-checks the fields, then either saves a new block-off
 * or block-on time for the flight or broadcasts the validated time or date through
 * MessagingCenter, and closes the popup. Both buttons share the _userTapped flag, so only one
 * click is handled at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Common.Controls;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeEntry : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set while a button click is being processed, so a second tap during the awaits is
        /// ignored. Each normal path of ValidateButton_Clicked and CancelButton_Clicked clears it
        /// again before finishing.
        /// </summary>
        bool _userTapped;
        /// <summary>
        /// Item1 is the number of days and Item2 the month number. February is listed with 28, and
        /// the leap day is added in CheckIfDayIsConsistent.
        /// </summary>
        List<Tuple<int, int>> dayAndMonthTuples = new List<Tuple<int, int>>()
        {
            Tuple.Create(31, 1),
            Tuple.Create(28, 2),
            Tuple.Create(31, 3),
            Tuple.Create(30, 4),
            Tuple.Create(31, 5),
            Tuple.Create(30, 6),
            Tuple.Create(31, 7),
            Tuple.Create(31, 8),
            Tuple.Create(30, 9),
            Tuple.Create(31, 10),
            Tuple.Create(30, 11),
            Tuple.Create(31, 12)
        };


        /// <summary>
        /// Inclusive upper bounds for each field's numeric check. The lower bound is 0 unless a
        /// caller passes 1, as the day and month checks do.
        /// </summary>
        readonly int monthMaxValue = 12;
        /// <summary>
        /// The year field holds only the last two digits, so 99 becomes 2099 once "20" is prefixed
        /// during validation.
        /// </summary>
        readonly int yearMaxValue = 99;
        readonly int minuteMaxValue = 59;
        readonly int hourMaxValue = 23;
        /// <summary>
        /// While typing, the day is only checked against 31. The real limit for the month is
        /// applied on validation by CheckIfDayIsConsistent.
        /// </summary>
        readonly int dayMaxValue = 31;

        /// <summary>
        /// The view model is bound to Content, not to the page, so the rest of the code reads it
        /// back from Content.BindingContext.
        /// </summary>
        public TimeEntry(TimeEntryPageViewModel vm)
        {
            InitializeComponent();
            Content.BindingContext = vm;
            // Tapping outside the popup does not close it, so only the Validate or Cancel handlers
            // pop it.
            CloseWhenBackgroundIsClicked = false;

            // In block on/off mode the entries are filled from the session's flight instead of
            // from vm.Time or vm.Date.
            if (!vm.IsBlockOnOff)
            {
                if (!vm.IsDateFormat)
                {
                    // Time-only mode fills just hour and minute. For example, a TimeSpan of 7:05
                    // shows "07" and "05".
                    EntryHourTime.Text = FormatTimeFromIntToString(vm.Time.Hours);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.Time.Minutes);
                }
                else
                {
                    // we display the year without century (str).2(substring) is to delete century hence to remove first 2 chars 
                    EntryDayDate.Text = FormatTimeFromIntToString(vm.Date.Day);
                    EntryMonthDate.Text = FormatTimeFromIntToString(vm.Date.Month);
                    // The two-digit year is parsed back to an int before padding. For example,
                    // 2005 gives "05", then 5, then "05" again, and 2024 gives "24".
                    EntryYearDate.Text = FormatTimeFromIntToString(int.Parse(vm.Date.Year.ToString().Substring(2, 2)));

                    EntryHourTime.Text = FormatTimeFromIntToString(vm.Date.Hour);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.Date.Minute);
                }
            }
            else
            {
                ApplyDefaultTimeToEntries(vm.Session);
            }
        }

        /// <summary>
        /// A block-off signal means the start side is being edited, so From or DateTimeStart is
        /// used; otherwise the end side, To or DateTimeEnd, is used. IsFlightPlanned picks the
        /// session's From/To over the flight's recorded DateTimeStart/DateTimeEnd.
        /// </summary>
        private void ApplyDefaultTimeToEntries(SessionViewModel vm)
        {
            // if block off
            if (vm.Flight.IsBlockOffSignal)
            {
                if (vm.Flight.IsFlightPlanned)
                {
                    // we display the year without century (str).2(substring) is to delete century hence to remove first 2 chars 
                    EntryDayDate.Text = FormatTimeFromIntToString(vm.From.Day);
                    EntryMonthDate.Text = FormatTimeFromIntToString(vm.From.Month);
                    EntryYearDate.Text = FormatTimeFromIntToString(int.Parse(vm.From.Year.ToString().Substring(2, 2)));

                    EntryHourTime.Text = FormatTimeFromIntToString(vm.From.Hour);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.From.Minute);
                }
                else
                {
                    // we display the year without century (str).2(substring) is to delete century hence to remove first 2 chars 
                    EntryDayDate.Text = FormatTimeFromIntToString(vm.Flight.DateTimeStart.Day);
                    EntryMonthDate.Text = FormatTimeFromIntToString(vm.Flight.DateTimeStart.Month);
                    EntryYearDate.Text = FormatTimeFromIntToString(int.Parse(vm.Flight.DateTimeStart.Year.ToString().Substring(2, 2)));

                    EntryHourTime.Text = FormatTimeFromIntToString(vm.Flight.DateTimeStart.Hour);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.Flight.DateTimeStart.Minute);
                }
            }
            else
            {
                if (vm.Flight.IsFlightPlanned)
                {
                    // we display the year without century (str).2(substring) is to delete century hence to remove first 2 chars 
                    EntryDayDate.Text = FormatTimeFromIntToString(vm.To.Day);
                    EntryMonthDate.Text = FormatTimeFromIntToString(vm.To.Month);
                    EntryYearDate.Text = FormatTimeFromIntToString(int.Parse(vm.To.Year.ToString().Substring(2, 2)));

                    EntryHourTime.Text = FormatTimeFromIntToString(vm.To.Hour);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.To.Minute);
                }
                else
                {
                    // we display the year without century (str).2(substring) is to delete century hence to remove first 2 chars 
                    EntryDayDate.Text = FormatTimeFromIntToString(vm.Flight.DateTimeEnd.Day);
                    EntryMonthDate.Text = FormatTimeFromIntToString(vm.Flight.DateTimeEnd.Month);
                    EntryYearDate.Text = FormatTimeFromIntToString(int.Parse(vm.Flight.DateTimeEnd.Year.ToString().Substring(2, 2)));

                    EntryHourTime.Text = FormatTimeFromIntToString(vm.Flight.DateTimeEnd.Hour);
                    EntryMinuteTime.Text = FormatTimeFromIntToString(vm.Flight.DateTimeEnd.Minute);
                }
            }
        }

        /// <summary>
        /// Left-pads to two digits: 7 gives "07", 0 gives "00" and 15 gives "15". The two-character
        /// form matters because CheckNumberOfChars rejects anything that is not exactly two
        /// characters on validation.
        /// </summary>
        string FormatTimeFromIntToString(int value)
        {
            if (value >= 10)
            {
                return value.ToString();
            }
            return "0" + value.ToString();
        }

        /// <summary>
        /// Clearing on focus lets the user type a new two-digit value instead of editing the
        /// prefilled one.
        /// </summary>
        void EntryHourTime_Focused(object sender, FocusEventArgs args)
        {
            EntryHourTime.Text = "";
        }

        void EntryMinuteTime_Focused(object sender, FocusEventArgs args)
        {
            EntryMinuteTime.Text = "";
        }

        void EntryDayDate_Focused(object sender, FocusEventArgs args)
        {
            EntryDayDate.Text = "";
        }

        void EntryMonthDate_Focused(object sender, FocusEventArgs args)
        {
            EntryMonthDate.Text = "";
        }

        void EntryYearDate_Focused(object sender, FocusEventArgs args)
        {
            EntryYearDate.Text = "";
        }

        /// <summary>
        /// Of the five _Changed handlers, only the hour handler moves focus to the next field.
        /// </summary>
        void EntryHourTime_Changed(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            var maxValue = hourMaxValue;
            var isConsistent = CheckIfConsistentNumericValue(text, maxValue);

            // Invalid text, including an empty field, leaves the entry red and skips the
            // auto-advance below.
            if (!isConsistent)
            {
                ColorizeEntry(EntryHourTime, true);
                return;
            }
            ColorizeEntry(EntryHourTime, false);

            // little utility to automatically focus next entry when first field is filled
            var numberOfChars = text.ToCharArray().Count();
            if (numberOfChars == 2)
            {
                EntryHourTime.Unfocus();
                EntryMinuteTime.Focus();
            }
        }

        void EntryMinuteTime_Changed(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            var maxValue = minuteMaxValue;
            var isConsistent = CheckIfConsistentNumericValue(text, maxValue);

            if (!isConsistent)
            {
                ColorizeEntry(EntryMinuteTime, true);
                return;
            }
            ColorizeEntry(EntryMinuteTime, false);
        }

        void EntryDayDate_Changed(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            var maxValue = dayMaxValue;
            // Day and month use a minimum of 1, so "00" turns red here, whereas hour, minute and
            // year accept 0.
            var isConsistent = CheckIfConsistentNumericValue(text, maxValue, 1);

            if (!isConsistent)
            {
                ColorizeEntry(EntryDayDate, true);
                return;
            }
            ColorizeEntry(EntryDayDate, false);
        }

        void EntryYearDate_Changed(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            var maxValue = yearMaxValue;
            var isConsistent = CheckIfConsistentNumericValue(text, maxValue);

            if (!isConsistent)
            {
                ColorizeEntry(EntryYearDate, true);
                return;
            }
            ColorizeEntry(EntryYearDate, false);
        }

        void EntryMonthDate_Changed(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            var maxValue = monthMaxValue;
            var isConsistent = CheckIfConsistentNumericValue(text, maxValue, 1);

            if (!isConsistent)
            {
                ColorizeEntry(EntryMonthDate, true);
                return;
            }
            ColorizeEntry(EntryMonthDate, false);
        }

        /// <summary>
        /// Returns true only for non-empty text that int.TryParse accepts and that lies within
        /// minValue..maxValue inclusive; null or "" give false. For example, hour "24" fails
        /// because 24 &gt; 23, and month "00" fails because 0 &lt; 1. Length is not checked here,
        /// so "7" passes; the two-character rule lives in CheckNumberOfChars.
        /// </summary>
        bool CheckIfConsistentNumericValue(string text, int maxValue, int minValue = 0)
        {
            if (text != null && text != "")
            {
                if (!int.TryParse(text, out int numeric))
                {
                    return false;
                }
                else
                {
                    if (numeric < minValue || numeric > maxValue)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the day against the length of the given month, using the table above plus the
        /// leap-year rule for February.
        /// </summary>
        bool CheckIfDayIsConsistent(string dayStr, string monthStr, string yearStr, int minValue = 1)
        {
            if (dayStr != null && dayStr != "")
            {
                if (!int.TryParse(dayStr, out int numeric))
                {
                    return false;
                }
                else
                {
                    // The month parse result is not checked. ValidateButton_Clicked calls this
                    // only after the month has passed its 1–12 check, so the lookup below finds a
                    // tuple.
                    int.TryParse(monthStr, out int month);
                    var maxValue = dayAndMonthTuples.FirstOrDefault(o => o.Item2.Equals(month)).Item1;
                    // For February the general bound is skipped, so the leap rule below can allow
                    // day 29.
                    if (numeric < minValue || (numeric > maxValue && month != 2))
                    {
                        return false;
                    }
                    // if its a february is our day valid
                    else if (month == 2)
                    {
                        // if it's a leap year we take maxValue+1
                        int.TryParse(yearStr, out int year);
                        // && binds tighter than ||, so this reads as (leap and day > 29) or (not
                        // leap and day > 28). Day "29", month "02", year "2024" passes, while year
                        // "2023" fails. The year is the four-digit form the caller builds with
                        // "20".
                        if (DateTime.IsLeapYear(year) && numeric > maxValue + 1 || !DateTime.IsLeapYear(year) && numeric > maxValue)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Red marks an invalid field. Transparent removes that marking again.
        /// </summary>
        void ColorizeEntry(Entry entry, bool error)
        {
            if (error)
            {
                entry.BackgroundColor = Color.Red;
            }
            else
            {
                entry.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// If the text is not exactly two characters, this turns the field for timeType red and
        /// returns false. With two characters it returns the range check for hour, minute, year or
        /// month, without recoloring. Day reaches default and returns true, because its limit
        /// depends on the month and is checked separately by CheckIfDayIsConsistent.
        /// </summary>
        bool CheckEntryValueConsistency(Entry entry, Constants.TimeType timeType)
        {
            var text = entry.Text;
            var isConsistentChars = CheckNumberOfChars(text);

            if (isConsistentChars)
            {
                switch (timeType)
                {
                    case Constants.TimeType.Hour:
                        int hourMaxValue = this.hourMaxValue;
                        return CheckIfConsistentNumericValue(text, hourMaxValue);
                    case Constants.TimeType.Minute:
                        int minuteMaxValue = this.minuteMaxValue;
                        return CheckIfConsistentNumericValue(text, minuteMaxValue);
                    case Constants.TimeType.Year:
                        int yearMaxValue = this.yearMaxValue;
                        return CheckIfConsistentNumericValue(text, yearMaxValue);
                    case Constants.TimeType.Month:
                        int monthMaxValue = this.monthMaxValue;
                        return CheckIfConsistentNumericValue(text, monthMaxValue, 1);
                    default:
                        break;
                }
            }
            else
            {
                if (timeType == Constants.TimeType.Hour)
                {
                    ColorizeEntry(EntryHourTime, true);
                }
                else if (timeType == Constants.TimeType.Minute)
                {
                    ColorizeEntry(EntryMinuteTime, true);
                }
                else if (timeType == Constants.TimeType.Year)
                {
                    ColorizeEntry(EntryYearDate, true);
                }
                else if (timeType == Constants.TimeType.Month)
                {
                    ColorizeEntry(EntryMonthDate, true);
                }
                else if (timeType == Constants.TimeType.Day)
                {
                    ColorizeEntry(EntryDayDate, true);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only for exactly two characters: "07" passes, while "7" and "123" fail.
        /// </summary>
        bool CheckNumberOfChars(string text)
        {
            if (text != null && text != "")
            {
                var consistentCharsNumber = 2;
                var numberOfChars = text.ToCharArray().Count();
                return numberOfChars == consistentCharsNumber;
            }
            return false;
        }

        /// <summary>
        /// Hour and minute are always checked. In date format, year and month are checked next, and
        /// day only when both pass, since the day's maximum comes from them.
        /// </summary>
        async void ValidateButton_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            var vm = (TimeEntryPageViewModel)Content.BindingContext;
            var isTimeHourFicConsistent = CheckEntryValueConsistency(EntryHourTime, Constants.TimeType.Hour);
            var isTimeMinuteFieldConsistent = CheckEntryValueConsistency(EntryMinuteTime, Constants.TimeType.Minute);
            // The date flags start as true, so in time-only mode they never block validation.
            var isYearForDateConsistent = true;
            var isMonthForDateConsistent = true;
            var isDayForDateConsistent = true;

            if (vm.IsDateFormat)
            {
                isYearForDateConsistent = CheckEntryValueConsistency(EntryYearDate, Constants.TimeType.Year);
                isMonthForDateConsistent = CheckEntryValueConsistency(EntryMonthDate, Constants.TimeType.Month);
                // Day is also dependent of our month value, hence this adjustement 
                // for instance the 1 April for a max value of 30, 30 April
                if (isYearForDateConsistent && isMonthForDateConsistent)
                {
                    // year format + century
                    isDayForDateConsistent = CheckIfDayIsConsistent(EntryDayDate.Text, EntryMonthDate.Text, "20" + EntryYearDate.Text, 1);
                    // Example: day "31", month "04", year "24" gives April's maximum of 30, so
                    // this fails and the day field turns red.
                    if (!isDayForDateConsistent)
                    {
                        ColorizeEntry(EntryDayDate, true);
                    }
                }
            }

            if (!isTimeHourFicConsistent || !isTimeMinuteFieldConsistent || !isYearForDateConsistent || !isMonthForDateConsistent || !isDayForDateConsistent)
            {
                //to be safe we force date format refresh then display the failed field
                if (vm.IsDateFormat && !vm.DisplayWithDate)
                {
                    // Showing the date fields makes the red date field visible. A failure only in
                    // hour or minute leaves the display as it is.
                    if (!isYearForDateConsistent || !isMonthForDateConsistent || !isDayForDateConsistent)
                    {
                        vm.DisplayWithDate = true;
                    }
                }
                // The popup stays open so the user can correct the red fields.
                FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the time fields.");
            }
            else
            {
                if (vm.IsBlockOnOff)
                {
                    // Builds the full DateTime from the two-digit fields by prefixing "20". For
                    // example, "24", "03", "15", "08", "30" gives 2024-03-15 08:30:00.
                    var newDate = new DateTime(int.Parse("20" + EntryYearDate.Text), int.Parse(EntryMonthDate.Text), int.Parse(EntryDayDate.Text),
                        int.Parse(EntryHourTime.Text), int.Parse(EntryMinuteTime.Text), 0);
                    // With a block-off signal the new value moves the flight's start; otherwise it
                    // becomes the block-on (end) time.
                    if (vm.Session.Flight.IsBlockOffSignal)
                    {
                        await SaveFlightBlockOff(vm.Session, newDate);
                    }
                    else
                    {
                        // A block-on time must not be before the start and must be less than one
                        // day after it. With a start of 10:00 on the 1st, 09:59 on the 2nd passes,
                        // while 10:00 on the 2nd is exactly one day and is refused. These early
                        // returns keep the popup open and reset _userTapped.
                        if (newDate < vm.Session.Flight.DateTimeStart)
                        {
                            await DisplayAlert("", "Please check the date. Start date must be anterior from end date.", "Ok");
                            _userTapped = false;
                            return;
                        }
                        if (newDate - vm.Session.Flight.DateTimeStart >= TimeSpan.FromDays(1))
                        {
                            await DisplayAlert("", "Please check the date. A flight duration must be less than 24 hours.", "Ok");
                            _userTapped = false;
                            return;
                        }
                        await SaveFlightBlockOn(vm.Session, newDate);
                    }
                }
                else if (!vm.IsDateFormat)
                {
                    vm.Time = new TimeSpan(int.Parse(EntryHourTime.Text), int.Parse(EntryMinuteTime.Text), 0);
                    // Subscribers to the RefreshTimePicker key receive the time together with
                    // TimePickerType, which tells them which picker it belongs to.
                    MessagingCenter.Send(new TimeEntryRefreshModel() { ValidatedTime = vm.Time, TimePickerType = vm.TimePickerType }, Enums.MessagingCenterKey.RefreshTimePicker.ToString());
                }
                else
                {
                    vm.Date = new DateTime(int.Parse("20" + EntryYearDate.Text), int.Parse(EntryMonthDate.Text), int.Parse(EntryDayDate.Text),
                        int.Parse(EntryHourTime.Text), int.Parse(EntryMinuteTime.Text), 0);
                    MessagingCenter.Send(new TimeEntryRefreshModel() { ValidatedDate = vm.Date, TimePickerType = vm.TimePickerType }, Enums.MessagingCenterKey.RefreshTimePicker.ToString());
                }
                // Reached after any save attempt, so the popup also closes when SaveFlightBlockOff
                // or SaveFlightBlockOn showed an inconsistency alert or caught an error.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
            _userTapped = false;
        }

        /// <summary>
        /// Cancel only closes the popup and changes no view model values.
        /// </summary>
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            _userTapped = false;
        }

        /// <summary>
        /// Moves the flight's start to newDate while keeping its duration. For example, start
        /// 08:00, end 10:30 and a new start of 09:00 give an end of 11:30. The duration must be
        /// read before DateTimeStart is overwritten; reading it afterwards would measure from the
        /// new start.
        /// </summary>
        async Task SaveFlightBlockOff(SessionViewModel session, DateTime newDate)
        {
            var duration = session.Flight.DateTimeEnd - session.Flight.DateTimeStart;
            // When the helper reports a conflict with existing flight hour records, the flight is
            // left unchanged.
            if (AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, newDate, Enums.BlockType.BlockOff))
            {
                await DisplayAlert("", "This action will cause inconsistencies with the times recorded in the existing flight hour records for this flight.", "Ok");
                return;
            }

            try
            {
                session.Flight.DateTimeStart = newDate;
                session.Flight.DateTimeEnd = newDate + duration;
                await AbInitioHelper.SaveFlightBlockOnOff(session, Enums.BlockType.BlockOff, true);
            }
            catch (Exception)
            {
                // The exception is not rethrown. Instead, a message is sent to ApplicationMessage
                // subscribers on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Only the end time changes. ValidateButton_Clicked has already checked that newDate is
        /// within one day after the start.
        /// </summary>
        async Task SaveFlightBlockOn(SessionViewModel session, DateTime newDate)
        {
            if (AbInitioHelper.CheckBlockOnOffInconsistencyWithExistingFhrs(session, newDate, Enums.BlockType.BlockOn))
            {
                await DisplayAlert("", "This action will cause inconsistencies with the times recorded in the existing flight hour records for this flight.", "Ok");
                return;
            }

            try
            {
                session.Flight.DateTimeEnd = newDate;
                await AbInitioHelper.SaveFlightBlockOnOff(session, Enums.BlockType.BlockOn, true);
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }

        /// <summary>
        /// Toggles whether the date fields are shown. A failed date check in ValidateButton_Clicked
        /// can also switch them on.
        /// </summary>
        void DisplayDateFormat(object sender, EventArgs e)
        {
            var vm = (TimeEntryPageViewModel)Content.BindingContext;
            vm.DisplayWithDate = !vm.DisplayWithDate;
        }
    }
}
