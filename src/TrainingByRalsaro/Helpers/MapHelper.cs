/*
 * Opens a maps app at the given coordinates, labelled with the site name, through a geo: URI. On
 * failure, it tracks the exception and shows its full text in an alert.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using TrainingByRalsaro.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(TrainingByRalsaro.Helpers.MapHelper))]
namespace TrainingByRalsaro.Helpers
{
    public class MapHelper : IMapHelper
    {
        public void OpenMap(decimal latitude, decimal longitude, string site = "")
        {


            try
            {
                // decimal.ToString follows the current culture, so a comma separator is replaced
                // by a dot: 48,8566 becomes 48.8566. The label inside the parentheses reads
                // "Training Center " followed by the site, or ends with the space when the site is
                // empty.
                var uri = Android.Net.Uri.Parse(String.Format("geo:0,0?q={0},{1}(Training Center {2})", latitude.ToString().Replace(",", "."), longitude.ToString().Replace(",", "."), site));
                var intent = new Android.Content.Intent(Intent.ActionView, uri);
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
