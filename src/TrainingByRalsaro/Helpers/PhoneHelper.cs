/*
 * Opens the phone dialer with the number filled in, registered for the DependencyService.
 * ActionDial only shows the number and does not place the call. Failures are tracked, and the user
 * sees no message.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(TrainingByRalsaro.Helpers.PhoneHelper))]
namespace TrainingByRalsaro.Helpers
{
    public class PhoneHelper : IPhoneHelper
    {
        public void Call(string number)
        {
            try
            {
                var uri = Android.Net.Uri.Parse(String.Format("tel:{0}", number));
                var intent = new Intent(Intent.ActionDial, uri);
                // Needed because the activity is started from the application context.
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper googleAnalyticsHelper = new GoogleAnalyticsHelper();
                googleAnalyticsHelper.TrackException(ex, false);
            }
        }
    }
}
