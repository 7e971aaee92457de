using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Controls
{
    /// <summary>
    /// Button that stands for a value and stays toggled while that value is chosen: it goes to the visual state
    /// named by ToggledOnState when toggled, to "ToggledOff" otherwise (states of its style's "ToggleStates" group).
    /// </summary>
    public class ToggleButton : Button
    {
        public static readonly BindableProperty AssociatedValueProperty = BindableProperty.Create(nameof(AssociatedValue), typeof(int), typeof(ToggleButton), 0);
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ToggleButton), false, propertyChanged: OnToggleChanged);
        public static readonly BindableProperty ToggledOnStateProperty = BindableProperty.Create(nameof(ToggledOnState), typeof(string), typeof(ToggleButton), "ToggledOn", propertyChanged: OnToggleChanged);

        /// <summary>
        /// Gets or sets the value the button stands for.
        /// </summary>
        public int AssociatedValue
        {
            get => (int)GetValue(AssociatedValueProperty);
            set => SetValue(AssociatedValueProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button is toggled on.
        /// </summary>
        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        /// <summary>
        /// Gets or sets the visual state used while the button is toggled on.
        /// </summary>
        public string ToggledOnState
        {
            get => (string)GetValue(ToggledOnStateProperty);
            set => SetValue(ToggledOnStateProperty, value);
        }

        private static void OnToggleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (ToggleButton)bindable;
            VisualStateManager.GoToState(button, button.IsToggled ? button.ToggledOnState : "ToggledOff");
        }
    }
}
