/*
 * Tablet header view with a trainee picker and a grade sheet type picker, both working against a
 * GradeSheetPageViewModel read from the BindingContext of Content. A RefreshGradeSheetHeader
 * message re-runs GradeSheetTypeManagement, which can disable the type picker but never re-enables
 * it. A new trainee pick is handled on the main thread: it refreshes the topic display, selects
 * the type that matches the current grade sheet, and shows its history and comment popup.
 */
using System;
using System.Linq;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradeSheetHeader : ContentView
    {
        /// <summary>
        /// Last trainee index handled; starting at -1 lets the first real selection through, and
        /// repeated events with the same index are ignored.
        /// </summary>
        private int previousTraineeSelectedIndex = -1;
        private int previousGradeSheetTypeSelectedIndex = -1;
        public GradeSheetHeader()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP)
            {
                pickerTrainee.Title = "";
                pickerTrainee.FontSize = 14;

                pickerGradeSheetType.Title = "";
                pickerGradeSheetType.FontSize = 14;
                pickerGradeSheetType.WidthRequest = 160;
            }

            // Dropping any earlier subscription for this instance first keeps one handler per
            // message.
            MessagingCenter.Unsubscribe<GradeSheetPageViewModel>(this, MessagingCenterKey.RefreshGradeSheetHeader.ToString());
            MessagingCenter.Subscribe<GradeSheetPageViewModel>(this, MessagingCenterKey.RefreshGradeSheetHeader.ToString(), (vm) =>
            {
                // The view model sent with the message is ignored; the one bound to Content is
                // used instead.
                GradeSheetTypeManagement((GradeSheetPageViewModel)Content.BindingContext);
            });
        }

        /// <summary>
        /// Disables the type picker when there is no view model, exactly one type, or no grade
        /// sheets; in any other case IsEnabled is left unchanged.
        /// </summary>
        private void GradeSheetTypeManagement(GradeSheetPageViewModel vm)
        {
            if (vm == null)
            {
                pickerGradeSheetType.IsEnabled = false;
                return;
            }

            if (vm.GradeSheetTypes != null && vm.GradeSheetTypes.Count == 1)
            {
                pickerGradeSheetType.IsEnabled = false;
                return;
            }

            if (vm.GradeSheets == null)
            {
                pickerGradeSheetType.IsEnabled = false;
                return;
            }
        }

        private void PickerTraineeSelectedIndexChanged(object sender, EventArgs args)
        {
            try
            {
                var picker = (Picker)sender;
                var selectedIndex = picker.SelectedIndex;

                // An index of -1 means the selection was cleared, so nothing is done.
                if (selectedIndex != -1 && previousTraineeSelectedIndex != selectedIndex)
                {
                    previousTraineeSelectedIndex = selectedIndex;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      try
                      {
                        var vm = (GradeSheetPageViewModel)Content.BindingContext;

                        // The index is already recorded, so with a single trainee the picker stays
                        // disabled and the later steps are skipped.
                        if (vm.Trainees != null && vm.Trainees.Count == 1)
                        {
                            pickerTrainee.IsEnabled = false;
                            return;
                        }

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            picker.Unfocus();
                        }

                        GradeSheetHelper.InitDisplayGradeSheetAssessmentsTopics(vm);

                        var currentGradeSheet = vm.CurrentGradeSheet;

                        // A type matches only if both Id and Version match; when none does, the
                        // selection becomes null.
                        vm.SelectedGradeSheetType = vm.GradeSheetTypes.Where(o => o.Id == currentGradeSheet.GradeSheetTypeId && o.Version == currentGradeSheet.Version)?.FirstOrDefault();

                        GradeSheetHelper.DisplayHistoSessionInNotationPage(currentGradeSheet);
                        GradeSheetHelper.DisplayPopupCommentOnSelectedTrainee(vm);
                      }
                      catch (Exception ex)
                      {
                        // This action runs later, so the outer catch cannot see its exceptions;
                        // they are handled here.
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                        MessagingCenter.Send(Constants.GLOBAL_ERROR, MessagingCenterKey.ApplicationMessage.ToString());
                      }
                    });
                }
            }
            catch (Exception ex)
            {
                // This catch covers only failures before the deferral, such as a sender that is
                // not a Picker.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("An error occured, please contact support.", MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
        }
    }
}
