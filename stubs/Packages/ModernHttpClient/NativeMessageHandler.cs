// Stand-in for ModernHttpClient: the platform's native HTTP handler. Here .NET's own handler; a socket time-out is
// reported as the native stack reports it (Java.Net.SocketTimeoutException), which the app's helpers catch to retry.
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                throw new Java.Net.SocketTimeoutException(ex.Message, ex);
            }
        }
    }
}
