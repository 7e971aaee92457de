// Stand-in for the Android system's side of Mono.Android: what the system shows or starts outside the app (dialler,
// mail app, map, browser, file viewer, notifications, toasts, native dialogs) is handed to the host (stubs/Device) here.
using System;

namespace Android.App
{
    /// <summary>
    /// Events the host (the Device stand-in) shows: kind is "call", "mail", "map", "open", "activity", "notification",
    /// "toast", "alert", "log" or "analytics"; text is what the user would see.
    /// </summary>
    public static class HostEvents
    {
        /// <summary>Raised for each event; the host subscribes before launching the activity.</summary>
        public static event Action<string, string> Raised;

        /// <summary>Hands an event to the host.</summary>
        public static void Raise(string kind, string text)
        {
            Raised?.Invoke(kind, text);
        }
    }
}
