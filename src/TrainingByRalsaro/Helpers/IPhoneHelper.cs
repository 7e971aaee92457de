namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Phone calls (platform implementation: PhoneHelper).
    /// </summary>
    public interface IPhoneHelper
    {
        /// <summary>
        /// Opens the dialer with the specified number.
        /// </summary>
        void Call(string number);
    }
}
