// Stand-in for Mono.Android's Android.Content (Context, Intent, ActivityFlags): StartActivity hands the intent to the
// host as the system would resolve it: tel: -> "call", ActionSend with an e-mail -> "mail", geo: -> "map",
// any other ActionView -> "open", an explicit activity -> "activity".
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Content
{
    /// <summary>Intent flags the app sets.</summary>
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        GrantReadUriPermission = 0x00000001,
        NewDocument = 0x00080000
    }

    /// <summary>Android context: starts activities.</summary>
    public class Context
    {
        /// <summary>The application's context.</summary>
        public virtual Context ApplicationContext => Application.Context;

        /// <summary>The application's package name.</summary>
        public virtual string PackageName => Application.Context.PackageName;

        /// <summary>Asks the system to start the activity the intent names or that handles it.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                HostEvents.Raise("activity", intent.Component.Name);
                return;
            }
            var data = intent.Data?.ToString() ?? string.Empty;
            if (intent.Action == Intent.ActionDial && data.StartsWith("tel:"))
            {
                HostEvents.Raise("call", Uri.UnescapeDataString(data.Substring(4)));
            }
            else if (intent.Action == Intent.ActionSend && intent.GetStringArrayExtra(Intent.ExtraEmail) != null)
            {
                HostEvents.Raise("mail", string.Join(", ", intent.GetStringArrayExtra(Intent.ExtraEmail)));
            }
            else if (intent.Action == Intent.ActionView && data.StartsWith("geo:"))
            {
                HostEvents.Raise("map", Uri.UnescapeDataString(data.Substring(4)));
            }
            else if (intent.Action == Intent.ActionView && data.Length > 0)
            {
                HostEvents.Raise("open", intent.Type == null ? data : string.Format("{0} ({1})", data, intent.Type));
            }
            else
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            }
        }
    }

    /// <summary>Thrown when no activity handles an intent.</summary>
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>An intent: action, data, type, extras, flags or an explicit activity class.</summary>
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Type Component { get; }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public string[] GetStringArrayExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string[] : null;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Net
{
    /// <summary>Stand-in for Android.Net.Uri: an immutable URI string.</summary>
    public class Uri
    {
        private readonly string _uriString;

        private Uri(string uriString)
        {
            _uriString = uriString;
        }

        /// <summary>Creates a Uri from an encoded URI string.</summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        }

        public override string ToString()
        {
            return _uriString;
        }
    }
}
