/*
 * Holds the state of a dropdown popup that shows either physical resources or flight cancellation
 * reasons, as chosen by DropDownItemName; both Display flags and TitleText are derived from that
 * one value, so at most one flag is true.
 */
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Common;

namespace TrainingByRalsaro.ViewModels
{
    public class DropDownPopupPageViewModel : PageBaseViewModel
    {
        public DropDownPopupPageViewModel()
        {
        }
        public int FlightId { get; set; }
        public string PhysicalResourceCode { get; set; }
        public Constants.DropDownItemName DropDownItemName { get; set; }

        public List<PhysicalResourceViewModel> PhysicalResources { get; set; }
        public List<FlightCancellationReasonLabelViewModel> FlightCancellationReasonLabels { get; set; }

        public bool DisplayPhysicalResources
        {
            get
            {
                return DropDownItemName == Constants.DropDownItemName.FlightPhysicalResource;
            }
        }

        public bool DisplayFlightCancellationReasons
        {
            get
            {
                return DropDownItemName == Constants.DropDownItemName.FlightCancellationReason;
            }
        }

        /// <summary>
        /// Gives "Equipments" or "Cancellation Reasons" for the two supported kinds and null for
        /// any other value. None of these derived properties raises change notifications, so
        /// DropDownItemName has to be set before the view reads them.
        /// </summary>
        public string TitleText
        {
            get
            {
                if(DisplayPhysicalResources)
                {
                    return "Equipments";
                }
                else if(DisplayFlightCancellationReasons)
                {
                    return "Cancellation Reasons";
                }
                else
                {
                    return null;
                }
            }
        }
    }

}
