/*
 * Highlights a Picker that has no selected item, and clears the highlight once an item is chosen.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Behaviors
{
    class PickerBehavior : Behavior<Picker>
    {
        protected override void OnAttachedTo(Picker bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.SelectedIndexChanged += BindableOnpickerChanged;
        }

        protected override void OnDetachingFrom(Picker bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.SelectedIndexChanged -= BindableOnpickerChanged;
        }

        private void BindableOnpickerChanged(object sender, System.EventArgs e)
        {
            Picker pic = sender as Picker;
            // Only SelectedIndexChanged runs this check. Setting SelectedIndex back to -1 gives a
            // null item, so the highlight comes back.
            if (pic.SelectedItem != null)
            {
                pic.BackgroundColor = Color.Transparent;
                return;
            }
            pic.BackgroundColor = Color.FromHex("#ffe3a6");
        }
    }
}
