/*
 * Sends screen views and exceptions to MainActivity.CurrentGaService for the DEV, INT, VAL and
 * PROD environments, which all make the same call. Any other environment value sends nothing.
 * Exceptions are also written through TraceHelper.InsertTraceError. TrackException swallows all of
 * its own errors, so callers in catch blocks can use it without a further guard. TrackPage reports
 * its own failures through TrackException.
 */
using System;
using TrainingByRalsaro.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(TrainingByRalsaro.Helpers.GoogleAnalyticsHelper))]
namespace TrainingByRalsaro.Helpers
{
    public class GoogleAnalyticsHelper : IGoogleAnalyticsHelper
    {
        public void TrackPage(string pageNameToTrack)
        {
            try
            {
                switch (BackendHelper.ApplicationEnvironment)
                {
                    case Enums.ApplicationEnvironment.DEV:
                        // Screen names are sent with the prefix "Ecran : ", so "Home" is tracked
                        // as "Ecran : Home".
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                    case Enums.ApplicationEnvironment.INT:
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                    case Enums.ApplicationEnvironment.VAL:
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                    case Enums.ApplicationEnvironment.PROD:
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                }
            }
            catch (Exception ex)
            {
                TrackException(ex, false);
            }
        }

        public void TrackException(Exception exceptionMessageToTrack, bool isFatalException)
        {
            try
            {
                switch (BackendHelper.ApplicationEnvironment)
                {
                    case Enums.ApplicationEnvironment.DEV:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.INT:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.VAL:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.PROD:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                }

                // This is in the same try as the analytics call, so if that call throws, the trace
                // is not written.
                TraceHelper.InsertTraceError(exceptionMessageToTrack);

            }
            catch
            {

            }
        }
    }
}
