using System.Collections.Generic;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Global information of a company: its training centres and settings (kept in the SitesInfo file).
    /// </summary>
    public class CompanyInfoModel
    {
        /// <summary>
        /// Gets or sets the company code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the training centres.
        /// </summary>
        public List<TrainingCenterViewModel> TrainingCenters { get; set; }

        /// <summary>
        /// Gets or sets the URL of the news feed.
        /// </summary>
        public string NewsUrl { get; set; }

        /// <summary>
        /// Gets or sets the number of days of news shown.
        /// </summary>
        public int NewsTimeframe { get; set; }

        /// <summary>
        /// Gets or sets the day, from the course end, the feedback opens.
        /// </summary>
        public int FeedbackStartDayCourse { get; set; }

        /// <summary>
        /// Gets or sets the day, from the course end, the feedback closes.
        /// </summary>
        public int FeedbackEndDayCourse { get; set; }

        /// <summary>
        /// Gets or sets the URL of the feedback form.
        /// </summary>
        public string FeedbackUrl { get; set; }

        /// <summary>
        /// Gets or sets the notification hub URL.
        /// </summary>
        public string HubServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the notification hub key.
        /// </summary>
        public string HubServiceKey { get; set; }

        /// <summary>
        /// Gets or sets the app versions compatible with the server, per platform.
        /// </summary>
        public List<MobileAppCompatibility> MobileAppCompatibilities { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Qualtrics feedback form is used.
        /// </summary>
        public bool EnableQualtricsFeedbackForm { get; set; }
    }
}
