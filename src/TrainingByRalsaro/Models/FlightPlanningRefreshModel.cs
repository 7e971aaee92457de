/*
 * Small payload and result types. The first is a flight id with a saved-in-database flag, a
 * subclass adds a physical resource code, and the PIN-reset result holds only a success flag.
 */
namespace TrainingByRalsaro.Models
{
    public class FlightPlanningRefreshModel
    {
        public int FlightId { get; set; }
        public bool SavedInDatabase { get; set; }
    }

    public class PhysicalResourcePlanningRefreshModel : FlightPlanningRefreshModel
    {
        public string PhysicalResourceCode { get; set; }
    }
    public class ResetPINResult
    {
        public ResetPINResult()
        {
        }

        public bool Success { get; set; }
        
    }
}
