/*
 * Plain data holder pairing a numeric type with a display title and font name.
 */
namespace TrainingByRalsaro.ViewModels
{
    public class SynchronizationViewModel
    {
        public int Type { get; set; }
        public string Title { get; set; }
        public string FontName { get; set; }
    }
}
