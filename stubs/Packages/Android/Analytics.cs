// Stand-in for the Google Analytics SDK (Xamarin.GooglePlayServices.Analytics) behind MainActivity.CurrentGaService:
// screens and exceptions are handed to the host as "analytics" events.
using System;
using Android.App;
using Android.Content;

namespace Android.Gms.Analytics
{
    /// <summary>Tracks screens and exceptions for one tracking id.</summary>
    public class GaService
    {
        public GaService(Context context, string trackingId)
        {
            TrackingId = trackingId;
        }

        public string TrackingId { get; }

        public void TrackScreen(string screenName)
        {
            HostEvents.Raise("analytics", "screen " + screenName);
        }

        public void TrackAppException(Exception exception, bool isFatalException)
        {
            HostEvents.Raise("analytics", (isFatalException ? "fatal " : "exception ") + exception?.Message);
        }
    }
}
