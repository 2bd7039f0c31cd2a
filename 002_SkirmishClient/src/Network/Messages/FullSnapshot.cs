/*
 * Whole-map state for MessagePack: dimensions, the tile grid as a flat int array, the player's own
 * state when present, and a depth value.
 */
using MessagePack;

namespace Skirmish.Client.Network.Messages;

[MessagePackObject]
public record FullSnapshot(
    [property: Key(0)] int             Width,
    [property: Key(1)] int             Height,
    [property: Key(2)] int[]           Tiles,
    [property: Key(3)] OwnPlayerDelta? PlayerState,
    [property: Key(4)] int             Depth);
