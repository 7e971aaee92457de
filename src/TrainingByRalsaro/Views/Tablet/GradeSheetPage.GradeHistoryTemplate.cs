/*
 * Builds the cell template for the grade history: each item gets a narrow rounded box inside a
 * padded stack layout. Six data triggers on the box each watch one grade property of the bound
 * item. When that property matches the trigger value, the box takes the matching style from the
 * application resources, so grade colours come from styles rather than code.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class GradeSheetPage : BaseContentPage
    {
        private static DataTemplate CreateGradeHistoryTemplate()
        {
            // The factory runs once per created cell, so every item gets its own box, triggers and
            // layout.
            return new DataTemplate(() =>
            {
                var gradeBox = new BoxView
                {
                    WidthRequest = 10d,
                    CornerRadius = new CornerRadius(5)
                };
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualToNANO", "histoNotationNA"));
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualTo1", "histoNotation1"));
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualTo2", "histoNotation2"));
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualTo3", "histoNotation3"));
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualTo4", "histoNotation4"));
                gradeBox.Triggers.Add(CreateGradeTrigger("IsValueEqualTo5", "histoNotation5"));

                var layout = new StackLayout
                {
                    Padding = new Thickness(3d),
                    Margin = new Thickness(0d),
                    WidthRequest = 10d
                };
                layout.Children.Add(gradeBox);
                return layout;
            });
        }

        private static DataTrigger CreateGradeTrigger(string bindingPath, string styleKey)
        {
            // The binding path is resolved against the cell's binding context.
            var trigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding(bindingPath),
                Value = "true"
            };
            trigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = Application.Current.Resources[styleKey]
            });
            return trigger;
        }
    }
}
