/*
 * Holds a process-wide flag for a feedback form, with get and set wrappers around the same static
 * property. It also loads survey templates from a local JSON file.
 */
using Newtonsoft.Json;
using TrainingByRalsaro.Models;
using Xamarin.Forms;
using static TrainingByRalsaro.App;

namespace TrainingByRalsaro.Helpers
{
    public class MyFeedbackHelper
    {
        /// <summary>
        /// Static and kept only in memory, so it starts false on each launch until set.
        /// </summary>
        static public bool EnableQualtricsFeedbackForm { get; set; }

        static public bool GetQualtricsAppParamValue()
        {
            return MyFeedbackHelper.EnableQualtricsFeedbackForm;
        }

        static public void SetQualtricsAppParamValue(bool value)
        {
            MyFeedbackHelper.EnableQualtricsFeedbackForm = value;
        }

        public static GetSurveyTemplates GetSurveyTemplatesFromLocalStorage()
        {
            // A missing file yields an empty GetSurveyTemplates instead of null; an existing file
            // is deserialized as stored.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.SurveyTemplates.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.SurveyTemplates.ToString());
                return JsonConvert.DeserializeObject<GetSurveyTemplates>(json);
            }
            return new GetSurveyTemplates();
        }
    }
}
