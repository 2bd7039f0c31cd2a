/*
 * Implements ITelemetryService by keeping each Track call with the session id current at that
 * moment. Last returns the newest event with a given name, and the other members do nothing.
 */
using Skirmish.Client.Shared.Telemetry;

namespace Skirmish.Tests;

/// <summary>Keeps every tracked event with the session id it was tracked under.</summary>
internal sealed class RecordingTelemetry : ITelemetryService
{
    /// <summary>
    /// Set by SetSessionContext and stamped on every event tracked afterwards.
    /// </summary>
    private string? _sessionId;

    public List<(string Name, string? SessionId, Dictionary<string, object?> Properties)> Events { get; } = new();

    public void Identify(string distinctId, string displayName) { }

    public void SetSessionContext(string? sessionId) => _sessionId = sessionId;

    public void SetSuperProperties(Dictionary<string, object?> properties) { }

    public void Track(string eventName, Dictionary<string, object?>? properties = null)
    {
        // Locked because clients track events from their own tasks. Null properties become an
        // empty dictionary.
        lock (Events) Events.Add((eventName, _sessionId, properties ?? new()));
    }

    public (string Name, string? SessionId, Dictionary<string, object?> Properties) Last(string name)
    {
        // If no event has that name, FindLast returns the default tuple, whose Properties is null.
        lock (Events) return Events.FindLast(e => e.Name == name);
    }

    public void Flush() { }

    public void Dispose() { }
}
