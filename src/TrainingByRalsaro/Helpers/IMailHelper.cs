namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Writing a mail (platform implementation: MailHelper).
    /// </summary>
    public interface IMailHelper
    {
        /// <summary>
        /// Opens the mail application to write to the specified address.
        /// </summary>
        void Send(string addressMail);
    }
}
