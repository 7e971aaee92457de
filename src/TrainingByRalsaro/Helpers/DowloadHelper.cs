/*
 * Fetches a picture from a URL and deserializes the JSON body into an API response, only when the
 * device has an active subscription. The stored auth token is sent as a request header. Any
 * failure is reported to analytics and rethrown wrapped in a new Exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TrainingByRalsaro.Communication;
using TrainingByRalsaro.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class DowloadHelper
    {

        public static async Task<MctApiResponse<byte[], int>> DownloadPicture(string url, CancellationToken ct)
        {
            try
            {
                // Without a subscription no request is made and null is returned, so callers must
                // handle null as well as a result.
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions()) return null;

                HttpClient client = new HttpClient();
                string token = "";
                // With no stored token, the header is still added, with an empty value.
                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                {
                    token = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();
                }
                client.DefaultRequestHeaders.Add(BackendHelper.TokenAuthent, token);

                HttpResponseMessage response = await client.GetAsync(url, ct);

                // A non-success status throws here and goes through the catch below.
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();

                MctApiResponse<byte[], int> result = JsonConvert.DeserializeObject<MctApiResponse<byte[], int>>(json);

                return result;
            }
            catch (Exception ex)
            {
                // Cancellation through ct also lands here, so callers receive a plain Exception
                // rather than an OperationCanceledException.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                //Remonte l'exception
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
