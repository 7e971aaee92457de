using System.Collections.Generic;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// The synchronisation hub: what can be synchronised (grade sheets, flight hour records).
    /// </summary>
    public class PageSynchronizationViewModel : PageBaseViewModel
    {
        /// <summary>
        /// Gets or sets the available synchronisations.
        /// </summary>
        public List<SynchronizationViewModel> AvailableSynchronization { get; set; }
    }
}
