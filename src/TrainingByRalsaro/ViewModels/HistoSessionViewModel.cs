/*
 * One past grade of a topic with its session data, turned into a display flag for each grade value
 * and a formatted start time.
 */
using System;
using System.Globalization;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    public class HistoSessionViewModel
    {
        public int TraineeId { get; set; }
        public string TU { get; set; }
        public int Value { get; set; }
        public string Comment { get; set; }
        public string MissingMission { get; set; }
        public string ObservableCodesListStr { get; set; }
        /// <summary>
        /// Only null counts as missing; an empty string still reports true.
        /// </summary>
        public bool HasMissingMission => this.MissingMission != null;
        public bool HasObservables => this.ObservableCodesListStr != null;
        public bool? IsGradeSheetTraining { get; set; }
        public bool IsNO { get; set; }
        public bool IsNA { get; set; } 
        public string SessionStart { get; set; }

        /// <summary>
        /// A null or empty SessionStart gives DateTime.MinValue; any other text goes through
        /// DateTime.Parse.
        /// </summary>
        public DateTime SessionStartDate => string.IsNullOrEmpty(SessionStart) ? DateTime.MinValue : DateTime.Parse(SessionStart);
        public string FilledOn { get; set; }

        public bool IsValueEqualTo1 => Value == 1;
        public bool IsValueEqualTo2 => Value == 2;
        public bool IsValueEqualTo3 => Value == 3;
        public bool IsValueEqualTo4 => Value == 4;
        public bool IsValueEqualTo5 => Value == 5;
        public bool IsValueEqualToNANO => Value == 0;
        /// <summary>
        /// Value 0 is NA on a non-training sheet and NO on a training sheet. When
        /// IsGradeSheetTraining is null, neither flag is set, so IsValueANumber stays true for 0.
        /// </summary>
        public bool IsValueEqualToNA => Value == 0 && this.IsGradeSheetTraining == false;
        public bool IsValueEqualToNO => Value == 0 && this.IsGradeSheetTraining == true;
        public bool IsValueANumber => !IsValueEqualToNA && !IsValueEqualToNO;

        /// <summary>
        /// Short French time of the start, such as "14:30"; with no start it formats
        /// DateTime.MinValue as "00:00".
        /// </summary>
        public string SessionStartTime => this.SessionStartDate.ToString("t", new CultureInfo("fr-FR"));
        public string InstructorCode { get; set; }
        public int TotalNumberOfPoint { get; set; }

    }
}
