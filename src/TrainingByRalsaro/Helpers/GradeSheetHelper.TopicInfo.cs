/*
 * Prepares grade-sheet view models for display and editing. InitGradeSheet picks the selected
 * trainee, then that trainee's grade sheet, then the matching sheet type, and finally the
 * validate-button state, each step reading what the previous one set. For a single topic,
 * ReadGradeSheetInfosFromLocalFile fills missing topic content from locally stored global info
 * through FormatTopicInfoModelToTopicViewModel, and uses its out flag to report when that data is
 * absent. The other methods mark, toggle and count selected observables to drive the validate
 * button's visibility and activation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Models.GradeSheet;

namespace TrainingByRalsaro.Helpers
{
    public partial class GradeSheetHelper
    {
        /// <summary>
        /// The order of steps matters: the grade-sheet lookup needs SelectedTrainee, the type
        /// lookup needs CurrentGradeSheet, and the last line needs CurrentGradeSheet again.
        /// </summary>
        static void InitGradeSheet(GradeSheetPageViewModel gradeSheetPageVM, int? selectedTraineeId = null)
        {
            if (gradeSheetPageVM != null && gradeSheetPageVM.Trainees != null && gradeSheetPageVM.Trainees.Count > 0)
            {
                // A requested id is used only if it exists in Trainees; otherwise selection falls
                // back to the first trainee. With trainees 5 and 7 and a requested id of 9, or
                // with no id while 7 is selected, SelectedTrainee becomes trainee 5.
                if (selectedTraineeId != null && gradeSheetPageVM.Trainees.Any(o => o.Id == selectedTraineeId.Value))
                {
                    gradeSheetPageVM.SelectedTrainee = gradeSheetPageVM.Trainees.FirstOrDefault(o => o.Id == selectedTraineeId.Value);
                }
                else if (gradeSheetPageVM.SelectedTrainee == null || gradeSheetPageVM.SelectedTrainee.Id != gradeSheetPageVM.Trainees.FirstOrDefault().Id)
                {
                    gradeSheetPageVM.SelectedTrainee = gradeSheetPageVM.Trainees.FirstOrDefault();
                }
            }

            if (gradeSheetPageVM != null && gradeSheetPageVM.GradeSheets != null && gradeSheetPageVM.SelectedTrainee != null)
            {
                // CurrentGradeSheet becomes null when no sheet belongs to the selected trainee.
                gradeSheetPageVM.CurrentGradeSheet = gradeSheetPageVM.GradeSheets.FirstOrDefault(gs => gs.Trainee.Id == gradeSheetPageVM.SelectedTrainee.Id);
            }

            if (gradeSheetPageVM != null && gradeSheetPageVM.GradeSheetTypes != null && gradeSheetPageVM.GradeSheetTypes.Count > 0)
            {
                // Both Id and Version must match, so two versions of the same sheet type are told
                // apart.
                gradeSheetPageVM.SelectedGradeSheetType = gradeSheetPageVM.GradeSheetTypes.Where(o => o.Id == gradeSheetPageVM.CurrentGradeSheet?.GradeSheetTypeId && o.Version == gradeSheetPageVM.CurrentGradeSheet?.Version).FirstOrDefault();
            }

            // Validation is offered only when every value is filled and the sheet is not already
            // validated.
            gradeSheetPageVM.IsValidateButtonEnabled = CheckIfAllValuesAreFilled(gradeSheetPageVM.CurrentGradeSheet) && !gradeSheetPageVM.CurrentGradeSheet.Validate;
        }

        public static GradeSheetAssessmentTopicViewModel FormatTopicInfoModelToTopicViewModel(TopicInfo topicLocalData, GradeSheetAssessmentTopicViewModel topicVm)
        {
            // Version 1 topics carry performance indicators and word pictures; other versions
            // carry observables. Only the collections for the topic's version are replaced.
            if (topicVm.IsVersion1)
            {
                // The fields N and T map to Order and Description; a null PIS stays null because
                // of the null-conditional Select.
                topicVm.PerformanceIndicators = topicLocalData.PerformanceIndicators.Select(p => new PerformanceIndicatorViewModel()
                {
                    Order = p.N,
                    Description = p.T,
                    PIS = p.PIS?.Select(d => new PerformanceIndicatorDetailViewModel()
                    {
                        DescriptionDetail = d.DescriptionDetail,
                    })?.ToList(),
                })?.ToList();

                topicVm.WordPictures = topicLocalData.WordPictures.Select(p => new WordPictureViewModel()
                {
                    Note = p.Note,
                    Description = p.Description
                })?.ToList();
            }
            else
            {
                topicVm.ObservableBehaviors = topicLocalData.Observables.Select(p => new ObservableBehaviorInfoViewModel()
                {
                    Id = p.Id,
                    Code = p.Code,
                    Name = p.Name
                })?.ToList();
            }

            return topicVm;
        }

        public static void ActivateButtonsOnGradeSheetInfoPage(GradeSheetAssessmentTopicViewModel topicVm, bool isValidateVisible = true)
        {
            // When hidden, validation is off and every observable is locked, so
            // ObservableBehaviors must be non-null on that path.
            if (isValidateVisible)
            {
                topicVm.IsValidateVisible = true;

                if (topicVm.IsObservableMandatory)
                {
                    // A mandatory-observable topic needs at least one selected id before validate
                    // activates.
                    if (topicVm.SelectedObservables != null && topicVm.SelectedObservables.Count > 0)
                        topicVm.IsValidateActivated = true;
                    else
                        topicVm.IsValidateActivated = false;
                }
                else
                {
                    topicVm.IsValidateActivated = true;
                }
            }
            else
            {
                topicVm.IsValidateVisible = false;
                topicVm.ObservableBehaviors.ForEach(o => o.IsNotEditable = true);
            }
        }

        public static GradeSheetAssessmentTopicViewModel ReadGradeSheetInfosFromLocalFile(GradeSheetAssessmentTopicViewModel topicVm, int topicId, out bool localDataNeeded)
        {
            localDataNeeded = false;

            // Local data is read only when the collections for the topic's version are null or
            // empty. For example, a version 1 topic with three indicators but no word pictures
            // still reloads. Otherwise topicVm is returned unchanged with localDataNeeded false.
            if (topicVm.IsVersion1 && (topicVm.PerformanceIndicators == null || topicVm.PerformanceIndicators.Count == 0 || topicVm.WordPictures == null || topicVm.WordPictures.Count == 0) ||
                      !topicVm.IsVersion1 && (topicVm.ObservableBehaviors == null || topicVm.ObservableBehaviors.Count == 0))
            {
                GradeSheetGlobalInfosModel gradeSheetGlobalInfosModel = GetGradeSheetGlobalInfosLocalData();
                if (gradeSheetGlobalInfosModel != null && gradeSheetGlobalInfosModel.Topics != null && gradeSheetGlobalInfosModel.Topics.Count > 0)
                {
                    TopicInfo topicLocalData = gradeSheetGlobalInfosModel.Topics.Where(o => o.Id == topicId).FirstOrDefault();
                    if (topicLocalData != null)
                    {
                        topicVm = FormatTopicInfoModelToTopicViewModel(topicLocalData, topicVm);
                    }
                    else
                    {
                        // The topic is missing from local data, so the caller is told the data
                        // must be fetched elsewhere.
                        localDataNeeded = true;
                    }
                }
                else
                {
                    // The same flag is set when local data or its topic list is missing or empty.
                    localDataNeeded = true;
                }
            }

            return topicVm;
        }

        /// <summary>
        /// Sets IsSelected on each observable whose Id is in SelectedObservables. Ids with no
        /// matching observable are ignored, and existing selections are never cleared.
        /// </summary>
        public static void GetSelectedObservablesWithTopic(GradeSheetAssessmentTopicViewModel topicVm)
        {
            if (topicVm.SelectedObservables != null && topicVm.SelectedObservables.Count > 0)
            {
                List<int> selectedObservableIds = topicVm.SelectedObservables;
                if (topicVm.ObservableBehaviors != null && topicVm.ObservableBehaviors.Count > 0)
                {
                    List<ObservableBehaviorInfoViewModel> observableBehaviorInfoVmList = topicVm.ObservableBehaviors;
                    foreach (int observableId in selectedObservableIds)
                    {
                        var observableVm = observableBehaviorInfoVmList.Where(o => o.Id == observableId).FirstOrDefault();
                        if (observableVm != null)
                            observableVm.IsSelected = true;
                    }
                }
            }
        }

        public static void SelectObservable(ObservableBehaviorInfoViewModel observableVm, GradeSheetAssessmentTopicViewModel topicVm)
        {
            // The list entry is found by Id, so the passed instance need not be the same object.
            // That entry's IsSelected is flipped.
            var selectedObservableVm = topicVm.ObservableBehaviors.Where(o => o.Id == observableVm.Id).FirstOrDefault();

            if (selectedObservableVm != null)
            {
                if (selectedObservableVm.IsSelected)
                    selectedObservableVm.IsSelected = false;
                else
                    selectedObservableVm.IsSelected = true;
            }
        }

        public static void ActivateValidateButtonOnObservableSelect(GradeSheetAssessmentTopicViewModel topicVm)
        {
            // The flag is reset first, so validate stays off when ObservableBehaviors is null or
            // nothing is selected. This reads the IsSelected flags, unlike
            // ActivateButtonsOnGradeSheetInfoPage, which counts SelectedObservables ids.
            topicVm.IsValidateActivated = false;
            if (topicVm.ObservableBehaviors != null)
            {
                bool hasSelectedObs = topicVm.ObservableBehaviors.Any(o => o.IsSelected == true);
                if (hasSelectedObs)
                {
                    topicVm.IsValidateActivated = true;
                }
            }
        }
    }
}
