using Skirmish.Client.Entities;
using Skirmish.Client.Inventory;

namespace SkirmishServer;

/// <summary>
/// Stand-in for the game server: a monster or an item on one depth of a session.
/// </summary>
public sealed class WorldEntity
{
    public required string Id { get; init; }
    public required EntityType Type { get; init; }
    public required int Depth { get; init; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Hp { get; set; }
    public string? EnemyConfigId { get; init; }
    public ItemSlotDelta? Item { get; init; }
    /// <summary>Set when an item is picked up; the entity then leaves every view.</summary>
    public bool Gone { get; set; }
}
