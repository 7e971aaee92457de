/*
 * PTR counterpart of the assessment phase; its constructor likewise starts Atas as an empty list,
 * ready for groups to be added.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class PhasePtrHttpModel : IVersionControl
    {
        public PhasePtrHttpModel()
        {
            Atas = new List<AtaPtrHttpModel>();
        }
        public List<AtaPtrHttpModel> Atas { get; set; }
        public string Code { get; set; }
        public string AppVersion { get; set; }
    }
}
