/*
 * Holds an immutable log record stamped with local time at construction, which Format renders as
 * one line of time, padded tier label, Class.Method and message.
 */
using System;

namespace Skirmish.Client.Shared.Logging;

public sealed class LogEntry
{
    public LogEntry(
        LogTier tier,
        string className,
        string methodName,
        string message,
        string? stackTrace = null)
    {
        Timestamp = DateTime.Now;
        Tier = tier;
        ClassName = className;
        MethodName = methodName;
        Message = message;
        StackTrace = stackTrace;
    }

    public DateTime Timestamp { get; }
    public LogTier Tier { get; }
    public string ClassName { get; }
    public string MethodName { get; }
    public string Message { get; }
    public string? StackTrace { get; }

    public string Format() =>
        $"[{Timestamp:HH:mm:ss.fff}] [{TierLabel(Tier),-6}] [{ClassName}.{MethodName}] {Message}";

    private static string TierLabel(LogTier tier) => tier switch
    {
        LogTier.Basic => "BASIC",
        LogTier.Player => "PLAYER",
        _ => tier.ToString().ToUpperInvariant(),
    };
}
