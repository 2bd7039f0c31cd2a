/*
 * Holds the local player's state as the server last reported it. Apply overwrites every stat field
 * from one message instead of merging, and hands the inventory part to the inventory model. Level
 * and Depth are 1 until the first message arrives.
 */
using Skirmish.Client.Inventory;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Player;

public class PlayerModel
{
    public Position Position { get; private set; }
    public int Hp { get; private set; }
    public int MaxHp { get; private set; }
    public int ClassBar { get; private set; }
    public int MaxClassBar { get; private set; }
    public string ClassBarType { get; private set; } = string.Empty;
    public int Xp { get; private set; }
    public int Level { get; private set; } = 1;
    public int Depth { get; private set; } = 1;
    /// <summary>
    /// Apply leaves this cooldown unchanged, and it is the only stat with a public setter.
    /// </summary>
    public int AoECooldownRemaining { get; set; }
    public string? PartyCode { get; private set; }
    public InventoryModel Inventory { get; } = new();

    public void SetPartyCode(string code) => PartyCode = code;

    public void Apply(Network.Messages.OwnPlayerDelta delta)
    {
        Position = new Position(delta.Position.X, delta.Position.Y);
        Hp = delta.Hp;
        MaxHp = delta.MaxHp;
        ClassBar = delta.ClassBar;
        MaxClassBar = delta.MaxClassBar;
        // A missing class bar type becomes an empty string, so ClassBarType is never null.
        ClassBarType = delta.ClassBarType ?? string.Empty;
        Xp = delta.Xp;
        Level = delta.Level;
        Depth = delta.Depth;
        Inventory.Apply(delta.Inventory);
    }
}
