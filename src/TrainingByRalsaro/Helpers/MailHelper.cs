/*
 * Opens an email app addressed to one recipient, registered for the DependencyService. On failure,
 * it tracks the exception and shows its full text in an alert on the current activity.
 */
using System;
using Android.App;
using Android.Content;
using TrainingByRalsaro.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(TrainingByRalsaro.Helpers.MailHelper))]
namespace TrainingByRalsaro.Helpers
{
    public class MailHelper : IMailHelper
    {
        public void Send(string addressMail)
        {
            try
            {
                Intent intent = new Intent(Android.Content.Intent.ActionSend);
                // ExtraEmail takes an array of recipients; this one holds only the given address.
                intent.PutExtra(Intent.ExtraEmail, new string[] { addressMail });
                // The message/rfc822 type limits the chooser to apps that handle email.
                intent.SetType("message/rfc822");
                // Needed because the activity is started from the application context.
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                GoogleAnalyticsHelper googleAnalyticsHelper = new GoogleAnalyticsHelper();
                googleAnalyticsHelper.TrackException(ex, false);
                new AlertDialog.Builder(Xamarin.Essentials.Platform.CurrentActivity).SetPositiveButton("Ok", (sender, args) => { return; }).SetMessage(ex.ToString()).SetTitle("Android exception").Show();
            }
        }
    }
}
