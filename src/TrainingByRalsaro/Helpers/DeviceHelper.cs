using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class DeviceHelper
    {
        /// <summary>
        /// Return a boolean informing if the current device is a phone or not.
        /// if not it is considered as a tablet
        /// </summary>
        /// <returns></returns>
        public static bool IsPhone()
        {
            // Unsupported idioms also count as phones; Tablet, Desktop, TV and Watch all return
            // false.
            return Device.Idiom == TargetIdiom.Phone || Device.Idiom == TargetIdiom.Unsupported;
        }
    }
}
