/*
 * One entity's state change, serialized with MessagePack by integer keys so each field keeps a
 * fixed wire position; Removed flags that the entity is gone.
 */
using MessagePack;

namespace Skirmish.Client.Network.Messages;

[MessagePackObject]
public record EntityDelta(
    [property: Key(0)] string   EntityId,
    [property: Key(1)] int      Type,
    [property: Key(2)] PositionDto Position,
    [property: Key(3)] int      Hp,
    [property: Key(4)] bool     Removed,
    [property: Key(5)] string?  EnemyConfigId = null,
    [property: Key(6)] string?  ItemId = null,
    [property: Key(7)] string?  PartyId = null);
