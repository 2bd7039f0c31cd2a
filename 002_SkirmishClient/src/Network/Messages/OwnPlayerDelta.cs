using MessagePack;
using Skirmish.Client.Inventory;

namespace Skirmish.Client.Network.Messages;

/// <summary>MessagePack Key order must match server OwnPlayerDelta exactly.</summary>
[MessagePackObject]
public record OwnPlayerDelta(
    [property: Key(0)] int Hp,
    [property: Key(1)] int MaxHp,
    [property: Key(2)] int ClassBar,
    [property: Key(3)] int MaxClassBar,
    [property: Key(4)] int Xp,
    [property: Key(5)] int Level,
    [property: Key(6)] PositionDto Position,
    [property: Key(7)] InventoryDelta? Inventory,
    [property: Key(8)] string EntityId,
    [property: Key(9)] int Depth,
    [property: Key(10)] string ClassBarType);

/// <summary>MessagePack Key order must match server PositionDto exactly.</summary>
[MessagePackObject]
public record PositionDto([property: Key(0)] int X, [property: Key(1)] int Y);
