/*
 * Binds a grade sheet view model to the page's content, then broadcasts a header-refresh message
 * with that view model as sender.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Services;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Rg.Plugins.Popup.Extensions;

namespace TrainingByRalsaro.Views.Tablet
{
    public partial class GradeSheetPage : BaseContentPage
    {     
        
        /// <summary>
        /// Chains to the parameterless constructor first, which must set Content before
        /// SetViewModel reads it.
        /// </summary>
        public GradeSheetPage(GradeSheetPageViewModel vm)
            : this()
        {                                                

            SetViewModel(vm);
        }        

        private void SetViewModel(GradeSheetPageViewModel vm)
        {
            this.Content.BindingContext = vm;
                        
            // Sent after binding, so subscribers already see the bound view model.
            MessagingCenter.Send(vm, Enums.MessagingCenterKey.RefreshGradeSheetHeader.ToString());            
        }
    }
}
