/*
 * Stores the latest state of every entity by id, built from network deltas: a delta either removes
 * its entity or replaces the stored state wholesale.
 */
using System;
using System.Collections.Generic;
using Skirmish.Client.Network.Messages;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Entities;

public class EntityModel
{
    private readonly Dictionary<string, EntityState> _entities = [];

    public void Apply(EntityDelta delta)
    {
        if (delta.Removed)
        {
            // Removing an id that is not stored does nothing.
            _entities.Remove(delta.EntityId);
            return;
        }

        var pos = new Position(delta.Position.X, delta.Position.Y);
        // An unknown type number falls back to the enum's default value rather than becoming an
        // undefined enum value.
        var type = Enum.IsDefined(typeof(EntityType), delta.Type)
            ? (EntityType)delta.Type
            : default;
        _entities[delta.EntityId] = new EntityState(delta.EntityId, type, pos,
            delta.Hp, delta.EnemyConfigId, delta.ItemId, delta.PartyId);
    }

    public void Clear() => _entities.Clear();

    public EntityState? Get(string id) =>
        _entities.TryGetValue(id, out var e) ? e : null;

    public IEnumerable<EntityState> GetAll() => _entities.Values;
}
