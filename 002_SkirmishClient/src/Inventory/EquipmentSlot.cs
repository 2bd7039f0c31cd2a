/*
 * Equipment positions: two hands, armor, two potion slots, a trinket and an artifact slot.
 */
namespace Skirmish.Client.Inventory;

public enum EquipmentSlot
{
    Hand1,
    Hand2,
    Armor,
    Potion1,
    Potion2,
    Trinket,
    ArtifactSlot
}
