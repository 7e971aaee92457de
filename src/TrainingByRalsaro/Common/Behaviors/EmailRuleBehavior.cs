/*
 * Colours an Entry by whether its text has the shape of an email address, checked again on every
 * text change.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    public class EmailRuleBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += BindableOnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= BindableOnTextChanged;
        }

        private void BindableOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text is treated as empty, which never matches, so a cleared entry gets the
            // highlight.
            string text = e.NewTextValue ?? string.Empty;
            Entry pic = sender as Entry;
            // Needs letters, digits, _, - or . before and after the @, then a last dot and 2 to 6
            // letters; an ending of 7 letters fails.
            string regex = @"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,6})$";
            if (System.Text.RegularExpressions.Regex.IsMatch(text, regex))
            {
                pic.BackgroundColor = Color.Transparent;
                return;
            }
            pic.BackgroundColor = Color.FromHex("#ffe3a6");
        }
    }
}
