using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// The feedback survey templates (kept in the SurveyTemplates file) and the survey URL format.
    /// </summary>
    public class GetSurveyTemplates
    {
        /// <summary>
        /// Gets or sets the survey URL format.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets the survey templates, one per course type revision.
        /// </summary>
        public List<SurveyTemplateHttpModel> SurveyTemplates { get; set; }
    }

    /// <summary>
    /// The survey template of a course type revision.
    /// </summary>
    public class SurveyTemplateHttpModel
    {
        /// <summary>
        /// Gets or sets the course type revision code.
        /// </summary>
        public string CodeRev { get; set; }

        /// <summary>
        /// Gets or sets the course type name.
        /// </summary>
        public string CourseTypeName { get; set; }

        /// <summary>
        /// Gets or sets the course type family name.
        /// </summary>
        public string CourseTypeFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the survey template.
        /// </summary>
        public string SurveyTemplate { get; set; }
    }
}
