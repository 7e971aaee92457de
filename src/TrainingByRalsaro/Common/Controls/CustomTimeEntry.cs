/*
 * Four empty subclasses of the Xamarin.Forms Entry and TimePicker controls that add no members of
 * their own.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Controls
{
    public class CustomTimeEntry : Entry { }
    public class CustomEntry : Entry { }
    public class CustomFhrTimePicker : TimePicker { }
    public class CustomTimePicker : TimePicker { }
}
