/*
 * Pairs a site id with an integer version number and an AppVersion.
 */
namespace TrainingByRalsaro.Models
{
    public class SiteVersionHttpModel : IVersionControl
    {
        public string SiteId { get; set; }
        public int VersionNumber { get; set; }
        public string AppVersion { get; set; }
    }
}
