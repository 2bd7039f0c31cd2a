/*
 * Draws entities given the own player and party ids, either of which may be null, and removes one
 * entity by id.
 */
namespace Skirmish.Client.Entities;

public interface IEntityView
{
    void RenderEntities(IEnumerable<EntityState> entities, string? ownPlayerId, string? ownPartyId);
    void ClearEntity(string entityId);
}
