using System;
using System.CodeDom.Compiler;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Common.Controls
{
    public partial class NotePicker : ContentView
    {
        /// <summary>
        /// The default of -2 lies outside the documented range of -1 to 5.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(NotePicker), -2, BindingMode.OneWay, propertyChanged: OnValueChanged);
        public static readonly BindableProperty EditableProperty = BindableProperty.Create("Editable", typeof(bool), typeof(NotePicker), false, BindingMode.OneWay, propertyChanged: OnEditableChanged);

        /// <summary>
        /// Gets or sets the grade shown: -1 none, 0 NA/NO, 1 to 5.
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grade can be changed.
        /// </summary>
        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        /// <summary>
        /// Builds a new array on every read.
        /// </summary>
        private ToggleButton[] NotationButtons => new[] { NotationEmpty, Notation1, Notation2, Notation3, Notation4, Notation5, NotationNA, NotationNO };

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NotePicker)bindable).UpdateNotationButtons();
        }

        private static void OnEditableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var notePicker = (NotePicker)bindable;
            // Named buttons stay null until the XAML is loaded. A change raised before that is
            // skipped here and this handler does not replay it.
            if (notePicker.NotationEmpty == null)
                return;

            foreach (var button in notePicker.NotationButtons)
            {
                button.IsEnabled = (bool)newValue;
            }
            notePicker.UpdateNotationButtons();
        }

        /// <summary>
        /// Toggles on the button of the current grade, in the colour of the grade (grey when the grade cannot change).
        /// </summary>
        private void UpdateNotationButtons()
        {
            // Same guard: the buttons may not exist yet when Value changes.
            if (NotationEmpty == null)
                return;

            foreach (var button in NotationButtons)
            {
                var isToggled = button.AssociatedValue == Value;
                if (isToggled)
                {
                    // The state name is chosen before the toggle flips. -1 and 0 fall through to
                    // "ToggledOn", 3 to 5 share one state, and a read-only picker uses
                    // "ToggledOnDisable" for any grade.
                    button.ToggledOnState = !Editable ? "ToggledOnDisable"
                        : Value == 1 ? "ToggledOnNotation1"
                        : Value == 2 ? "ToggledOnNotation2"
                        : Value >= 3 ? "ToggledOnNotation345"
                        : "ToggledOn";
                }
                button.IsToggled = isToggled;
            }
        }

        /// <summary>
        /// Gives the topic the grade of the clicked button; the grade becomes a draft to save.
        /// </summary>
        private void NotationClicked(object sender, EventArgs e)
        {
            var button = (ToggleButton)sender;
            var topic = BindingContext as GradeSheetAssessmentTopicViewModel;
            // Clicks are ignored when the picker is read-only, when it has no trainee value, or
            // when that value is marked not editable.
            if (!Editable || topic == null || topic.TraineeValue == null || topic.TraineeValue.IsNotEditable)
                return;

            // Clicking the grade already set does nothing, so it does not turn the topic into a
            // draft.
            if (topic.TraineeValue.Value != button.AssociatedValue)
            {
                topic.TraineeValue.Value = button.AssociatedValue;
                topic.TraineeValue.SaveStatus = GradeSheetSaveStatus.Draft;
            }
        }
    }
}
