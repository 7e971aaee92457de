/*
 * Holds one stored subscription (training center, login, PIN, status, expiry, profile) and derives
 * display values from it. The derived values are a background color, expired and refused flags, a
 * profile icon and a composite Id. They are recomputed on each read, and BackgroundColor depends
 * on IsExpired and IsRefused.
 */
using Newtonsoft.Json;
using System;
using TrainingByRalsaro.Enums;
using Xamarin.Forms;

namespace TrainingByRalsaro.Models
{
    public class SubscriptionModel
    {
        public string TC { get; set; }
        public string TCName { get; set; }
        public string Login { get; set; }
        public string PIN { get; set; }
        public SubscriptionStatus Status { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public Profile Profile { get; set; }
        public int SubscriberId { get; set; }
        public string Customer { get; set; }
        public Color BackgroundColor
        {
            get
            {
                if (IsExpired || IsRefused)
                    return Color.Bisque;
                else
                    return Color.FromHex("EEEDEC");
            }
        }
        public bool IsExpired
        {
            get
            {
                // An Expired status is enough. Otherwise, a missing date counts as expired unless
                // the status is Refused, and a present date counts once its day is before today's
                // local day. Example: no date with a non-Refused status gives true, yesterday
                // gives true, and today gives false.
                return Status == SubscriptionStatus.Expired 
                    || (ExpirationDate == null ? Status != SubscriptionStatus.Refused : ExpirationDate.Value.Date < DateTime.Now.Date);
            }
        }
        public bool IsRefused
        {
            get
            {
                return Status == SubscriptionStatus.Refused;
            }
        }

        /// <summary>
        /// Newtonsoft skips this property in JSON; any profile other than TRN or INS falls back to
        /// the trainee image.
        /// </summary>
        [JsonIgnore]
        public ImageSource IconProfile
        {
            get
            {
                switch (Profile)
                {
                    case Profile.TRN: return ImageSource.FromFile("trainee.png");
                    case Profile.INS: return ImageSource.FromFile("instructor.png");
                    default: return ImageSource.FromFile("trainee.png");
                }
            }
        }

        public string Id
        {
            get
            {
                // Joins TC, Login and PIN with no separator, so "A", "b" and "1" give "Ab1".
                return $"{TC}{Login}{PIN}";
            }
        }

        public Guid LinkedId { get; set; }
        public Guid EntityId { get; set; }
    }
}
