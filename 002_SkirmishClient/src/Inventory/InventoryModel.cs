/*
 * Holds the latest inventory snapshot from the server. Apply overwrites all seven slots and the
 * lock flag together, so each delta fully replaces the old contents rather than merging with them;
 * every slot reads null until the first Apply.
 */
namespace Skirmish.Client.Inventory;

public class InventoryModel
{
    public ItemSlotDelta? Hand1 { get; private set; }
    public ItemSlotDelta? Hand2 { get; private set; }
    public ItemSlotDelta? Armor { get; private set; }
    public ItemSlotDelta? Potion1 { get; private set; }
    public ItemSlotDelta? Potion2 { get; private set; }
    public ItemSlotDelta? Trinket { get; private set; }
    public ItemSlotDelta? ArtifactSlot { get; private set; }
    public bool Hand2Locked { get; private set; }

    public void Apply(InventoryDelta delta)
    {
        // A null delta keeps the previous contents.
        if (delta == null) return;

        Hand1 = delta.Hand1;
        Hand2 = delta.Hand2;
        Armor = delta.Armor;
        Potion1 = delta.Potion1;
        Potion2 = delta.Potion2;
        Trinket = delta.Trinket;
        ArtifactSlot = delta.ArtifactSlot;
        Hand2Locked = delta.Hand2Locked;
    }

    /// <summary>
    /// Any value outside the seven listed slots returns null, the same as an empty slot.
    /// </summary>
    public ItemSlotDelta? GetSlot(EquipmentSlot slot) => slot switch
    {
        EquipmentSlot.Hand1 => Hand1,
        EquipmentSlot.Hand2 => Hand2,
        EquipmentSlot.Armor => Armor,
        EquipmentSlot.Potion1 => Potion1,
        EquipmentSlot.Potion2 => Potion2,
        EquipmentSlot.Trinket => Trinket,
        EquipmentSlot.ArtifactSlot => ArtifactSlot,
        _ => null
    };
}
