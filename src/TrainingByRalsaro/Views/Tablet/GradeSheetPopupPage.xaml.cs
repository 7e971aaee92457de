/*
 * Shows a popup for finishing a grade sheet, working on the GradeSheetPageViewModel passed to it.
 * When it opens, it clears the two confirm flags and, if any assessment topic is not version 1,
 * builds a list of selected observable behaviors in code. One button saves the sheet as it stands,
 * and the other first marks it validated and sets the pass or extra-training outcome. Both then
 * call GradeSheetHelper.SaveGradeSheet and pop the popup. Text-change handlers keep character
 * counts on the view model, and the _userTapped flag stops a handler from running again while a
 * save is awaited.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.ViewModels;
using Rg.Plugins.Popup.Services;
using System.Linq;
using TrainingByRalsaro.Helpers;

namespace TrainingByRalsaro.Views.Tablet
{
    // See documentation for Rg.Plugins.Popup : https://github.com/rotorgames/Rg.Plugins.Popup 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetPopupPage : PopupPage
    {
        /// <summary>
        /// Re-entry guard shared by both save handlers and the extra-training handler. It is set
        /// before a save is awaited and cleared afterwards, so a second tap during the await
        /// returns at once.
        /// </summary>
        private bool _userTapped = false;

        public GradeSheetPopupPage(GradeSheetPageViewModel vm)
        {
            InitializeComponent();
            // The view model goes on Content rather than on the page. Every handler reads it back
            // by casting Content.BindingContext, so it must stay a GradeSheetPageViewModel.
            Content.BindingContext = vm;
            // Tapping the background does not close the popup, so it is left only through cancel
            // or one of the save buttons.
            CloseWhenBackgroundIsClicked = false;
            HasKeyboardOffset = false;
            HasSystemPadding = false;

            // Both confirm flags are cleared each time the popup is built on this view model.
            vm.ConfirmReporting = false;
            vm.ConfirmRequireManoeuvre = false;

            if (vm.CurrentGradeSheet.GradeSheetAssessmentsTopics != null)
            {
                // The behavior list is built only when at least one topic is not version 1. A null
                // topic list skips this step entirely.
                if (vm.CurrentGradeSheet.GradeSheetAssessmentsTopics.Any(o => !o.IsVersion1))
                {
                    DisplayObservableBehaviors(vm.CurrentGradeSheet);
                }
            }
        }

        /// <summary>
        /// Pops the popup without calling SaveGradeSheet.
        /// </summary>
        public void OnCancelButtonClicked(object sender, EventArgs e)
        {
            ReturnToGradeSheetMainPage();
        }

        /// <summary>
        /// Saves without setting Validate, ValidationDate or any outcome flag. IsBusy is true only
        /// while the save is awaited.
        /// </summary>
        public async void SaveWithoutValidation_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
            { return; }

            _userTapped = true;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)this.Content.BindingContext;
            pageVM.IsBusy = true;
            GradeSheetViewModel gradeSheetViewModel = pageVM.CurrentGradeSheet;

            await GradeSheetHelper.SaveGradeSheet(gradeSheetViewModel);

            pageVM.IsBusy = false;

            ReturnToGradeSheetMainPage();

            // The guard is cleared once the pop has been started. ReturnToGradeSheetMainPage is
            // async void, so the pop may still be running at this point.
            _userTapped = false;

        }


        public async void OnValidateButtonClicked(object sender, EventArgs e)
        {
            if (_userTapped)
            { return; }

            string comment = GradeSheetComment.Text;

            // For a blank or whitespace comment, the border turns red and the method returns
            // before the guard is set, so the user can type a comment and tap again. The border
            // colour is not reset on a later valid tap.
            if (string.IsNullOrWhiteSpace(comment))
            {
                GradeSheetCommentFrame.BorderColor = Color.Red;
                return;
            }

            _userTapped = true;

            GradeSheetPageViewModel pageVM = (GradeSheetPageViewModel)this.Content.BindingContext;
            GradeSheetViewModel gradeSheetViewModel = pageVM.CurrentGradeSheet;
            pageVM.IsBusy = true;

            // Marks the sheet validated and clears SaveWithoutValidation. The date is stored as a
            // local-time string in the current culture's format.
            gradeSheetViewModel.Validate = true;
            gradeSheetViewModel.SaveWithoutValidation = false;
            gradeSheetViewModel.ValidationDate = DateTime.Now.ToString();

            // On training sheets the checkbox can only set NeedExtraTraining to true, and an
            // unchecked box leaves the earlier value in place. On other sheets IsPassed is always
            // the inverse of DisplayCheckSessionFailed.
            if (gradeSheetViewModel.GradeSheetType.IsGradeSheetTraining)
            {
                if (NeedExtraTrainingCheckbox.IsChecked)
                {
                    gradeSheetViewModel.NeedExtraTraining = true;
                }
            }
            else
            {
                if (gradeSheetViewModel.DisplayCheckSessionFailed)
                {
                    gradeSheetViewModel.IsPassed = false;
                }
                else
                {
                    gradeSheetViewModel.IsPassed = true;
                }    
            }

            await GradeSheetHelper.SaveGradeSheet(gradeSheetViewModel);

            pageVM.IsBusy = false;

            ReturnToGradeSheetMainPage();

            _userTapped = false;

        }

        private void ResetConfirm(GradeSheetViewModel gradeSheetViewModel)
        {
        }

        /// <summary>
        /// Async void, so callers cannot await the pop and continue while it runs.
        /// </summary>
        private async void ReturnToGradeSheetMainPage()
        {
            await PopupNavigation.Instance.PopAsync();
        }


        /// <summary>
        /// Hides the warning, then shows it again only when EditableNeedExtraTraining is false. It
        /// runs synchronously, so here the guard only makes it return early while a save is in
        /// progress.
        /// </summary>
        private void DisplayNeedExtraTrainingWarningMessage(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }
            NeedExtraTrainingMessage.IsVisible = false;
            _userTapped = true;

            var vm = (GradeSheetPageViewModel)this.Content.BindingContext;
            if (!vm.CurrentGradeSheet.EditableNeedExtraTraining)
            {
                NeedExtraTrainingMessage.IsVisible = true;
            }
            _userTapped = false;
        }

        /// <summary>
        /// The count is stored as a string on the view model; null or empty text gives "0".
        /// </summary>
        private void Comment_TextChanged(object sender, TextChangedEventArgs e)
        {
            GradeSheetPageViewModel vm = (GradeSheetPageViewModel)this.Content.BindingContext;
            string gs = e.NewTextValue;
            var length = CountNumberOfCharacters(gs);
            vm.CommentCharacterCount = length.ToString();
        }

        private void MissingExercise_TextChanged(object sender, TextChangedEventArgs e)
        {
            GradeSheetPageViewModel vm = (GradeSheetPageViewModel)this.Content.BindingContext;
            string missingExercise = e.NewTextValue;
            var length = CountNumberOfCharacters(missingExercise);
            vm.MissingExerciseCharacterCount = length.ToString();
        }

        /// <summary>
        /// Counts UTF-16 code units, which gives the same result as text.Length. For example, "abc"
        /// gives 3, and a character outside the basic plane counts as 2.
        /// </summary>
        private int CountNumberOfCharacters(string text)
        {
            int count = 0;
            if (!string.IsNullOrEmpty(text))
            {
                foreach (char c in text)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Appends views to ObservableBehaviorsText: one title, then a block for each topic with
        /// selections. Each block has the topic name above rows of code and behavior name. It is
        /// called only from the constructor, and a second call would append the same views again.
        /// </summary>
        private void DisplayObservableBehaviors(GradeSheetViewModel vm)
        {
            var assessmentsTopics = vm.GradeSheetAssessmentsTopics;
            if (assessmentsTopics != null && assessmentsTopics.Count > 0)
            {
                // The title is added once, and only if at least one topic has a non-empty
                // selection.
                if (assessmentsTopics.Any(o => o.SelectedObservables != null && o.SelectedObservables.Count > 0))
                {
                    var titleLabel = new Label
                    {
                        Text = "Missing Required Observable Behaviors",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        TextColor = Color.Black,
                        FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                    };
                    ObservableBehaviorsText.Children.Add(titleLabel);
                }

                foreach (var assessmentTopic in assessmentsTopics)
                {
                    List<int> selectedObservables = assessmentTopic.SelectedObservables;
                    // Topics with no selection get no block. A topic with selections but no
                    // behaviors still shows its name, with no rows.
                    if (selectedObservables != null && selectedObservables.Count > 0)
                    {
                        var observableBehavioursToDisplay = new List<ObservableBehaviorInfoViewModel>();
                        var observableBehaviors = assessmentTopic.ObservableBehaviors;
                        if (observableBehaviors != null && observableBehaviors.Count > 0)
                        {
                            // Keeps behaviors whose Id appears in the selection, in
                            // ObservableBehaviors order. Selected ids that match no behavior are
                            // ignored. For example, selected [3, 7] with behavior ids 1, 3, 5
                            // shows only id 3.
                            observableBehavioursToDisplay = observableBehaviors.Where(o => selectedObservables.Contains(o.Id)).ToList();
                        }

                        var assessmentOblStackLayout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Orientation = StackOrientation.Vertical
                        };

                        var assessmentLabel = new Label
                        {
                            Text = assessmentTopic.Name,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.Black,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                        };

                        var observableBehavioursStackLayout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Orientation = StackOrientation.Vertical
                        };

                        foreach (var observableBehavior in observableBehavioursToDisplay)
                        {
                            var stackLayout = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Orientation = StackOrientation.Horizontal
                            };

                            // The code column has a fixed width of 100, so behavior names line up
                            // across rows.
                            var codeLabel = new Label
                            {
                                Text = observableBehavior.Code,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                TextColor = Color.Black,
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                                WidthRequest = 100,
                                Margin = new Thickness(0, 0, 10, 0)
                            };
                            stackLayout.Children.Add(codeLabel);

                            var behaviorLabel = new Label
                            {
                                Text = observableBehavior.Name,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                TextColor = Color.Black,
                                FontSize = 16,
                                WidthRequest = 600
                            };
                            stackLayout.Children.Add(behaviorLabel);

                            observableBehavioursStackLayout.Children.Add(stackLayout);
                        }

                        assessmentOblStackLayout.Children.Add(assessmentLabel);
                        assessmentOblStackLayout.Children.Add(observableBehavioursStackLayout);
                        // The topic name is added before the rows, so it appears above them.
                        ObservableBehaviorsText.Children.Add(assessmentOblStackLayout);

                    }

                }
            }
        }
    }
}
