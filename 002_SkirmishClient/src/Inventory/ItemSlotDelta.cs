using MessagePack;

namespace Skirmish.Client.Inventory;

/// <summary>
/// A receive-side copy of an inventory item's display and use data.
/// </summary>
[MessagePackObject]
public record ItemSlotDelta(
    [property: Key(0)] string ItemId,
    [property: Key(1)] string ItemName,
    [property: Key(2)] int ItemType,
    [property: Key(3)] int DamageMin,
    [property: Key(4)] int DamageMax,
    [property: Key(5)] int ArmorValue,
    [property: Key(6)] int ArmorBonus,
    [property: Key(7)] int Charges,
    [property: Key(8)] int MaxStack,
    [property: Key(9)] int EffectType,
    [property: Key(10)] string BonusDescription);
