// Stand-in for Xamarin.Essentials: Platform.Init, Launcher (opens a URI through Xamarin.Forms' Device.OpenUri, which
// the host shows) and Permissions (imported only).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The activity Essentials works with.</summary>
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }

    public static class Launcher
    {
        private static readonly string[] Schemes = { "http", "https", "mailto", "tel", "geo", "content", "file" };

        /// <summary>True when an app of the device handles the URI.</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && Array.IndexOf(Schemes, parsed.Scheme) >= 0);
        }

        /// <summary>Opens the URI in the app that handles it.</summary>
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            Xamarin.Forms.Device.OpenUri(new Uri(uri));
            return Task.CompletedTask;
        }
    }

    /// <summary>Imported (using static) by MyProfilePage; nothing of it is called.</summary>
    public static class Permissions
    {
    }
}
