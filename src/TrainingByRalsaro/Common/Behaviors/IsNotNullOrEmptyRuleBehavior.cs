/*
 * Highlights an Entry while its text is null or empty, and clears the highlight once something is
 * typed. The check runs on every text change.
 */
using System;
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    public class IsNotNullOrEmptyRuleBehavior: Behavior<Entry>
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
            string text = e.NewTextValue;
            Entry pic = sender as Entry;
            // Whitespace counts as entered text, so a single space clears the highlight. Nothing
            // is coloured when the behavior is attached, only after the first change.
            if (!String.IsNullOrEmpty(text))
            {
                pic.BackgroundColor = Color.Transparent;
                return;
            }
            pic.BackgroundColor = Color.FromHex("#ffe3a6");
        }
    }
}
