// Stand-in for Mono.Android's Java.Lang, Java.Net and Java.IO types that the app uses.
using System;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of Java-side objects (listeners).</summary>
    public class Object
    {
    }
}

namespace Java.Net
{
    /// <summary>A socket read or connect timed out (thrown by the native HTTP handler).</summary>
    public class SocketTimeoutException : Exception
    {
        public SocketTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>A file path.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Makes the file readable by everyone; false if that fails.</summary>
        public bool SetReadable(bool readable)
        {
            try
            {
                var read = UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
                var mode = System.IO.File.GetUnixFileMode(Path);
                System.IO.File.SetUnixFileMode(Path, readable ? mode | read : mode & ~read);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
