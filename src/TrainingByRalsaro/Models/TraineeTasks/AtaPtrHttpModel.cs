/*
 * PTR counterpart of the assessment group, with a code, a name and an AtaOrder over a list of
 * TaskPtrHttpModel entries.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.Models.TraineeTasks
{
    public class AtaPtrHttpModel : IVersionControl
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int AtaOrder { get; set; }
        public List<TaskPtrHttpModel> Tasks { get; set; }
        public string AppVersion { get; set; }
    }
}
