/*
 * A MessagePack-keyed text message tagged with an integer category.
 */
using MessagePack;

namespace Skirmish.Client.Network.Messages;

[MessagePackObject]
public sealed record GameMessage(
    [property: Key(0)] string Text,
    [property: Key(1)] int Category);
