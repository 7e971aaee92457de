// Stand-in for Mono.Android's Android.Widget (Toast), Android.Graphics (BitmapFactory: reads the size from PNG and
// JPEG headers), Android.Util (Log), Android.Runtime (ResourceIdManager, called by Resource.Designer.cs) and the
// namespaces the app imports without calling anything in them (Android.Webkit, Android.Media, Android.Provider.Settings).
using System;
using System.IO;
using Android.App;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short
    }

    /// <summary>A short message the host shows.</summary>
    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            HostEvents.Raise("toast", _text);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>A decoded image.</summary>
    public class Bitmap
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>Decodes image files; only their size is needed.</summary>
    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Reads the size of a PNG or JPEG file into options (-1 when it is not an image); returns null
        /// when only the bounds are asked or the file cannot be decoded.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            int width = -1, height = -1;
            try
            {
                var bytes = System.IO.File.ReadAllBytes(pathName);
                ReadSize(bytes, out width, out height);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
            }
            if (width < 0 || (opts != null && opts.InJustDecodeBounds))
                return null;
            return new Bitmap { Width = width, Height = height };
        }

        private static void ReadSize(byte[] b, out int width, out int height)
        {
            width = height = -1;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return;
            int i = 2;
            while (i + 9 < b.Length && b[i] == 0xFF)
            {
                int marker = b[i + 1];
                int length = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (b[i + 5] << 8) | b[i + 6];
                    width = (b[i + 7] << 8) | b[i + 8];
                    return;
                }
                i += 2 + length;
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>The system log (shown by the host).</summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            HostEvents.Raise("log", string.Format("E/{0} {1}", tag, msg));
            return 0;
        }
    }
}

namespace Android.Webkit
{
    /// <summary>Imported by FileHelper; nothing of it is called.</summary>
    public class MimeTypeMap
    {
    }
}

namespace Android.Media
{
    /// <summary>Imported by NotificationHelper; nothing of it is called.</summary>
    public class RingtoneManager
    {
    }
}

namespace Android.Runtime
{
    /// <summary>Resource ids of the app's libraries; with no library resources there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Provider
{
    /// <summary>Imported (using static) by AzureListener; nothing of it is called.</summary>
    public static class Settings
    {
    }
}
