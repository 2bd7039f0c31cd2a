using MessagePack;
using Skirmish.Shared.Events;

namespace Skirmish.Client.Network.Messages;

/// <summary>
/// A single tile visibility change within a tick delta.
/// </summary>
[MessagePackObject]
public record TileDelta(
    [property: Key(0)] int X,
    [property: Key(1)] int Y,
    [property: Key(2)] bool Visible);

/// <summary>
/// The client's local view of a single simulation tick — entity changes,
/// visibility updates, the player's personal state, and combat events.
/// </summary>
[MessagePackObject]
public record TickDelta(
    [property: Key(0)] int TickNumber,
    [property: Key(1)] List<EntityDelta> EntityDeltas,
    [property: Key(2)] List<TileDelta> TileDeltas,
    [property: Key(3)] OwnPlayerDelta OwnPlayerDelta,
    [property: Key(4)] List<CombatEventDto> CombatEvents);
