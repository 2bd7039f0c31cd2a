/*
 * MessagePack snapshot of seven equipment slots plus the Hand2 lock flag, keyed by integer index,
 * so the key numbers matter on the wire, not the names.
 */
using MessagePack;

namespace Skirmish.Client.Inventory;

[MessagePackObject]
public record InventoryDelta(
    [property: Key(0)] ItemSlotDelta Hand1,
    [property: Key(1)] ItemSlotDelta Hand2,
    [property: Key(2)] ItemSlotDelta Armor,
    [property: Key(3)] ItemSlotDelta Potion1,
    [property: Key(4)] ItemSlotDelta Potion2,
    [property: Key(5)] ItemSlotDelta Trinket,
    [property: Key(6)] ItemSlotDelta ArtifactSlot,
    [property: Key(7)] bool Hand2Locked
);
