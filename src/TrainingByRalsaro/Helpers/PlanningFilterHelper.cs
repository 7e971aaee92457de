/*
 * Keeps planning filter choices in static properties shared across the app. One of them,
 * DisplayExtendedFilters, also picks the icon glyph for its toggle.
 */
namespace TrainingByRalsaro.Helpers
{
    public static class PlanningFilterHelper
    {
        public static bool FilterShowCancelledFlight { get; set; }
        public static bool FilterShowOnlySessionsWithMissingGradeSheet { get; set; }
        public static bool FilterShowSessionsWithValidatedGradeSheet { get; set; }
        public static bool DisplayExtendedFilters { get; set; }
        public static string TextFontAwesomeExtendedFilters
        {
            get
            {
                // The glyph is computed on each read, so bound views see the change only when they
                // read this property again.
                if (DisplayExtendedFilters) return "\uF139";
                else return "\uF13A";
            }
        }
        /// <summary>
        /// Resets all four flags to false, their default at start-up.
        /// </summary>
        public static void ClearFilter()
        {
            FilterShowCancelledFlight = false;
            FilterShowOnlySessionsWithMissingGradeSheet = false;
            FilterShowSessionsWithValidatedGradeSheet = false;
            DisplayExtendedFilters = false;
        }
    }
}
