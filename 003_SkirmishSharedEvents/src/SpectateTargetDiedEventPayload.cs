using MessagePack;

namespace Skirmish.Shared.Events;

/// <summary>
/// Broadcast to connections that were spectating a just-died player. Lets the client auto-advance
/// to another alive player without waiting for <c>session_ended</c>. If
/// <see cref="NextTargetPlayerId"/> is null the session has ended and the client should wait for
/// <c>session_ended</c>.
/// </summary>
[MessagePackObject]
public record SpectateTargetDiedEventPayload(
    [property: Key(0)] string DiedPlayerId,
    [property: Key(1)] string? NextTargetPlayerId,
    [property: Key(2)] int RemainingCount,
    [property: Key(3)] PlayerStatsDto DiedPlayerStats);
