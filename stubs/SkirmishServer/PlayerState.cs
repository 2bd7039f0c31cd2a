/*
 * Holds one player's character for the in-memory server: the constructor sets health, the class
 * bar and the starting weapon from the class name, and ToDelta and Stats copy the mutable fields
 * into the client's message records.
 */
using Skirmish.Client.Inventory;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Shared;
using Skirmish.Shared.Events;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: one player's character, inventory and running stats.
/// </summary>
public sealed class PlayerState
{
    public PlayerState(string id, string displayName, string className, string partyId, int joinTick)
    {
        Id = id;
        DisplayName = displayName;
        ClassName = className;
        PartyId = partyId;
        JoinTick = joinTick;
        (MaxHp, MaxBar, BarType) = className.ToLowerInvariant() switch
        {
            "rogue" => (22, 12, Constants.ClassBarTypes.Energy),
            "wizard" => (18, 15, Constants.ClassBarTypes.Mana),
            _ => (30, 10, Constants.ClassBarTypes.Stamina),
        };
        Hp = MaxHp;
        Bar = MaxBar;
        Hand1 = Items.Weapon(className);
        Potion1 = Items.HealthPotion();
        Potion2 = Items.EnergyPotion();
    }

    public string Id { get; }
    public string DisplayName { get; }
    public string ClassName { get; }
    public string PartyId { get; }
    public string Token { get; } = Guid.NewGuid().ToString("N");
    public int JoinTick { get; }
    public int? DeathTick { get; set; }
    public bool Connected { get; set; }
    public bool IsAlive => DeathTick is null;
    public bool GodMode { get; set; }

    public int Depth { get; set; } = 1;
    public int X { get; set; }
    public int Y { get; set; }
    /// <summary>The direction of the last move, where attacks land.</summary>
    public string Facing { get; set; } = "E";
    public int Hp { get; set; }
    public int MaxHp { get; set; }
    public int Bar { get; set; }
    public int MaxBar { get; }
    public string BarType { get; }
    public int Xp { get; set; }
    public int Level { get; set; } = 1;

    public ItemSlotDelta? Hand1 { get; set; }
    public ItemSlotDelta? Armor { get; set; }
    public ItemSlotDelta? Potion1 { get; set; }
    public ItemSlotDelta? Potion2 { get; set; }
    public ItemSlotDelta? Trinket { get; set; }
    public ItemSlotDelta? ArtifactSlot { get; set; }

    public int MonstersKilled { get; set; }
    public int DamageDealt { get; set; }
    public int DamageTaken { get; set; }
    public int MaxDepth { get; set; } = 1;
    public int Steps { get; set; }
    public int ItemsLooted { get; set; }
    public int PotionsUsed { get; set; }
    public HashSet<(int Depth, int X, int Y)> Explored { get; } = new();

    /// <summary>Messages for this player, sent and emptied at the end of each tick.</summary>
    public List<GameMessage> Messages { get; } = new();

    public void Say(string text, MessageCategory category) => Messages.Add(new GameMessage(text, (int)category));

    public OwnPlayerDelta ToDelta() => new(Hp, MaxHp, Bar, MaxBar, Xp, Level, new PositionDto(X, Y),
        new InventoryDelta(Hand1!, null!, Armor!, Potion1!, Potion2!, Trinket!, ArtifactSlot!, false),
        Id, Depth, BarType);

    public PlayerStatsDto Stats(int tick) => new(Id, PartyId, DisplayName, ClassName, MonstersKilled, 0,
        DamageDealt, DamageTaken, MaxDepth, Level, ArtifactSlot is not null, Steps, ItemsLooted, PotionsUsed,
        Explored.Count, IsAlive, (DeathTick ?? tick) - JoinTick);
}
