/*
 * Reference data for grading. It holds a list of topics, and each topic is tied to a grade sheet
 * type and version with a point total. Each topic also carries three nested lists: performance
 * indicators, word pictures and observables. None of the lists is created here.
 */
using System;
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.GradeSheet
{
    public class GradeSheetGlobalInfosModel
    {
        public List<TopicInfo> Topics { get; set; }
    }
    public class TopicInfo
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int GradeSheetTypeId { get; set; }
        public int TotalNumberOfPoint { get; set; }
        public int Version { get; set; }
        public List<PerformanceIndicatorInfo> PerformanceIndicators { get; set; }
        public List<WordPictureInfo> WordPictures { get; set; }
        public List<ObservableInfo> Observables { get; set; }
    }
    public class PerformanceIndicatorInfo
    {
        public int N { get; set; }
        public string T { get; set; }
        /// <summary>
        /// PIS holds the detail entries under this indicator, and each entry is a single
        /// description string.
        /// </summary>
        public List<PerformanceIndicatorDetailInfo> PIS { get; set; }
    }
    public class PerformanceIndicatorDetailInfo
    {
        public string DescriptionDetail { get; set; }
    }
    public class WordPictureInfo
    {
        /// <summary>
        /// An integer note paired with its descriptive text.
        /// </summary>
        public int Note { get; set; }
        public string Description { get; set; }
    }
    public class ObservableInfo
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
