/*
 * Highlights a DatePicker whose date is not in a year after 1900, and clears the highlight
 * whenever a date is picked. Handlers are added on attach and removed on detach, so a detached
 * picker keeps no reference to this behavior.
 */
using System;
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    class DatePickerBehavior : Behavior<DatePicker>
    {
        protected override void OnAttachedTo(DatePicker bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.DateSelected += BindableOnpickerChanged;
            bindable.PropertyChanged += Bindable_PropertyChanged;
        }

        protected override void OnDetachingFrom(DatePicker bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.DateSelected -= BindableOnpickerChanged;
            bindable.PropertyChanged -= Bindable_PropertyChanged;
        }

        private void BindableOnpickerChanged(object sender, DateChangedEventArgs e)
        {
            DateTime text = e.NewDate;
            DatePicker pic = sender as DatePicker;
            // Picking a date always clears the highlight, whatever the year picked.
            pic.BackgroundColor = Color.Transparent;
        }

        private void Bindable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DatePicker pic = sender as DatePicker;
            // This runs on every property change of the picker, its own background change
            // included. For example, 1 January 1900 has Year 1900, which is not above 1900, so the
            // picker gets the highlight colour.
            if (pic.Date.Year > 1900)
            {
                pic.BackgroundColor = Color.Transparent;
                return;
            }
            pic.BackgroundColor = Color.FromHex("#ffe3a6");
        }
    }
}
