/*
 * Administration menu page whose button opens the error trace page over it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    /// <summary>
    /// Administration menu: the error log.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdministrationPage : ContentPage
    {
        public AdministrationPage()
        {
            InitializeComponent();
        }

        private async void TraceError_Clicked(object sender, EventArgs e)
        {
            // Each click builds a new TraceErrorPage and pushes it onto the navigation stack, so
            // going back returns to this menu.
            await Navigation.PushAsync(new TraceErrorPage());
        }
    }
}
