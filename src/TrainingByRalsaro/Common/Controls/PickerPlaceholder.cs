using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Controls
{
    /// <summary>
    /// Picker showing a place holder text while nothing is selected (the headless stand-in shows it as the Title)
    /// </summary>
    public class PickerPlaceholder : Picker
    {
        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(PickerPlaceholder), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).Title = (string)newValue);

        /// <summary>
        /// Text shown while nothing is selected
        /// </summary>
        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }
    }
}
