/*
 * A popup page shows one assessment topic from a view model passed to the constructor and edits
 * its observable-behavior selection. For version-1 topics it builds a label for each performance
 * indicator and its detail lines, and lets a background tap close the popup. Two buttons switch
 * views by flipping the view model's performance-indicator flag. Cancel clears every row's
 * selection and closes; validate stores the selected ids and the count text, and marks the trainee
 * value as draft when the id set changed.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class GradeSheetInfoPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public GradeSheetInfoPage(GradeSheetAssessmentTopicViewModel vm)
		{
			InitializeComponent();
			// The view model is bound to Content rather than the page, so every handler below
			// reads it back from Content.BindingContext.
			Content.BindingContext = vm;
			if (vm.IsVersion1)
			{
				CloseWhenBackgroundIsClicked = true;
				DisplayPerformanceIndicator(vm);
			}
			else
			{
				CloseWhenBackgroundIsClicked = false;
			}
		}

		private void DisplayPerformanceIndicator(GradeSheetAssessmentTopicViewModel vm)
		{
			List<PerformanceIndicatorViewModel> PIList = vm.PerformanceIndicators;
			foreach (var PerformanceIndicators in PIList)
			{
				var PIText = new Label
				{
					Text = PerformanceIndicators.DescriptionFormatted,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Black,
					FontSize = 16
				};
				// Each detail label is added right after its indicator label, so the details
				// appear under their parent in list order.
				PerformanceIndicatorText.Children.Add(PIText);
				if (PerformanceIndicators.IsExistDescriptionDetail)
				{
					foreach (var PIDescriptionDetail in PerformanceIndicators.PIS)
					{
						var PIDescriptionDetailText = new Label
						{
							Text = PIDescriptionDetail.DescriptionDetailFormatted,
							HorizontalOptions = LayoutOptions.StartAndExpand,
							TextColor = Color.Black,
							FontSize = 15
						};
						PerformanceIndicatorText.Children.Add(PIDescriptionDetailText);
					}
				}
			}
		}

		private void WordPictureButtonClicked(System.Object sender, EventArgs args)
		{
			GradeSheetAssessmentTopicViewModel vm = (GradeSheetAssessmentTopicViewModel)this.Content.BindingContext;
			vm.IsPerformanceIndicatorActive = false;
		}
		private void PerformanceIndicatorButtonClicked(System.Object sender, EventArgs args)
		{
			GradeSheetAssessmentTopicViewModel vm = (GradeSheetAssessmentTopicViewModel)this.Content.BindingContext;
			vm.IsPerformanceIndicatorActive = true;
		}

		void Observable_Selected(Object s, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
				return;
			(s as ListView).SelectedItem = null;
			var observable = (e.SelectedItem as ObservableBehaviorInfoViewModel);
			GradeSheetAssessmentTopicViewModel vm = (GradeSheetAssessmentTopicViewModel)this.Content.BindingContext;
			// A row that cannot be edited is not toggled, but the mandatory check still runs.
			if (!observable.IsNotEditable)
			{
				GradeSheetHelper.SelectObservable(observable, vm);
			}
			if (vm.IsObservableMandatory)
			{
				GradeSheetHelper.ActivateValidateButtonOnObservableSelect(vm);
			}
		}

		public async void CancelButton_Clicked(object sender, EventArgs e)
		{
			GradeSheetAssessmentTopicViewModel vm = (GradeSheetAssessmentTopicViewModel)this.Content.BindingContext;
			// Only the rows' IsSelected flags are reset. SelectedObservables still holds the ids
			// from the last validation.
			vm.ObservableBehaviors.ForEach(o => o.IsSelected = false);
			await PopupNavigation.Instance.PopAsync();
		}
		public async void ValidateButton_Clicked(object sender, EventArgs e)
		{
			GradeSheetAssessmentTopicViewModel vm = (GradeSheetAssessmentTopicViewModel)this.Content.BindingContext;

			List<int> OriginalSelectedObsevable = new List<int>();
			List<int> ModifiedSelectedObservable = new List<int>();

			if (vm.SelectedObservables != null)
			{
				// This keeps the previous list, because the property is given a new list below.
				OriginalSelectedObsevable = vm.SelectedObservables;
			}

			// With no row selected, the stored value becomes an empty list rather than null.
			vm.SelectedObservables = new List<int>();

			var SelectedObservables = vm.ObservableBehaviors.Where(o => o.IsSelected).ToList();

			int iObservableCount = SelectedObservables.Count();
			if (iObservableCount > 0)
				vm.ObservableCountStr = iObservableCount.ToString();
			else
				vm.ObservableCountStr = string.Empty;
			if (SelectedObservables != null && SelectedObservables.Count > 0)
			{
				vm.SelectedObservables = SelectedObservables.Select(o => o.Id).ToList();
			}

			ModifiedSelectedObservable = vm.SelectedObservables;

			// Set differences in both directions: original {1,2} and new {2,3} give {1} and {3},
			// so the save status becomes Draft. {2,1} against {1,2} gives no change.
			List<int> IsNotInModif = OriginalSelectedObsevable.Except(ModifiedSelectedObservable).ToList();
			List<int> IsNotInOriginalSelection = ModifiedSelectedObservable.Except(OriginalSelectedObsevable).ToList();

			if (IsNotInModif.Count > 0 || IsNotInOriginalSelection.Count > 0)
			{
				vm.TraineeValue.SaveStatus = GradeSheetSaveStatus.Draft;
			}

			await PopupNavigation.Instance.PopAsync();
		}
	}
}
