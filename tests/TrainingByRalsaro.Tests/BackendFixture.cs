/*
 * Starts a backend server inside the test process on a free loopback port, after giving HOME a new
 * folder with a Documents subfolder. The URL is stored and exported for device runs. DisposeAsync
 * stops the server but keeps the home folder, which DeviceRun.DeleteHomes removes later.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;

namespace TrainingByRalsaro.Tests
{
    /// <summary>
    /// Starts the backend stand-in on 127.0.0.1 from its sample data, and gives the app a home folder of its own.
    /// </summary>
    public sealed class BackendFixture : IAsyncDisposable
    {
        private readonly WebApplication server;

        public BackendFixture()
        {
            Home = DeviceRun.NewHome();
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);

            // Port 0 lets the system pick a free port. Stopping the listener at once frees that
            // port for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            server = BackendServer.Build(new[] { "--urls", BaseUrl, "--data", Path.Combine(AppContext.BaseDirectory, "sample.json") });
            server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("RALSARO_BACKEND_URL", BaseUrl);
        }

        public string BaseUrl { get; }

        public string Home { get; }

        public async ValueTask DisposeAsync()
        {
            await server.StopAsync();
            await server.DisposeAsync();
        }
    }
}
