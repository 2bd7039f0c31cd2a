using Skirmish.Client.Inventory;
using Skirmish.Client.Shared;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: the few items its players start with or find.
/// </summary>
public static class Items
{
    public static ItemSlotDelta Weapon(string className) => className.ToLowerInvariant() switch
    {
        "rogue" => Make("dagger", "Dagger", ItemType.Weapon, damageMin: 2, damageMax: 5),
        "wizard" => Make("staff", "Staff", ItemType.Weapon, damageMin: 2, damageMax: 4),
        _ => Make("long_sword", "Long Sword", ItemType.Weapon, damageMin: 3, damageMax: 6),
    };

    public static ItemSlotDelta HealthPotion() => Make(Constants.ItemIds.HealthPotion, "Health Potion", ItemType.Consumable, charges: 3);

    public static ItemSlotDelta EnergyPotion() => Make(Constants.ItemIds.EnergyPotion, "Energy Potion", ItemType.Consumable, charges: 2);

    public static ItemSlotDelta Artifact() => Make(Constants.ItemIds.ArtifactOfAscension, "Artifact of Ascension", ItemType.Trinket);

    /// <summary>The item lying on a floor: odd depths hold a ring, even ones armour.</summary>
    public static ItemSlotDelta FloorLoot(int depth) => depth % 2 == 1
        ? Make("ring_of_strength", "Ring of Strength", ItemType.Trinket)
        : Make("chain_mail", "Chain Mail", ItemType.Armor, armor: 3);

    private static ItemSlotDelta Make(string id, string name, ItemType type, int damageMin = 0, int damageMax = 0, int armor = 0, int charges = 0) =>
        new(id, name, (int)type, damageMin, damageMax, armor, 0, charges, charges, 0, "");
}
