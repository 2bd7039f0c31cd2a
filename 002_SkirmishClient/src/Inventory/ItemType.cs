/*
 * Broad item categories: weapons, armor, consumables and trinkets.
 */
namespace Skirmish.Client.Inventory;

public enum ItemType
{
    Weapon,
    Armor,
    Consumable,
    Trinket
}
