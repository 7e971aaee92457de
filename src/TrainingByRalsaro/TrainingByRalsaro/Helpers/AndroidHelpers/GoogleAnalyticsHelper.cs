using System;
using TrainingByRalsaro.Droid;
using Xamarin.Forms;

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
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                    case Enums.ApplicationEnvironment.QUA:
                        MainActivity.CurrentGaService.TrackScreen(string.Format("Ecran : {0}", pageNameToTrack));
                        break;
                    case Enums.ApplicationEnvironment.UAT:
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
                    case Enums.ApplicationEnvironment.LOCAL:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.DEV:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.QUA:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.UAT:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                    case Enums.ApplicationEnvironment.PROD:
                        MainActivity.CurrentGaService.TrackAppException(exceptionMessageToTrack, isFatalException);
                        break;
                }

                TraceHelper.InsertTraceError(exceptionMessageToTrack);

            }
            catch
            {

            }
        }
    }
}
