/*
 * Sends a trainee registration to the backend and turns the reply into a success flag.
 * SaveRegistration passes the model and token to SetRegistrationTraineeAsync. That method wraps
 * the model in a request envelope, serializes it with JsonSerialize and posts it with the token in
 * a header. A reply reporting an unauthorized or expired token triggers a fresh login, after which
 * the method calls itself again with the newly stored token. Exceptions are reported to analytics,
 * and those that are not timeouts also send a message through MessagingCenter.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.TraineeRegistration;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class TraineeRegistrationHelper
    {

        public static async Task<TraineeRegistrationResult> SaveRegistration(TraineeRegistrationSaveModel registration, string token)
        {
            using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                client.Timeout = TimeSpan.FromSeconds(300);

                var registrationResult = await SetRegistrationTraineeAsync(registration, token);

                return registrationResult;
            }
        }

        private static async Task<TraineeRegistrationResult> SetRegistrationTraineeAsync(TraineeRegistrationSaveModel registrationVM, string tokenAuthent)
        {
            // IsOk starts false, so a non-success HTTP status, another response type or a failed
            // login all return false.
            var result = new TraineeRegistrationResult()
            {
                IsOk = false
            };

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    client.DefaultRequestHeaders.Add(TrainingByRalsaro.Helpers.BackendHelper.TokenAuthent, tokenAuthent);

                    // The model is wrapped in MctRequestHttpModel and serialized with
                    // Microsoft-format dates and, since useUtc is left false, default time zone
                    // handling.
                    var json = TraineeRegistrationHelper.JsonSerialize(new MctRequestHttpModel<TraineeRegistrationSaveModel>(registrationVM));

                    var response = await client.PostAsync(TrainingByRalsaro.Helpers.BackendHelper.UrlWebServiceSetRegistration,
                                          new StringContent(json, System.Text.Encoding.UTF8, "text/json"));

                    if (response.IsSuccessStatusCode)
                    {
                        //We read the information returned by the API
                        var mctResponseStringContent = await response.Content.ReadAsStringAsync();
                        // ResponseType in the reply decides the outcome. A reply that deserializes
                        // to null throws on the next line and lands in the catch.
                        var mctResponse = JsonConvert.DeserializeObject<MctResponseHttpModel<string>>(mctResponseStringContent);

                        if (mctResponse.ResponseType == Enums.MctResponseTypeEnum.Success)
                        {
                            result.IsOk = true;
                        }
                        else if (mctResponse.ResponseType == MctResponseTypeEnum.UnauthorizedAccess || mctResponse.ResponseType == MctResponseTypeEnum.TokenExpired)
                        {
                            //We detect an invalid or expired token => we're trying to log the user in again
                            var loginResult = await TrainingByRalsaro.Helpers.SubscriptionHelper.Login(null, null, isFirstTry: true);
                            if (loginResult.IsOk)
                            {
                                //We have successfully connected the user => we start again
                                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                                {
                                    tokenAuthent = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();
                                }
                                // The retry's whole result replaces the current one, and it can
                                // log in and retry again if the token is rejected again.
                                result = await SetRegistrationTraineeAsync(registrationVM, tokenAuthent);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<Helpers.IGoogleAnalyticsHelper>().TrackException(ex, false);

                // Cancellation, timeout and Android socket timeouts return IsOk true and send no
                // user message. HttpClient reports its 300-second timeout as
                // TaskCanceledException.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    //request time out, no connection
                    result.IsOk = true;
                    return result;
                }

                // Any other exception sends this text under the ApplicationMessage key and the
                // method returns IsOk false.
                MessagingCenter.Send("An error occured while trying to save registration. Please try later.", MessagingCenterKey.ApplicationMessage.ToString());
            }
            return result;
        }

        public static string JsonSerialize(object input, bool useUtc = false)
        {
            var serializer = new JsonSerializer();
            if (useUtc)
            {
                serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            }

            using (StringWriter writer = new StringWriter())
            {
                // The Microsoft date format is applied on every call, while UTC conversion applies
                // only when useUtc is true.
                serializer.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                serializer.Serialize(writer, input);
                var output = writer.ToString();
                return output;
            }
        }
    }
}
