using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Skirmish.Client.Shared.Logging;

/// <summary>
/// Captures entries at or below the configured tier, appends each formatted entry to
/// logs/client.log under the application's base directory and raises OnEntry for the views.
/// </summary>
public sealed class GameLogger : IGameLogger
{
    private readonly LoggingConfig _config;
    private readonly string _logPath;
    private readonly object _lock = new();

    public GameLogger(LoggingConfig config)
    {
        _config = config;
        _logPath = Path.Combine(AppContext.BaseDirectory, "logs", "client.log");
    }

    public event Action<LogEntry>? OnEntry;

    public void Basic(
        string message,
        [CallerMemberName] string methodName = "",
        [CallerFilePath] string callerFilePath = "") =>
        Write(new LogEntry(LogTier.Basic, Path.GetFileNameWithoutExtension(callerFilePath), methodName, message));

    private void Write(LogEntry entry)
    {
        // A higher tier means more detail, so entries above the configured tier are dropped.
        if (entry.Tier > _config.Tier) return;

        var text = entry.Format();
        if (_config.ShowStackTrace && entry.StackTrace is not null)
            text += Environment.NewLine + entry.StackTrace;

        // Logging never stops the game, so a file that cannot be written is skipped.
        try
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_logPath)!);
                File.AppendAllText(_logPath, text + Environment.NewLine);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }

        OnEntry?.Invoke(entry);
    }
}
