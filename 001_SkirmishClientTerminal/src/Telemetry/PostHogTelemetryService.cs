using System.Net.Http.Json;
using Skirmish.Client.Shared.Telemetry;

namespace Skirmish.Client.Terminal.Telemetry;

/// <summary>
/// Buffers events and POSTs them as one batch to Host + "/batch/" when BatchSize events wait, every
/// FlushIntervalSeconds, on Flush and on Dispose. A failed send drops its batch and never throws
/// into the game.
/// </summary>
public sealed class PostHogTelemetryService : ITelemetryService
{
    private readonly TelemetryConfig _config;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private readonly List<Dictionary<string, object?>> _buffer = new();
    private readonly object _bufferLock = new();
    private readonly object _sendLock = new();
    private readonly Timer _timer;
    private Dictionary<string, object?> _superProperties = new();
    private string? _sessionId;
    private string _distinctId = "";

    public PostHogTelemetryService(TelemetryConfig config)
    {
        _config = config;
        var interval = TimeSpan.FromSeconds(Math.Max(1, config.FlushIntervalSeconds));
        _timer = new Timer(_ => Flush(), null, interval, interval);
    }

    public void Identify(string distinctId, string displayName)
    {
        _distinctId = distinctId;
        Track("$identify", new() { ["$set"] = new Dictionary<string, object?> { ["name"] = displayName } });
    }

    public void SetSessionContext(string? sessionId) => _sessionId = sessionId;

    public void SetSuperProperties(Dictionary<string, object?> properties) => _superProperties = new(properties);

    public void Track(string eventName, Dictionary<string, object?>? properties = null)
    {
        var eventProperties = TelemetryServiceFactory.EventProperties(_superProperties, _sessionId, properties);
        eventProperties["distinct_id"] = _distinctId;
        bool full;
        lock (_bufferLock)
        {
            _buffer.Add(new Dictionary<string, object?>
            {
                ["event"] = eventName,
                ["properties"] = eventProperties,
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
            });
            full = _buffer.Count >= _config.BatchSize;
        }
        // A full buffer is sent off the caller's thread, so the game does not wait on the network.
        if (full) _ = Task.Run(Flush);
    }

    public void Flush()
    {
        // Sends one at a time, so batches arrive in the order their events were tracked.
        lock (_sendLock)
        {
            List<Dictionary<string, object?>> batch;
            lock (_bufferLock)
            {
                if (_buffer.Count == 0) return;
                batch = new(_buffer);
                _buffer.Clear();
            }

            try
            {
                var body = JsonContent.Create(new Dictionary<string, object?> { ["api_key"] = _config.ApiKey, ["batch"] = batch });
                _http.PostAsync(_config.Host.TrimEnd('/') + "/batch/", body).GetAwaiter().GetResult().Dispose();
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { }
        }
    }

    public void Dispose()
    {
        _timer.Dispose();
        Flush();
        _http.Dispose();
    }
}
