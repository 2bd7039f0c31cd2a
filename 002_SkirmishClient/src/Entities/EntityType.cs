/*
 * Kinds of entity the client distinguishes: players, monsters and items.
 */
namespace Skirmish.Client.Entities;

public enum EntityType
{
    Player,
    Monster,
    Item
}
