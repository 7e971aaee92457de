/*
 * Groups course task view models under a code. Courses starts as an empty list, so callers can add
 * to it without null checks.
 */
using System.Collections.Generic;

namespace TrainingByRalsaro.ViewModels
{
    public class TCTaskViewModel
    {
        public string Code { get; set; }
        public List<CourseTaskViewModel> Courses { get; set; }

        public TCTaskViewModel()
        {
            Courses = new List<CourseTaskViewModel>();
        }
    }
}
