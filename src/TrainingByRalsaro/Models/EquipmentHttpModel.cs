using System.Collections.Generic;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An equipment (aircraft or simulator) of a training centre and its aircraft types.
    /// </summary>
    public class EquipmentHttpModel : IVersionControl
    {
        public EquipmentHttpModel()
        {
            AircraftTypes = new List<AircraftTypeHttpModel>();
        }

        public string Code { get; set; }
        public List<AircraftTypeHttpModel> AircraftTypes { get; set; }
        public string AppVersion { get; set; }
    }
}
