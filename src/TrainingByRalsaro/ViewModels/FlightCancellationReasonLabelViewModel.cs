/*
 * Gives flight cancellation reason entries their own type over DropDownViewModel, adding no
 * members.
 */
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Common;

namespace TrainingByRalsaro.ViewModels
{
    public class FlightCancellationReasonLabelViewModel : DropDownViewModel
    {
        public FlightCancellationReasonLabelViewModel()
        {
        }


    }

}
