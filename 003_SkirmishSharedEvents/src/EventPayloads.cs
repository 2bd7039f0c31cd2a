using MessagePack;

namespace Skirmish.Shared.Events;

// ---------------------------------------------------
// EVENT PAYLOAD DTOs
// ---------------------------------------------------

/// <summary>
/// Payload published by GameWorldService when a player disconnects.
/// GroupSessionService uses this to start the grace period timer.
/// </summary>
[MessagePackObject]
public record DisconnectGraceEventPayload(
    [property: Key(0)] string PlayerId,
    [property: Key(1)] int DisconnectTick
);

/// <summary>
/// Alive party member info for PartyDefeated narrative context.
/// </summary>
[MessagePackObject]
public record AlivePartyMemberDto(
    [property: Key(0)] string PlayerId,
    [property: Key(1)] string DisplayName
);

/// <summary>
/// Payload published on the Redis death event channel by GameWorldService.
/// GroupSessionService subscribes to detect permadeath and apply traveler transport.
/// </summary>
[MessagePackObject]
public record PermadeathEventPayload(
    [property: Key(0)] string PlayerId,
    [property: Key(1)] string Reason,   // "slain" | "drained"
    [property: Key(2)] PlayerStatsDto? Stats,
    [property: Key(3)] AlivePartyMemberDto[]? AlivePartyMembers,
    [property: Key(4)] PlayerStatsDto[]? PartyStats
);

/// <summary>
/// Published on Redis PlayerLeveledUpChannel when a character gains a level.
/// </summary>
[MessagePackObject]
public record LevelUpEventPayload(
    [property: Key(0)] int NewLevel,
    [property: Key(1)] string EntityId
);

/// <summary>
/// Fields travel by numeric MessagePack key, not by name, so each key number must stay fixed once
/// published. Renaming a property is harmless, but reusing or renumbering a key makes older senders
/// and newer readers decode values into the wrong fields. TargetXs and TargetYs are separate
/// parallel arrays, so entry i of each together forms one target cell, and both arrays need the
/// same length. New fields should take the next unused key so that existing payloads still
/// deserialize.
/// </summary>
[MessagePackObject]
public record CombatEventDto(
    [property: Key(0)] string EventType,
    [property: Key(1)] string AttackerId,
    [property: Key(2)] int OriginX,
    [property: Key(3)] int OriginY,
    [property: Key(4)] string Direction,
    [property: Key(5)] int[] TargetXs,
    [property: Key(6)] int[] TargetYs,
    [property: Key(7)] string DamageType,
    [property: Key(8)] bool IsKill
);

/// <summary>
/// Published on Redis DeathChannel when an entity dies (computed NPC loot).
/// </summary>
[MessagePackObject]
public record DeathEventPayload(
    [property: Key(0)] string EntityId,
    [property: Key(1)] string KilledBy
);

/// <summary>
/// Published on Redis ArtifactDroppedChannel when NPC loot generation selects an artifact.
/// </summary>
[MessagePackObject]
public record ArtifactDroppedEventPayload(
    [property: Key(0)] string DroppedByEntityId,
    [property: Key(1)] int Depth
);
