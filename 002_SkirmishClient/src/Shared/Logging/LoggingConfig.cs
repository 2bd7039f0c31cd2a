namespace Skirmish.Client.Shared.Logging;

/// <summary>
/// Logger settings loaded from <c>logs/client_config.json</c>.
/// </summary>
public sealed class LoggingConfig
{
    /// <summary>Minimum log tier to capture. Default: <see cref="LogTier.Basic"/>.</summary>
    public LogTier Tier { get; set; } = LogTier.Basic;

    /// <summary>
    /// Include the full stack trace on error entries.
    /// Recommended: <c>true</c> for <see cref="LogTier.Player"/>.
    /// </summary>
    public bool ShowStackTrace { get; set; }
}
