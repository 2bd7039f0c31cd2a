/*
 * Implements ITelemetryService and IDisposable with empty bodies, so identify, track, flush and
 * dispose calls are accepted and do nothing.
 */
using System;
using System.Collections.Generic;

namespace Skirmish.Client.Shared.Telemetry;

public sealed class NullTelemetryService : ITelemetryService, IDisposable
{
    public void Identify(string distinctId, string displayName) { }
    public void SetSessionContext(string sessionId) { }
    public void SetSuperProperties(Dictionary<string, object> properties) { }
    public void Track(string eventName, Dictionary<string, object>? properties = null) { }
    public void Flush() { }
    public void Dispose() { }
}
