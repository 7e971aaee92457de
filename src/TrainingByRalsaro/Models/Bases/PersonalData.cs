using System.Collections.Generic;
using TrainingByRalsaro.Enums;

namespace TrainingByRalsaro.Models.Bases
{
    /// <summary>
    /// Body of GetPersonalData: the subscriptions whose personal data is asked.
    /// </summary>
    public class GetPersonalDataRequestHttpModel
    {
        /// <summary>
        /// Gets or sets the asked subscriptions.
        /// </summary>
        public List<PersonalData> ListOfPersonalDataRequest { get; set; }
    }

    /// <summary>
    /// A subscription whose personal data is asked.
    /// </summary>
    public class PersonalData
    {
        /// <summary>
        /// Gets or sets the profile (trainee or instructor).
        /// </summary>
        public Profile Profile { get; set; }

        /// <summary>
        /// Gets or sets the subscriber id (trainee or instructor id).
        /// </summary>
        public int SubcriberId { get; set; }

        /// <summary>
        /// Gets or sets the training centre code.
        /// </summary>
        public string TrainingCenterCode { get; set; }
    }

    /// <summary>
    /// Answer of GetPersonalData (one per request), also the content of the PersonalData file.
    /// </summary>
    public class GetPersonalDataResultHttpModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetPersonalDataResultHttpModel"/> class.
        /// </summary>
        public GetPersonalDataResultHttpModel()
        {
            ResponseItem = new List<PersonalDataResult>();
        }

        /// <summary>
        /// Gets or sets the personal data of each subscription.
        /// </summary>
        public List<PersonalDataResult> ResponseItem { get; set; }

        /// <summary>
        /// Merges the given personal data: each one replaces the kept one of the same subscription.
        /// </summary>
        /// <param name="data">The personal data received.</param>
        public void AddData(GetPersonalDataResultHttpModel data)
        {
            if (data == null || data.ResponseItem == null)
            {
                return;
            }
            if (ResponseItem == null)
            {
                ResponseItem = new List<PersonalDataResult>();
            }
            foreach (var item in data.ResponseItem)
            {
                ResponseItem.RemoveAll(o => o.SubcriberId == item.SubcriberId && o.TrainingCenterCode == item.TrainingCenterCode && o.Profile == item.Profile);
                ResponseItem.Add(item);
            }
        }
    }

    /// <summary>
    /// The personal data of a subscription.
    /// </summary>
    public class PersonalDataResult : PersonalData
    {
        /// <summary>
        /// Gets or sets the e-mail of the subscription.
        /// </summary>
        public string SubscriptionEmail { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the person has grade sheets.
        /// </summary>
        public bool HasGradeSheet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the person has flight hour records.
        /// </summary>
        public bool HasFHR { get; set; }

        /// <summary>
        /// Gets or sets the professional e-mail.
        /// </summary>
        public string ProfessionalEmail { get; set; }

        /// <summary>
        /// Gets or sets the personal e-mail.
        /// </summary>
        public string PersonalEmail { get; set; }

        /// <summary>
        /// Gets or sets the code (instructor code).
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a photo exists.
        /// </summary>
        public bool IsPhoto { get; set; }
    }
}
