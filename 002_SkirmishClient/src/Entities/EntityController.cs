/*
 * Keeps the entity model and its view in step: each batch of deltas updates the model, clears
 * removed entities from the view, then re-renders every known entity with the own player and party
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using Skirmish.Client.Network.Messages;

namespace Skirmish.Client.Entities;

public class EntityController
{
    private readonly EntityModel _model;
    private readonly IEntityView _view;
    private string _ownPlayerId = string.Empty;
    private string? _ownPartyId;

    public EntityController(EntityModel model, IEntityView view)
    {
        _model = model;
        _view = view;
    }

    public string OwnEntityId => _ownPlayerId;

    public void SetOwnPlayerId(string id) => _ownPlayerId = id;

    public void SetOwnPartyId(string partyId) => _ownPartyId = partyId;

    /// <summary>
    /// The view is cleared for each entity before the model is emptied, since after Clear there is
    /// nothing left to enumerate.
    /// </summary>
    public void ClearAll()
    {
        foreach (var e in _model.GetAll())
            _view.ClearEntity(e.EntityId);
        _model.Clear();
    }

    /// <summary>
    /// Every call redraws all known entities, not just those in this batch.
    /// </summary>
    public void ApplyEntityDeltas(List<EntityDelta> deltas)
    {
        foreach (var delta in deltas)
        {
            if (delta.Removed)
                _view.ClearEntity(delta.EntityId);
            _model.Apply(delta);
        }

        // Items render before living entities so they appear underneath overlapping actors.
        // Dead entities (hp=0 corpses not yet removed by server) also render below living ones.
        var sorted = _model.GetAll()
            .OrderBy(e => e.Hp > 0 && e.Type != EntityType.Item ? 1 : 0);
        _view.RenderEntities(sorted, _ownPlayerId, _ownPartyId);
    }
}
