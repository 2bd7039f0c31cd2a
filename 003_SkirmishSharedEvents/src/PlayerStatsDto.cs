using MessagePack;

namespace Skirmish.Shared.Events;

/// <summary>
/// Per-player summary included in <see cref="SessionEndedEventPayload"/> at the end of a session.
/// </summary>
[MessagePackObject]
public record PlayerStatsDto(
    [property: Key(0)] string PlayerId,
    [property: Key(1)] string PartyId,
    [property: Key(2)] string DisplayName,
    [property: Key(3)] string PlayerClass,
    [property: Key(4)] int MonstersKilled,
    [property: Key(5)] int PlayersKilled,
    [property: Key(6)] int TotalDamageDealt,
    [property: Key(7)] int TotalDamageTaken,
    [property: Key(8)] int MaxDepthReached,
    [property: Key(9)] int FinalLevel,
    [property: Key(10)] bool HeldArtifact,
    [property: Key(11)] int StepsTaken,
    [property: Key(12)] int ItemsLooted,
    [property: Key(13)] int PotionsUsed,
    [property: Key(14)] int TilesExplored,
    [property: Key(15)] bool IsAlive,
    [property: Key(16)] int SurvivalTicks);
