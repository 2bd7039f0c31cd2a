using System.Text.Json;
using Skirmish.Client.Shared.Telemetry;

namespace Skirmish.Client.Terminal.Telemetry;

/// <summary>
/// Picks the telemetry service that logs/client_config.json under the base directory asks for. A
/// missing or unreadable file, an unknown mode or "posthog" without an API key all give the null
/// service, so telemetry never stops the game.
/// </summary>
public static class TelemetryServiceFactory
{
    public static ITelemetryService Create(string baseDirectory)
    {
        var config = LoadConfig(Path.Combine(baseDirectory, "logs", "client_config.json"));
        return config.Mode switch
        {
            "localfile" => new LocalFileTelemetryService(config.LocalFilePath),
            "posthog" when !string.IsNullOrWhiteSpace(config.ApiKey) => new PostHogTelemetryService(config),
            _ => new NullTelemetryService(),
        };
    }

    /// <summary>
    /// An event's properties: the super properties, the session id inside a session, then the
    /// event's own, which win on a clash.
    /// </summary>
    internal static Dictionary<string, object?> EventProperties(
        Dictionary<string, object?> superProperties, string? sessionId, Dictionary<string, object?>? properties)
    {
        var result = new Dictionary<string, object?>(superProperties);
        if (sessionId is not null) result["session_id"] = sessionId;
        if (properties is not null)
            foreach (var (key, value) in properties)
                result[key] = value;
        return result;
    }

    private static TelemetryConfig LoadConfig(string path)
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<TelemetryConfig>(File.ReadAllText(path),
                      new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new TelemetryConfig()
                : new TelemetryConfig();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new TelemetryConfig();
        }
    }
}
