/*
 * Wraps a list of previously stored topic values, each keyed by topic, trainee, session, grade
 * sheet type and version and carrying a RowVerStr string; the list is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.GradeSheet
{
    public class GradeSheetOldTopicValueModel
    {
        public List<GradeSheetOldTopicValue> OldTopicValues { get; set; }
    }

    public class GradeSheetOldTopicValue
    {
        public int TopicId { get; set; }
        public int TraineeId { get; set; }
        public int SessionId { get; set; }
        public int GradeSheetTypeId { get; set; }
        public int Version { get; set; }
        public string RowVerStr { get; set; }
    }
}
