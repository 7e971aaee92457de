using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Common.Controls
{
    public partial class NotePicker : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(NotePicker), -2, BindingMode.OneWay, propertyChanged: OnValueChanged);
        public static readonly BindableProperty EditableProperty = BindableProperty.Create("Editable", typeof(bool), typeof(NotePicker), false, BindingMode.OneWay, propertyChanged: OnEditableChanged);
    }
}
