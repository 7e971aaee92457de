/*
 * Event handlers for the tablet grade sheet page, covering loading, validating, saving without
 * validation, and opening the popups and modal pages for one grade sheet. The page's state lives
 * in the view model set as Content.BindingContext. That view model is replaced only through the
 * RefreshGradeSheet message subscribed in the constructor, and each handler reads the current
 * sheet from it. Loading and checks go through GradeSheetHelper, and the results are either
 * reported as ApplicationMessage strings or handed to a GradeSheetPopupPage. A shared tap flag
 * keeps most handlers from running twice at once. The subscriptions are dropped only once the page
 * has left the modal stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Enums = TrainingByRalsaro.Enums;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetPage : BaseContentPage
    {
        /// <summary>
        /// Shared by most click handlers: set before their awaited work and cleared after it, so a
        /// second tap arriving while a popup or modal is being pushed returns at once instead of
        /// opening a duplicate.
        /// </summary>
        private bool _userTapped;
        private GradeSheetPageViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="GradeSheetPage" /> class.
        /// </summary>
        /// <param name="trainingCenterCode">The training center code.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="selectedTraineeId">The selected trainee identifier.</param>
        public GradeSheetPage(string trainingCenterCode, Int32 sessionId, Int32 selectedTraineeId)
            : this()
        {
            Title = "Grade sheet";
            OnAppearing();

            _viewModel = new GradeSheetPageViewModel();

            // Any GradeSheetPageViewModel sent under the RefreshGradeSheet key becomes the page
            // content's binding context and is then re-sent under RefreshGradeSheetHeader, so
            // header listeners receive the same instance. The subscription stays until
            // OnDisappearing runs after the page has been closed.
            MessagingCenter.Subscribe<GradeSheetPageViewModel>(this, Enums.MessagingCenterKey.RefreshGradeSheet.ToString(), (vm) =>
            {
                Content.BindingContext = vm;
                MessagingCenter.Send(vm, Enums.MessagingCenterKey.RefreshGradeSheetHeader.ToString());
            });

            // Queued on the main thread, so this message is delivered after the constructor has
            // returned. It gives the content a busy, non-validated placeholder view model until
            // real data arrives.
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<GradeSheetPageViewModel>(new GradeSheetPageViewModel { IsBusy = true, Validate = false },
                    Enums.MessagingCenterKey.RefreshGradeSheet.ToString());
            });

            // Runs as async void, so the constructor does not wait for it. At this point
            // Content.BindingContext may still be unset, because the placeholder above is only
            // queued; RefreshGradeSheet falls back to a new view model for that case.
            RefreshGradeSheet(trainingCenterCode, sessionId, selectedTraineeId);
        }

        /// <summary>
        /// When the page is disappearing, unsubscribes from the messaging center.
        /// </summary>
        protected override void OnDisappearing()
        {
            // OnDisappearing also fires when another modal, such as the notation page, is pushed
            // above this one. Checking whether this page is still in the modal stack tells that
            // case apart from the page being popped.
            base.OnDisappearing();

            // Not while the notation page covers it (a refresh would never end): only once the page is closed
            if (Application.Current.MainPage.Navigation.ModalStack.Contains(this))
            {
                return;
            }

            // Unsubscribe from messagingcenter
            MessagingCenter.Unsubscribe<GradeSheetPageViewModel>(this, Enums.MessagingCenterKey.RefreshGradeSheet.ToString());
            // Both keys are removed with this page as subscriber, so a later page instance does
            // not share these handlers.
            MessagingCenter.Unsubscribe<GradeSheetPageViewModel>(this, Enums.MessagingCenterKey.RefreshGradeSheetHeader.ToString());
        }

        /// <summary>
        /// Handles the Clicked event of the RefreshGradeSheetCommand control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void RefreshGradeSheetClick(Object sender, EventArgs args)
        {
            // The current sheet is read on the main thread from the bound page view model. Without
            // an instructor the reload is refused and a message is shown. Otherwise the sheet is
            // reloaded from its session's TC code and its Id, which is parsed from a string, so a
            // non-numeric Id throws here. No trainee id is passed, so the helper receives null.
            Device.BeginInvokeOnMainThread(() =>
            {
                GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
                GradeSheetViewModel vm = pageVM.CurrentGradeSheet;

                if (vm.Instructor == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("An error occured while trying to get grade sheet because there is missing instructor informations.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                else
                {
                    RefreshGradeSheet(vm.Session.TcCode, Int32.Parse(vm.Session.Id));
                }
            });
        }

        /// <summary>
        /// Handles the Clicked event of the SubmitButtonCommand control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void ValidateClick(Object sender, EventArgs args)
        {
            // Ignored while another guarded handler is still running.
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            Boolean validationError = false;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
            GradeSheetViewModel vm = pageVM.CurrentGradeSheet;

            // If grade sheet is in version 2, check specific rule
            // 1 & 2 values must be linked with minimum one observable behavior checked.
            if (vm.GradeSheetAssessmentsTopics.Any(o => o.Version == 2))
            {
                // Only sheets that have at least one version 2 topic get this rule. The helper's
                // true result blocks validation and shows the message below.
                validationError = GradeSheetHelper.CheckIfTopicWithBadValueAndNoObs(pageVM.CurrentGradeSheet);
                if (validationError)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("There is at least one competency with a notation value of 1 or 2 but without selected observable behaviors. Please check the data.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
            }

            if (!validationError)
            {
                // Both the page and the sheet view model are marked as a real validation, the
                // opposite of SaveGradeSheetWithoutValidationClick, so the popup opened afterwards
                // treats the save as a validation.
                pageVM.SaveWithoutValidation = false;
                vm.SaveWithoutValidation = false;

                if (!GradeSheetHelper.CheckIfAllValuesAreFilled(vm))
                {
                    // Check if all values are filled
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("The current grade sheet for the selected trainee can't be validated because all competencies are not graded.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                else
                {
                    // A sheet whose Validate flag is false goes through the criticity warnings and
                    // the before-validate popup. An already validated sheet skips the warnings and
                    // only reopens the comment popup.
                    if (!vm.Validate)
                    {
                        // If this is not a checking session or re-validate
                        Boolean isTrainingGradeSheet = vm.GradeSheetType.IsGradeSheetCheck;
                        // Only criticity 1 and 2 produce a message. Any other value returned by
                        // the helper shows nothing and goes straight to the popup.
                        Int32 criticity = GradeSheetHelper.CheckTraineeValuesCriticity(vm);

                        if (!isTrainingGradeSheet)
                        {
                            if (criticity == 1)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Any grade 1 automatically triggers an additional training.",
                                        Enums.MessagingCenterKey.ApplicationMessage.ToString());
                                });
                            }
                            else if (criticity == 2)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Any grade 2 normally triggers an additional training. However, training may continue if you are convinced at the end of the debriefing that the trainee will be able to achieve grade 3 at the next training session where the competency can be demonstrated (in this case, untick the box 'Need extra training').",
                                        Enums.MessagingCenterKey.ApplicationMessage.ToString());
                                });
                            }
                        }
                        else
                        {
                            // On this branch 1 and 2 are treated alike. For example, a criticity
                            // of 2 shows the same failed-test message as a criticity of 1.
                            if (criticity == 1 || criticity == 2)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send("Any grade below 3 implies that the test is failed.",
                                        Enums.MessagingCenterKey.ApplicationMessage.ToString());
                                });
                            }
                        }

                        // The warning is only queued on the main thread, while the popup push is
                        // awaited. The message and the popup can therefore both appear for the
                        // same tap.
                        await OpenPopupCommentBeforeValidate(pageVM);
                    }
                    else
                    {
                        await OpenPopupCommentAfterValidate(pageVM);
                    }
                }
            }

            // Reached on every path that does not throw, including after a validation error, so
            // the page accepts taps again.
            _userTapped = false;
        }

        /// <summary>
        /// Opens the popup comment after validate.
        /// </summary>
        /// <param name="pageVM">The page vm.</param>
        private async Task OpenPopupCommentAfterValidate(GradeSheetPageViewModel pageVM)
        {
            GradeSheetViewModel vm = pageVM.CurrentGradeSheet;
            // Loads the local flag data for topics with selected observables before the popup is
            // built from this sheet.
            this.GetObservableInfosWithSelectedObservables(vm);

            // After a validation the critical flags are cleared and not recomputed, so the popup
            // shows no critical notation for a re-validation.
            vm.HasCurrentCriticalNotation = false;
            vm.HasHistoricalCriticalNotation = false;

            GradeSheetPopupPage popup = new GradeSheetPopupPage(pageVM);
            await PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Opens the popup comment before validate.
        /// </summary>
        /// <param name="pageVM">The page vm.</param>
        private async Task OpenPopupCommentBeforeValidate(GradeSheetPageViewModel pageVM)
        {
            GradeSheetViewModel vm = pageVM.CurrentGradeSheet;
            this.GetObservableInfosWithSelectedObservables(vm);

            // Both flags start false on every call, so each result below comes only from the
            // current trainee values and their histories.
            vm.HasCurrentCriticalNotation = false;
            vm.HasHistoricalCriticalNotation = false;

            Boolean criticalValue1 = false;
            Boolean criticalValue2 = false;
            // Once a value 2 has made the extra-training box editable, this flag stops later
            // ordinary values from hiding and unticking the box again.
            Boolean needExtraTrainingWasEditableByTrainee = false;

            // Training sheets decide the "need extra training" box, while any other sheet type
            // decides the "check session failed" box in the else branch. Only topics that already
            // have a trainee value are examined, in list order.
            if (vm.GradeSheetType.IsGradeSheetTraining)
            {
                foreach (GradeSheetAssessmentTopicViewModel topic in vm.GradeSheetAssessmentsTopics.Where(o => o.TraineeValue != null))
                {
                    // Check if one the value is equal to 1 (no VS serial check) => the trainee have to have an extra training on next session.
                    if (topic.TraineeValue.Value == 1 && !criticalValue1)
                    {
                        // A value of 1 forces the box on, shown and locked, and marks a current
                        // critical notation. The loop then ends after this topic's history check.
                        vm.EditableNeedExtraTraining = false;
                        vm.IsNeedExtraTraining = true;
                        vm.DisplayNeedExtraTraining = true;

                        vm.HasCurrentCriticalNotation = true;
                        vm.HasHistoricalCriticalNotation = false;

                        criticalValue1 = true;
                    }

                    // Check if one the value is equal to 2 and value at 1 has been not found (no VS serial check) => the trainee can follow the session but HAVE TO have an extra training on next session.
                    if (topic.TraineeValue.Value == 2 && !criticalValue1 && !vm.HasHistoricalCriticalNotation)
                    {
                        // A value 2, found before any 1 and before a historical critical notation,
                        // ticks and shows the box but leaves it editable. Example: values [3, 2]
                        // first hide the box for the 3, then show it ticked and editable for the
                        // 2.
                        vm.EditableNeedExtraTraining = true;
                        vm.DisplayNeedExtraTraining = true;
                        vm.IsNeedExtraTraining = true;

                        criticalValue2 = true;
                        needExtraTrainingWasEditableByTrainee = true;
                    }
                    else if(topic.TraineeValue.Value != 1 && topic.TraineeValue.Value != 2 && !criticalValue1 && !needExtraTrainingWasEditableByTrainee)
                    {
                        // A value other than 1 or 2 hides and unticks the box, but only while no 1
                        // has been found and no 2 has already made it editable. Example: values
                        // [2, 4] leave the box ticked, because the flag set by the 2 blocks this
                        // branch.
                        vm.EditableNeedExtraTraining = false;
                        vm.DisplayNeedExtraTraining = false;
                        vm.IsNeedExtraTraining = false;
                    }

                    // Check if value for historical session is equal to 1 or 2 (no VS serial check) => disable checkbox, display checkbox and mark it on TRUE
                    if (criticalValue2 && topic.HistoSessions != null && topic.HistoSessions.Count > 0)
                    {
                        List<HistoSessionViewModel> lstHistos = topic.HistoSessions;
                        Int32 itemCount = lstHistos.Count();

                        // Only the last entry of the history list is compared. Example: with a
                        // current 2 and a last history value of 1, the box becomes ticked, shown
                        // and locked, and HasHistoricalCriticalNotation stops later 2s from taking
                        // the editable branch. With a last history value of 3, criticalValue2 is
                        // cleared and the box stays as the 2 left it.
                        if (lstHistos[itemCount - 1].Value == 1 || lstHistos[itemCount - 1].Value == 2)
                        {
                            vm.IsNeedExtraTraining = true;
                            vm.DisplayNeedExtraTraining = true;
                            vm.HasHistoricalCriticalNotation = true;
                            vm.EditableNeedExtraTraining = false;
                        }
                        else
                        {
                            criticalValue2 = false;
                        }
                    }

                    // A value 1 settles the outcome, so no later topic may change the flags it
                    // set.
                    if (criticalValue1)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (GradeSheetAssessmentTopicViewModel topic in vm.GradeSheetAssessmentsTopics.Where(o => o.TraineeValue != null))
                {
                    // Any 1 or 2 on a non-training sheet marks the check as failed and critical,
                    // and the loop stops at that topic.
                    if (topic.TraineeValue.Value == 1 || topic.TraineeValue.Value == 2)
                    {
                        vm.HasCurrentCriticalNotation = true;
                        vm.DisplayCheckSessionFailed = true;
                        vm.IsCheckSessionFailed = true;
                    }
                    else if(topic.TraineeValue.Value != 1 && topic.TraineeValue.Value != 2 && !vm.HasCurrentCriticalNotation)
                    {
                        // Only the failed box's visibility is cleared here; IsCheckSessionFailed
                        // is left as it was.
                        vm.DisplayCheckSessionFailed = false;
                    }

                    if (vm.HasCurrentCriticalNotation)
                    {
                        break;
                    }
                }
            }

            // The popup receives the whole page view model, including the flags set above.
            GradeSheetPopupPage popup = new GradeSheetPopupPage(pageVM);
            await PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Handles the Clicked event of the AssessmenteGuidanceCommand control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void AssessmentGuidanceButton_Clicked(Object sender, EventArgs args)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            // Opens the assessment guidance popup, with the tap guard held until the push
            // completes.
            GradeSheetAssessmentGuidancePage popup = new GradeSheetAssessmentGuidancePage();
            await PopupNavigation.Instance.PushAsync(popup);

            _userTapped = false;
        }

        /// <summary>
        /// Handles the Clicked event of the SaveGradeSheetWithoutValidationCommand control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void SaveGradeSheetWithoutValidationClick(Object sender, EventArgs args)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
            Boolean validationError = false;

            // The observable checks apply only when at least one topic is not version 1. The first
            // failing check sets validationError and shows one message. Only when both checks pass
            // is the flag data loaded for the selected observables.
            if (pageVM.CurrentGradeSheet.GradeSheetAssessmentsTopics.Any(o => o.IsVersion1 == false))
            {
                validationError = GradeSheetHelper.CheckIfTopicWithObsHaveNoNotation(pageVM.CurrentGradeSheet);
                if (validationError)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("There is at least one competency with selected observable behaviors but without notation. Please check the data.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                else if (GradeSheetHelper.CheckIfTopicWithBadValueAndNoObs(pageVM.CurrentGradeSheet))
                {
                    validationError = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("There is at least one competency with a notation value of 1 or 2 but without selected observable behaviors. Please check the data.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                else
                {
                    // Get flag name & flag ID for each observable from local file 
                    this.GetObservableInfosWithSelectedObservables(pageVM.CurrentGradeSheet);
                }
            }

            // This point can only be reached if grade sheet is empty and not validated yet 
            // (because re-validation is done with grade sheet fully filled)
            if (pageVM.CurrentGradeSheet.Id == 0)
            {
                Boolean isEmptyGradeSheet = pageVM.CurrentGradeSheet.GradeSheetAssessmentsTopics.All(o => !o.IsModified);
                if (isEmptyGradeSheet)
                {
                    validationError = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send("There is no competency value to save. Please check the data.",
                            Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
            }

            if (!validationError)
            {
                // Marks both the page and the sheet as a save without validation and clears
                // NeedExtraTraining before the popup is given the page view model.
                pageVM.SaveWithoutValidation = true;
                pageVM.CurrentGradeSheet.SaveWithoutValidation = true;
                pageVM.CurrentGradeSheet.NeedExtraTraining = false;

                GradeSheetPopupPage popup = new GradeSheetPopupPage(pageVM);
                await PopupNavigation.Instance.PushAsync(popup);
            }

            // Cleared on both the saved and the refused path.
            _userTapped = false;
        }

        /// <summary>
        /// Refreshes the grade sheet.
        /// </summary>
        /// <param name="tcCode">The tc code.</param>
        /// <param name="sessionId">The session identifier.</param>
        private async void RefreshGradeSheet(String tcCode, Int32 sessionId, Int32? selectedTraineeId = null)
        {
            // A null binding context, as right after construction, is replaced by a new view model
            // so IsBusy can still be set and cleared.
            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext ?? new GradeSheetPageViewModel();

            try
            {
                pageVM.IsBusy = true;
                // The loaded view model is assigned only to this local. Content.BindingContext
                // changes solely through the RefreshGradeSheet subscription.
                pageVM = await GradeSheetHelper.GetGradeSheet(tcCode, sessionId, selectedTraineeId: selectedTraineeId);
            }
            catch (Exception e)
            {
                String message = e.Message;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Any exception from the helper is reported as a generic message; the
                    // exception text is not shown.
                    MessagingCenter.Send("An error occured while trying to get grade sheet. Please try again later.",
                        Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }

            // On success this clears busy on the returned view model. On failure it clears busy on
            // the earlier or fallback instance, the one that was set busy above.
            pageVM.IsBusy = false;
        }

        /// <summary>
        /// Opens the grade sheet information page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private async void OpenGradeSheetInfoPage(Object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            // The tap parameter carries the topic id as text, so a non-numeric parameter throws on
            // parse.
            TappedEventArgs args = (TappedEventArgs)e;
            Int32 topicId = Int32.Parse(args.Parameter.ToString());
            Boolean hasError;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
            GradeSheetViewModel vm = pageVM.CurrentGradeSheet;
            // Takes the first topic with a matching id, or null if none matches; the helper
            // receives that value together with the id.
            GradeSheetAssessmentTopicViewModel model = vm.GradeSheetAssessmentsTopics.Where(o => o.Id == topicId).FirstOrDefault();

            // Reloads the topic's info from the local file. When hasError is set, no popup opens
            // and the user is asked to reopen the app.
            model = GradeSheetHelper.ReadGradeSheetInfosFromLocalFile(model, topicId, out hasError);
            if (hasError)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("Grade sheet infos missing. Please re-open the app to get data.",
                        Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
            else
            {
                // Version 1 topics get the performance indicator turned off. Other topics get
                // their selected observables loaded and their buttons enabled only while the sheet
                // is neither Validate nor IsValidated.
                if (model.IsVersion1)
                {
                    model.IsPerformanceIndicatorActive = false;
                }
                else
                {
                    GradeSheetHelper.GetSelectedObservablesWithTopic(model);

                    if (vm.Validate || vm.IsValidated) // Grade sheet already validated
                    {
                        GradeSheetHelper.ActivateButtonsOnGradeSheetInfoPage(model, false);
                    }
                    else
                    {
                        GradeSheetHelper.ActivateButtonsOnGradeSheetInfoPage(model, true);
                    }
                }

                // The info popup is built from the model returned by the helper, not the list
                // entry found above.
                GradeSheetInfoPage popup = new GradeSheetInfoPage(model);
                await PopupNavigation.Instance.PushAsync(popup);
            }

            _userTapped = false;
        }

        /// <summary>
        /// Opens the notation page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private async void OpenNotationPage(Object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;

            TappedEventArgs args = (TappedEventArgs)e;
            // The tap parameter is one-based and the notation page index is zero-based. Example: a
            // parameter of "3" scrolls to index 2.
            Int32 notationPageIndex = Int32.Parse(args.Parameter.ToString()) - 1;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
            GradeSheetViewModel vm = pageVM.CurrentGradeSheet;

            if (vm != null)
            {
                // History display is prepared only when a current sheet exists. The notation page
                // is still opened with the page view model either way.
                GradeSheetHelper.DisplayHistoSessionInNotationPage(vm);
            }

            GradeSheetNotationPage gradeSheetNotationPage = new GradeSheetNotationPage(pageVM);
            // Pushed as a modal above this page, which keeps this page in the modal stack, so
            // OnDisappearing leaves the refresh subscriptions in place. The scroll runs only after
            // the push has completed.
            await this.Navigation.PushModalAsync(gradeSheetNotationPage);
            gradeSheetNotationPage.ScrollTo(notationPageIndex);

            _userTapped = false;
        }

        /// <summary>
        /// Closes the current page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private async void CloseCurrentPage(Object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }

            _userTapped = true;
            // Popping this modal removes the page from the modal stack, so the OnDisappearing that
            // follows unsubscribes both messages.
            await this.Navigation.PopModalAsync();
            _userTapped = false;
        }

        /// <summary>
        /// Resets the grade sheet.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void ResetData_Clicked(Object sender, EventArgs e)
        {
            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)Content.BindingContext;
            // Every sheet in the page view model is reset, not only the current one. Validate is
            // cleared, each topic gets a new empty trainee value, and each sheet is saved locally.
            // This handler is not guarded by the tap flag.
            pageVM.GradeSheets.ForEach(gs =>
            {
                gs.Validate = false;
                gs.GradeSheetAssessmentsTopics.ForEach(topic =>
                {
                    // The new value objects are not null, so these topics are no longer skipped by
                    // the TraineeValue != null filters in the validation code.
                    topic.TraineeValue = new TraineeValueViewModel();
                });

                GradeSheetHelper.SaveGradeSheetLocal(gs);
            });
        }
        
        private void GetObservableInfosWithSelectedObservables(GradeSheetViewModel vm)
        {
            if(vm.GradeSheetAssessmentsTopics != null && vm.GradeSheetAssessmentsTopics.Count > 0)
            {
                Boolean hasFlagError = false;
                // Only topics that have at least one selected observable are looked up in the
                // local file.
                List<GradeSheetAssessmentTopicViewModel> topics = vm.GradeSheetAssessmentsTopics.Where(o => o.SelectedObservables != null && o.SelectedObservables.Count > 0).ToList();

                if(topics != null && topics.Count > 0)
                {
                    foreach (GradeSheetAssessmentTopicViewModel topic in topics)
                    {
                        Int32 topicId = topic.Id;
                        // The topic is fetched again by id from the full list, so the first topic
                        // with that id is the one passed to the helper.
                        GradeSheetAssessmentTopicViewModel model = vm.GradeSheetAssessmentsTopics.Where(o => o.Id == topicId).FirstOrDefault();
                        Boolean hasError;

                        model = GradeSheetHelper.ReadGradeSheetInfosFromLocalFile(model, topicId, out hasError);

                        // Errors are collected over all topics so that at most one message is sent
                        // after the loop, however many reads fail.
                        if (hasError)
                        {
                            hasFlagError = true;
                        }
                    }

                    if (hasFlagError)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send("Grade sheet infos missing. Please re-open the app to get data.",
                                Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }
            }
        }
    }
}
