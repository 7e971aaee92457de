/*
 * Rebuilds the current grade sheet's topics when the user picks a different grade sheet type in
 * the tablet header picker. Values already entered are carried over to the new type by topic code.
 * Row versions of earlier values are kept in a list that is saved to a file, keyed by session,
 * trainee, type, version and topic, so switching back to a type gets them back. Each new topic
 * also gets the trainee's results for that topic from earlier sessions of the same course, read
 * from locally saved data. The field previousGradeSheetTypeSelectedIndex holds state between
 * calls: while it is -1, a selection only records the index and rebuilds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models.GradeSheet;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class GradeSheetHeader : ContentView
    {
        /// <summary>
        /// Picker handler. It rebuilds only when there is more than one type, a previous selection
        /// exists, and the new index is valid and differs from it. Either way, it ends by recording
        /// a valid new index as the previous one.
        /// </summary>
        private void PickerGradeSheetTypeSelectedIndexChanged(object sender, EventArgs args)
        {
            var picker = (Picker)sender;
            var selectedIndex = picker.SelectedIndex;
            var gradeSheetStacklayout = Content;
            var viewModel = (GradeSheetPageViewModel)gradeSheetStacklayout.BindingContext;
            // With exactly one type there is nothing to switch to, so the picker is locked. The
            // early return also means the index is never recorded in this case.
            if (viewModel?.GradeSheetTypes != null && viewModel.GradeSheetTypes.Count == 1)
            {
                pickerGradeSheetType.IsEnabled = false;
                return;
            }
            else if (viewModel?.GradeSheetTypes != null && (viewModel.GradeSheetTypes.Count > 1 && previousGradeSheetTypeSelectedIndex != -1) && selectedIndex != -1 &&
                selectedIndex != previousGradeSheetTypeSelectedIndex)
            {
                // Saved session, assessment and grade sheet data from local storage; it is the
                // source for the history lists and the session's NoNa codes.
                var savedData = GradeSheetHelper.GetGradeSheetLocalData();
                // Collects the code and value of every topic the trainee has already graded under
                // the old type, before the topics are replaced.
                List<GradeSheetTopicNotationModel> tmpListTopicCodeValue = null;
                var gradeSheet = viewModel.CurrentGradeSheet;
                // The stored row versions from earlier switches. The list is created when absent
                // so the lookups and adds below can run on a fresh store.
                var gradeSheetOldTopicValue = GradeSheetHelper.GetGradeSheetOldTopicValue();
                if (gradeSheetOldTopicValue.OldTopicValues == null)
                {
                    gradeSheetOldTopicValue.OldTopicValues = new List<GradeSheetOldTopicValue>();
                }
                if (tmpListTopicCodeValue == null)
                {
                    tmpListTopicCodeValue = new List<GradeSheetTopicNotationModel>();
                }
                else
                {
                    tmpListTopicCodeValue.Clear();
                }

                foreach (var existingTopic in gradeSheet.GradeSheetAssessmentsTopics)
                {
                    var tmpTopic = new GradeSheetTopicNotationModel();
                    var oldTopicValue = new GradeSheetOldTopicValue();

                    // A value of -1 means the topic was not graded, so it is neither carried over
                    // nor remembered.
                    if (existingTopic.TraineeValue?.Value != -1)
                    {
                        tmpTopic.TopicCode = existingTopic.Code;
                        tmpTopic.Value = existingTopic.TraineeValue.Value;
                        tmpListTopicCodeValue.Add(tmpTopic);

                        // Only values that carry a row version string are remembered for the old
                        // type.
                        if (existingTopic.TraineeValue.RowVerStr != null)
                        {
                            oldTopicValue.SessionId = gradeSheet.Session.SessionId;
                            oldTopicValue.TraineeId = gradeSheet.Trainee.Id;
                            oldTopicValue.GradeSheetTypeId = gradeSheet.GradeSheetTypeId;
                            oldTopicValue.Version = existingTopic.Version;
                            oldTopicValue.TopicId = existingTopic.Id;
                            oldTopicValue.RowVerStr = existingTopic.TraineeValue.RowVerStr;
                            // Key match ignores RowVerStr, so the first row version stored for a
                            // key is kept and later ones for the same key are not added.
                            var alreadyTopicValueSaved = gradeSheetOldTopicValue.OldTopicValues.Where(o => o.SessionId == oldTopicValue.SessionId && o.TraineeId == oldTopicValue.TraineeId
                                && o.GradeSheetTypeId == oldTopicValue.GradeSheetTypeId && o.Version == oldTopicValue.Version && o.TopicId == oldTopicValue.TopicId).FirstOrDefault();
                            if (alreadyTopicValueSaved == null)
                            {
                                gradeSheetOldTopicValue.OldTopicValues.Add(oldTopicValue);
                            }
                        }
                    }
                }
                // Earlier sessions of the same course: those whose start, parsed from a string, is
                // before the current session's From.
                var histoSessionsInfos = savedData.SessionInformations?
                        .Where(s => s.CourseId == gradeSheet.Session.CourseRealId &&
                                    Convert.ToDateTime(s.StartDateTime) < gradeSheet.Session.From)
                        .Select(t => new { Id = t.Id, StartDateTime = t.StartDateTime, TU = t.TU, IsGradeSheetTraining = t.IsGradeSheetTraining })
                        .ToList();
                // Graded assessments (value not -1) belonging to those earlier sessions.
                var histoSessionsAssessments = savedData.Assessments?
                        .Where(a => histoSessionsInfos.Any(h => h.Id == a.SessionId && a.Value != -1))
                        .ToList();

                // Grade sheets that hold those assessments. They supply each history entry's
                // validation comment, missing-mission flag and instructor id.
                var histoGradeSheetInfos = savedData.GradeSheets?
                        .Where(g => histoSessionsAssessments.Any(h => h.GradeSheetId == g.Id))
                        .ToList();
                // The type switch itself. From here on, GradeSheetTypeId is the new type's id,
                // which the row version lookup below relies on.
                gradeSheet.GradeSheetType = viewModel.SelectedGradeSheetType;
                gradeSheet.GradeSheetTypeId = viewModel.SelectedGradeSheetType.Id;
                // Replaces the old topics wholesale; their values survive only through
                // tmpListTopicCodeValue and the stored row versions.
                gradeSheet.GradeSheetAssessmentsTopics = new System.Collections.ObjectModel.ObservableCollection<GradeSheetAssessmentTopicViewModel>();
                // Topics are built in their Order, which also sets the order of the displayed
                // list.
                foreach (var topic in viewModel.SelectedGradeSheetType.Topics.OrderBy(t => t.Order))
                {
                    var gs = viewModel.SelectedGradeSheetType;
                    var newTopic = new GradeSheetAssessmentTopicViewModel()
                    {
                        Id = topic.Id,
                        Code = topic.Code,
                        Name = GradeSheetHelper.FormatTopicNameAccordingToGradeSheetType(gradeSheet.GradeSheetType, topic.Code, topic.Name),
                        Order = topic.Order,
                        Description = topic.Description,
                        IsGradeSheetTraining = gs.IsGradeSheetTraining,
                        IsNO = gs.IsNO,
                        IsNA = gs.IsNA,
                        TotalNumberOfPoint = topic.TotalNumberOfPoint,
                        Version = topic.Version,
                        IsVersion1Visible = topic.Version == 1,
                        OBTitle = GradeSheetHelper.FormatOBTitleAccordingToGradeSheetType(gradeSheet.GradeSheetType),
                        TraineeValue = new TraineeValueViewModel()
                        {
                            GradeSheetId = gradeSheet.Id,
                            TraineeId = gradeSheet.Trainee.Id,
                            SaveStatus = GradeSheetSaveStatus.New,
                            GradeSheetTypeId = gradeSheet.GradeSheetType.Id
                        },
                        HistoSessions = histoSessionsAssessments?
                                .Where(a => a.TopicCode == topic.Code && a.TraineeId == gradeSheet.Trainee.Id)
                                .Select(p => new HistoSessionViewModel
                                {
                                    TraineeId = p.TraineeId,
                                    Value = p.Value,
                                    SessionStart = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId).StartDateTime,
                                    TotalNumberOfPoint = topic.TotalNumberOfPoint,
                                    TU = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId).TU,
                                    Comment = histoGradeSheetInfos?.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId).ValidationComment,
                                    MissingMission = histoGradeSheetInfos?.FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId).MissingMission,
                                    IsGradeSheetTraining = histoSessionsInfos?.FirstOrDefault(h => h.Id == p.SessionId)?.IsGradeSheetTraining,
                                    ObservableCodesListStr = (p.Obs != null) ? GradeSheetHelper.GetObservablesCodeListForTopic(p.TopicId, p.Obs) : null,
                                    InstructorCode = viewModel.CurrentGradeSheet.HistoInstructors?.FirstOrDefault(i => i.Id == histoGradeSheetInfos?
                                    .FirstOrDefault(g => g.SessionId == p.SessionId && g.TraineeId == p.TraineeId)?.InstructorId)?.Code
                                })
                                .OrderBy(a => a.SessionStartDate).ToList()
                                ?? (new List<HistoSessionViewModel>())
                    };
                    // Carry-over by topic code. Example: the old type had code "A" graded 3 and
                    // the new type also has "A", so the new topic gets 3 and status Draft. A code
                    // with no match keeps status New and no value.
                    var oldValue = tmpListTopicCodeValue;
                    if (oldValue != null && oldValue.Count > 0)
                    {
                        var oldTripleValue = oldValue.Where(o => o.TopicCode == newTopic.Code).FirstOrDefault();
                        if (oldTripleValue != null)
                        {
                            newTopic.TraineeValue.Value = oldTripleValue.Value;
                            newTopic.TraineeValue.SaveStatus = GradeSheetSaveStatus.Draft;
                        }
                    }

                    // Brings back the row version remembered for this session, trainee, new type,
                    // version and topic. Example: switching type X to Y and back to X restores the
                    // row versions X's values had.
                    var alreadyTopicValueSaved = gradeSheetOldTopicValue.OldTopicValues.Where(o => o.SessionId == gradeSheet.Session.SessionId && o.TraineeId == gradeSheet.Trainee.Id
                                && o.GradeSheetTypeId == gradeSheet.GradeSheetTypeId && o.Version == newTopic.Version && o.TopicId == newTopic.Id).FirstOrDefault();
                    newTopic.TraineeValue.RowVerStr = alreadyTopicValueSaved?.RowVerStr;

                    // The new topic is added only after its carried value and row version are set.
                    gradeSheet.GradeSheetAssessmentsTopics.Add(newTopic);
                }
                
                // Cards show at most the last seven history entries. The list is sorted by session
                // start date, so these are the seven latest sessions.
                foreach (var gradeSheetAssessmentsTopic in gradeSheet.GradeSheetAssessmentsTopics)
                {
                    gradeSheetAssessmentsTopic.DisplayHistoSessionsInCard = gradeSheetAssessmentsTopic.HistoSessions.TakeLast(7).ToList();
                }

                if (gradeSheet.GradeSheetAssessmentsTopics.Count > 0)
                {
                    // The current session's own saved record. Its NoNa field is a comma-separated
                    // list of topic codes, for example "T1,T3".
                    var sessionLE = savedData.SessionInformations.Where(o => o.Id == gradeSheet.Session.SessionId).FirstOrDefault();
                    List<string> noNaListCode = null;
                    if (sessionLE != null && sessionLE.NoNa != null)
                    {
                        noNaListCode = sessionLE.NoNa.Split(',').ToList();
                    }
                    
                    // Each listed code that exists among the new topics is flagged. A missing or
                    // zero value there is set to 0, while a value the trainee entered is kept.
                    if (noNaListCode != null && noNaListCode.Count > 0)
                    {
                        foreach (var noNaTopic in noNaListCode)
                        {
                            var topicFromTUCode = gradeSheet.GradeSheetAssessmentsTopics.Where(o => o.Code == noNaTopic).FirstOrDefault();
                            if (topicFromTUCode != null)
                            {
                                topicFromTUCode.IsNoNaTopicFromTU = true;
                                if (topicFromTUCode.TraineeValue.Value == -1 || topicFromTUCode.TraineeValue.Value == 0)
                                {
                                    topicFromTUCode.TraineeValue.Value = 0;
                                }
                            }
                        }
                    }
                    // The sheet's version is taken from the first topic in Order. IsVersion2 is
                    // set if any topic is version 2, so a mix of versions still counts as version
                    // 2.
                    int noVersionValue = gradeSheet.GradeSheetAssessmentsTopics.FirstOrDefault().Version;
                    bool isVersionOn2 = gradeSheet.GradeSheetAssessmentsTopics.Any(o => o.Version == 2);
                    gradeSheet.Version = noVersionValue;
                    gradeSheet.IsVersion2 = isVersionOn2;
                }
                // Called only after topics, history cards and versions are all in place on the
                // sheet.
                GradeSheetHelper.DisplayHistoSessionInNotationPage(gradeSheet);

                // Saves the row version list as JSON, including entries added for the old type, so
                // later switches and restarts can find them.
                var fileHelper = DependencyService.Get<IFileHelper>();
                fileHelper.SaveText(ApplicationFiles.GradeSheetOldTopicValue.ToString(), JsonConvert.SerializeObject(gradeSheetOldTopicValue));

                // On iOS the picker is unfocused explicitly after the rebuild.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    picker.Unfocus();
                }
                // Lets the view model refresh the rebuilt sheet.
                viewModel.RefreshCurrentGradeSheet();
            }
            // Records the index for the next change. A cleared selection (-1) is not recorded, so
            // the last real selection stays the basis for comparison.
            if (selectedIndex != -1 && previousGradeSheetTypeSelectedIndex != selectedIndex)
            {
                previousGradeSheetTypeSelectedIndex = selectedIndex;
            }
        }
    }
}
