using System;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Tracking of pages and exceptions (platform implementation: GoogleAnalyticsHelper).
    /// </summary>
    public interface IGoogleAnalyticsHelper
    {
        /// <summary>
        /// Tracks the display of a page.
        /// </summary>
        void TrackPage(string pageNameToTrack);

        /// <summary>
        /// Tracks an exception (and keeps it in the TraceError file).
        /// </summary>
        void TrackException(Exception exceptionMessageToTrack, bool isFatalException = false);
    }
}
