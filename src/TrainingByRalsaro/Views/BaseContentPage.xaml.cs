/*
 * Shows or hides connectivity feedback on any page built on this base. Each page subscribes to a
 * string message named after the connectivity enum value. On each message it looks up two optional
 * named elements: a no-network control, shown only while disconnected, and a label whose style
 * switches between two application resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
            // The page itself is the subscriber, so each constructed page receives every
            // broadcast.
            MessagingCenter.Subscribe<string>
                (
                    this, 
                    Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString(),
                    param =>
                    {
                        var internetNotAccessibleControl = this.FindByName<NoNetworkControl>("NoNetworkControl");
                        if (internetNotAccessibleControl != null)
                        {
                            // The message text must be "True" or "False" (any letter case), or
                            // Boolean.Parse throws a FormatException inside the callback.
                            var isNetworkConnected = Boolean.Parse(param);
                            internetNotAccessibleControl.IsVisible = !isNetworkConnected;
                        }

                        var networkIndicator = this.FindByName<Label>("NetworkIndicator");
                        if(networkIndicator != null)
                        {
                            var isNetworkConnected = Boolean.Parse(param);
                            // For example, "False" selects the NetworkIndicatorKO style.
                            networkIndicator.Style = isNetworkConnected ? (Style)Application.Current.Resources["NetworkIndicatorOK"] : (Style)Application.Current.Resources["NetworkIndicatorKO"];
                        }
                    }
                );
        }
    }
}
