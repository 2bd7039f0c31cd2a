/*
 * MessagePack-serialized outcome of one cheat request; keys 0 to 3 fix each field's position.
 */
using MessagePack;

namespace Skirmish.Client.Cheats;

[MessagePackObject]
public record CheatResult(
    [property: Key(0)] string CheatId,
    [property: Key(1)] bool Success,
    [property: Key(2)] bool? NewToggleState,
    [property: Key(3)] string Message);
