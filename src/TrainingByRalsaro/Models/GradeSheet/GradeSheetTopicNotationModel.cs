/*
 * Pairs a topic code with an integer score value.
 */
namespace TrainingByRalsaro.Models.GradeSheet
{
    public class GradeSheetTopicNotationModel
    {
        public string TopicCode { get; set; }
        public int Value { get; set; }
    }
}
