/*
 * Keeps an Entry's text to at most MaxLength characters by trimming it each time the text changes.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    public class EntryMaxLengthBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 0, so if it is never set, any text that is typed is trimmed back to empty.
        /// </summary>
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                var text = entry.Text;
                text = text.Remove(text.Length - 1); // remove last char
                // Assigning Text raises TextChanged again, so the handler repeats one character at
                // a time; pasting 15 characters with MaxLength 10 takes 5 rounds to get back to
                // 10.
                entry.Text = text;
            }

        }
    }
}
