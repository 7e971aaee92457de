/*
 * Android file service registered with the Xamarin.Forms DependencyService. Every method resolves
 * its file name against the Personal special folder. Text goes through WASUtils.EncryptionHelper:
 * SaveText encrypts it, and LoadText decrypts it. LoadText also turns a file stored as plain text
 * into an encrypted one by saving it again. Other methods open a file in an external viewer
 * through a FileProvider URI, or read images and file sizes.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Android.Webkit;
using TrainingByRalsaro;
using Android.Content;
using Android.Net;
using System.Linq;
using Android.Widget;
using AndroidX.Core.Content;
using Android.Graphics;
using Path = System.IO.Path;

[assembly: Dependency(typeof(TrainingByRalsaro.Helpers.FileHelper))]
namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Provides methods for loading and saving text files
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Saves text to the specified file
        /// </summary>
        /// <param name="filename">The filename with extension</param>
        /// <param name="text">The contents of the file to save</param>
        public void SaveText(string filename, string text)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Path.Combine returns the file name unchanged if it is rooted, so an absolute path
            // bypasses the Personal folder.
            var filePath = Path.Combine(docsPath, filename);
            // Overwrites any existing file with the encrypted bytes.
            File.WriteAllBytes(filePath, WASUtils.EncryptionHelper.Encrypt(text));
        }

        public void SaveBytes(string filename, byte[] bytes)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            // Unlike SaveText, this writes the bytes exactly as given, without encryption.
            File.WriteAllBytes(filePath, bytes);
        }

        /// <summary>
        /// Loads text from the specified file
        /// </summary>
        /// <param name="filename">The filename with extension</param>
        /// <returns>The file contents</returns>
        public string LoadText(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            try
            {
                // A missing file throws here and goes to the catch, where ReadAllText throws
                // again, so the exception leaves LoadText.
                byte[] byteFile = File.ReadAllBytes(filePath);
                string decryptText = WASUtils.EncryptionHelper.Decrypt<string>(byteFile);

                // A non-empty file that decrypts to nothing is taken to be plain text. It is read
                // as text, saved again encrypted through SaveText, and returned, so the next load
                // decrypts it. An empty file skips this branch.
                if (byteFile.Length != 0 && string.IsNullOrEmpty(decryptText))
                {
                    var text = File.ReadAllText(filePath);
                    SaveText(filename, text);
                    return text;
                }
                return WASUtils.EncryptionHelper.Decrypt<string>(byteFile);
            }
            catch (Exception)
            {
                // Any decryption exception is handled the same way as above: the file is read as
                // plain text and saved again encrypted.
                var text = File.ReadAllText(filePath);
                SaveText(filename, text);
                return text;
            }
        }

        /// <summary>
        /// Tests whether a file with the specified name exists
        /// </summary>
        /// <param name="filename">The filename with extension</param>
        /// <returns>True if the file exists, otherwise false</returns>
        public bool Exists(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            return File.Exists(filePath);
        }

        public void LoadPdf(string filename, string displayName)
        {
            try
            {
                var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var filePath = Path.Combine(docsPath, filename);
                var MimeType = "";

                //Get the the File extension of the FilePath
                var extension = System.IO.Path.GetExtension(filename);

                //Check the extension to find out the mime type
                switch (extension.ToLower())
                {
                    case ".doc":
                    case ".docx":
                        MimeType = "application/msword";
                        break;
                    case ".pdf":
                        MimeType = "application/pdf";
                        break;
                    case ".xls":
                    case ".xlsx":
                        MimeType = "application/vnd.ms-excel";
                        break;
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        MimeType = "image/jpeg";
                        break;
                    default:
                        MimeType = "*/*";
                        break;
                }

                Java.IO.File file = new Java.IO.File(filePath);
                // Allows the viewer app to read the file through the content URI.
                file.SetReadable(true);

                // FileProvider throws if no provider is declared with the authority
                // "<package>.provider", or if the file lies outside that provider's configured
                // paths. The catch below handles this.
                Android.Net.Uri uri = FileProvider.GetUriForFile(Android.App.Application.Context,
                                                                 Android.App.Application.Context.ApplicationContext.PackageName + ".provider",
                                                                 file);

                //Create and Start the intent
                Intent intent = new Intent(Intent.ActionView);

                intent.SetDataAndType(uri, MimeType);
                // NewTask is required because the activity is started from the application
                // context, not from an Activity. GrantReadUriPermission gives the viewer read
                // access to the content URI. NewDocument opens it as a separate document task.
                intent.SetFlags(ActivityFlags.NewTask |
                                ActivityFlags.GrantReadUriPermission |
                                ActivityFlags.NewDocument);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                // Any failure is tracked and ends with the same toast, whether the provider setup
                // failed or no app can handle the type.
                var googleAnalyticsHelper = DependencyService.Get<IGoogleAnalyticsHelper>();
                googleAnalyticsHelper.TrackException(ex, false);
                Toast.MakeText(Android.App.Application.Context, "No Application Available to View PDF", ToastLength.Short).Show();
            }
        }

        public ImageSource LoadImage(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            // Only builds a source from the path; the file is neither read nor checked here.
            return ImageSource.FromFile(filePath);
        }

        public string LoadImageBase64(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            var datePhoto = File.ReadAllBytes(filePath);
            // Reads the whole file into memory before encoding it.
            return Convert.ToBase64String(datePhoto);
        }

        public Size GetImageSize(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Changes the name before building the path: hyphens become underscores and every
            // ".png" is removed, so "my-photo.png" becomes "my_photo".
            filename = filename.Replace('-', '_').Replace(".png", "");
            var filePath = Path.Combine(docsPath, filename);
            BitmapFactory.Options options = new BitmapFactory.Options();
            // Only the image header is decoded. DecodeFile returns no bitmap but fills OutWidth
            // and OutHeight; Android leaves these at -1 if the file cannot be decoded.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filePath, options);
            return new Size(options.OutWidth, options.OutHeight);
        }

        public decimal GetFileSize(string filename)
        {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(docsPath, filename);
            FileInfo fileInfo = new FileInfo(filePath);
            // Uses kilobytes of 1000 bytes, rounded to 3 decimals: 1536 bytes gives 1.536. A
            // missing file makes Length throw.
            return Math.Round((decimal)fileInfo.Length / 1000, 3);
        }

        public string GetLocalFilePath(string filename)
        {
            // Any exception from building the path, for example a null file name, is swallowed,
            // and an empty string is returned.
            string filePath = string.Empty;
            try
            {
                var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                filePath = Path.Combine(docsPath, filename);
            }
            catch (Exception e)
            {
            }
            return filePath;
        }
    }
}
