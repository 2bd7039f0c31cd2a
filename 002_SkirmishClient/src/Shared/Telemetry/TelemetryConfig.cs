namespace Skirmish.Client.Shared.Telemetry;

/// <summary>
/// Telemetry settings loaded from <c>logs/client_config.json</c>.
/// </summary>
public sealed class TelemetryConfig
{
    /// <summary>"posthog" | "localfile" | "disabled"</summary>
    public string Mode { get; set; } = "disabled";

    /// <summary>PostHog project API key. Required when <see cref="Mode"/> is "posthog".</summary>
    public string ApiKey { get; set; } = "";

    /// <summary>PostHog instance URL. Default: US cloud. Use EU: https://eu.i.posthog.com</summary>
    public string Host { get; set; } = "https://us.i.posthog.com";

    /// <summary>
    /// Local telemetry JSONL file path, relative to the working directory.
    /// Default: logs/client_telemetry.jsonl. Only used when <see cref="Mode"/> is "localfile".
    /// </summary>
    public string LocalFilePath { get; set; } = "logs/client_telemetry.jsonl";

    /// <summary>Maximum events in PostHog buffer before a network flush is triggered.</summary>
    public int BatchSize { get; set; } = 20;

    /// <summary>Periodic flush interval in seconds.</summary>
    public int FlushIntervalSeconds { get; set; } = 30;
}
