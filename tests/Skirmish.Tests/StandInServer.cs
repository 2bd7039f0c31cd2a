using System.Net;
using System.Net.Sockets;

namespace Skirmish.Tests;

/// <summary>
/// Starts the stand-in game server in this process on 127.0.0.1 and a free port, one per test, and
/// returns its URL once it answers.
/// </summary>
internal static class StandInServer
{
    public static async Task<string> StartAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var entryPoint = typeof(SkirmishServer.GameStore).Assembly.EntryPoint!;
        _ = Task.Run(() => entryPoint.Invoke(null, [new[] { "--urls", url, "--Logging:LogLevel:Default=Warning" }]));

        using var http = new HttpClient();
        for (var attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                (await http.GetAsync(url + "/api/sessions")).EnsureSuccessStatusCode();
                return url;
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }
        throw new TimeoutException("The stand-in server did not start.");
    }
}
