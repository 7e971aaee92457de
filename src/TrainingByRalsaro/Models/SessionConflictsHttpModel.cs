/*
 * Lists conflict messages for one session at a training center. The constructor creates Conflicts
 * as an empty list, so messages can be appended directly.
 */
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    public class SessionConflictsHttpModel : IVersionControl
    {
        public SessionConflictsHttpModel()
        {
            Conflicts = new List<string>();
        }

        public int SessionId { get; set; }
        public string TcCode { get; set; }
        public List<string> Conflicts { get; set; }
        public string AppVersion { get; set; }
    }
}
