using MessagePack;

namespace Skirmish.Shared.Events;

/// <summary>
/// Sent client → server at game end. Asks the session to announce its imminent closure so the
/// client can surface a "game is ending…" message before the WebSocket drops.
/// </summary>
[MessagePackObject]
public record SessionClosingEventPayload(
    [property: Key(0)] string Reason);
