/*
 * Posts a JSON string to a URL through a native message handler, with a 300-second timeout and the
 * stored authentication token sent as a header.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TrainingByRalsaro.Models;
using Xamarin.Forms;
namespace TrainingByRalsaro.Helpers
{
    public static class RequestHelper
    {
        public async static Task<HttpResponseMessage> PostAsync(string url, string json)
        {
            using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                client.Timeout = TimeSpan.FromSeconds(300);

                var tokenAuthent = "";
                if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.Token.ToString()))
                {
                    tokenAuthent = Application.Current.Properties[Enums.ApplicationProperties.Token.ToString()].ToString();
                }
                // When no token is stored, the header is still added, with an empty value.
                client.DefaultRequestHeaders.Add(BackendHelper.TokenAuthent, tokenAuthent);

                return await client.PostAsync(url, new StringContent(json, System.Text.Encoding.UTF8, "text/json"));
            }
        }
    }
}
