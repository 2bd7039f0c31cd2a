using System.Text.Json;
using Skirmish.Client.Shared.Telemetry;

namespace Skirmish.Client.Terminal.Telemetry;

/// <summary>
/// Appends one JSON line per event to a file, relative to the working directory.
/// </summary>
public sealed class LocalFileTelemetryService : ITelemetryService
{
    private readonly string _path;
    private readonly object _lock = new();
    private Dictionary<string, object?> _superProperties = new();
    private string? _sessionId;
    private string _distinctId = "";

    public LocalFileTelemetryService(string path)
    {
        _path = Path.GetFullPath(path);
    }

    public void Identify(string distinctId, string displayName) => _distinctId = distinctId;

    public void SetSessionContext(string? sessionId) => _sessionId = sessionId;

    public void SetSuperProperties(Dictionary<string, object?> properties) => _superProperties = new(properties);

    public void Track(string eventName, Dictionary<string, object?>? properties = null)
    {
        var line = JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["event"] = eventName,
            ["distinct_id"] = _distinctId,
            ["timestamp"] = DateTime.UtcNow.ToString("o"),
            ["properties"] = TelemetryServiceFactory.EventProperties(_superProperties, _sessionId, properties),
        });
        // A file that cannot be written loses the event rather than stopping the game.
        try
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.AppendAllText(_path, line + "\n");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>Every event is written at once, so there is nothing to flush.</summary>
    public void Flush() { }

    public void Dispose() { }
}
