/*
 * Byte tags marking each replay frame's kind. Values start at 1 and cover snapshots, deltas, game
 * events, cheat results and messages.
 */
namespace Skirmish.Client.Replay;

public enum ReplayFrameType : byte
{
    FullSnapshot = 1,
    TickDelta = 2,
    DeathEvent = 3,
    PermadeathEvent = 4,
    LevelUpEvent = 5,
    SessionEndedEvent = 6,
    SessionClosingEvent = 7,
    ArtifactDroppedEvent = 8,
    SpectateTargetDied = 9,
    DisconnectGraceEvent = 10,
    CheatResult = 11,
    GameMessages = 12
}
