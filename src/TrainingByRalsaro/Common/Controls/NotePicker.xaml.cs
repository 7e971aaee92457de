/*
 * Enables or disables the view's eight notation controls together, reading an IsNotEditable flag
 * from whatever object becomes the binding context each time that context changes.
 */
using System;

using Xamarin.Forms;

namespace TrainingByRalsaro.Common.Controls
{
    public partial class NotePicker : ContentView
    {
        public NotePicker()
        {
            InitializeComponent();

            //My setting afterwards
            BindingContextChanged += NotePicker_BindingContextChanged;
        }

        /// <summary>
        /// Each control gets the negation, so IsNotEditable true disables all eight.
        /// </summary>
        void NotePicker_BindingContextChanged(object sender, global::System.EventArgs e)
        {
            // A null context leaves the controls in their previous enabled state.
            if (this.BindingContext != null)
            {
                // Dynamic lookup binds at runtime; a context without IsNotEditable throws a
                // RuntimeBinderException.
                NotationEmpty.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                Notation1.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                Notation2.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                Notation3.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                Notation4.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                Notation5.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                NotationNA.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
                NotationNO.IsEnabled = (!((dynamic)this.BindingContext).IsNotEditable);
            }

        }

    }

}
