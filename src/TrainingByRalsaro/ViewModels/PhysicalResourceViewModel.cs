/*
 * Dropdown entry for a physical resource, adding a resource type code and a nullable
 * SingleMultiEngine flag to DropDownViewModel.
 */
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.ViewModels
{
    public class PhysicalResourceViewModel : DropDownViewModel
    {

        public string ResourceTypeCode { get; set; }
        public bool? SingleMultiEngine { get; set; }



    }
}
