/*
 * An immutable entity snapshot; IsAlive comes from Hp, so Hp of zero or below counts as dead.
 */
using Skirmish.Client.Shared;

namespace Skirmish.Client.Entities;

public record EntityState(
    string EntityId,
    EntityType Type,
    Position Position,
    int Hp,
    string? EnemyConfigId = null,
    string? ItemId = null,
    string? PartyId = null)
{
    public bool IsAlive => Hp > 0;
}
