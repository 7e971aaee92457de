using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Local files of the app (platform implementation: FileHelper).
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// Tests whether a file with the specified name exists.
        /// </summary>
        bool Exists(string filename);

        /// <summary>
        /// Loads the text of the specified file.
        /// </summary>
        string LoadText(string filename);

        /// <summary>
        /// Saves text to the specified file.
        /// </summary>
        void SaveText(string filename, string text);

        /// <summary>
        /// Saves bytes to the specified file.
        /// </summary>
        void SaveBytes(string filename, byte[] bytes);

        /// <summary>
        /// Loads the specified image file as base 64.
        /// </summary>
        string LoadImageBase64(string filename);

        /// <summary>
        /// Loads the specified image file as an image source.
        /// </summary>
        ImageSource LoadImage(string filename);

        /// <summary>
        /// Gets the size in pixels of the specified image file.
        /// </summary>
        Size GetImageSize(string filename);

        /// <summary>
        /// Gets the size in KB of the specified file.
        /// </summary>
        decimal GetFileSize(string filename);

        /// <summary>
        /// Gets the full path of the specified file.
        /// </summary>
        string GetLocalFilePath(string filename);

        /// <summary>
        /// Opens the specified document (pdf, image, ...) in a viewer.
        /// </summary>
        void LoadPdf(string filename, string displayName);
    }
}
