/*
 * Analytics sink: identify the user, attach session context and shared properties, track named
 * events, and flush. The service is disposable.
 */
namespace Skirmish.Client.Shared.Telemetry;

public interface ITelemetryService : IDisposable
{
    void Identify(string distinctId, string displayName);
    void SetSessionContext(string sessionId);
    void SetSuperProperties(Dictionary<string, object?> properties);
    void Track(string eventName, Dictionary<string, object?>? properties = null);
    void Flush();
}
