using MessagePack;

namespace Skirmish.Shared.Events;

/// <summary>
/// Broadcast to all connections when a session ends. Contains the winner (if any), the reason,
/// session duration, and per-player stats. Client can stop cleanly and display the summary.
/// </summary>
[MessagePackObject]
public record SessionEndedEventPayload(
    [property: Key(0)] string? WinnerPartyId,
    [property: Key(1)] string Reason,
    [property: Key(2)] int SessionDurationTicks,
    [property: Key(3)] PlayerStatsDto[] PlayerStats);
