/*
 * Applies server player-state messages to the player model and mirrors the new position into the
 * dungeon controller. Incremental deltas also record their tick, notify tick subscribers and
 * redraw the HUD. A full snapshot updates only the model and position, leaving LastTickNumber, the
 * tick event and the HUD untouched.
 */
using Skirmish.Client.Dungeon;
using Skirmish.Client.Shared;

namespace Skirmish.Client.Player;

public class PlayerController
{
    private readonly DungeonController _dungeonController;
    private readonly PlayerModel _model;
    private readonly IPlayerView _view;

    public PlayerController(PlayerModel model, IPlayerView view, DungeonController dungeonController)
    {
        _model = model;
        _view = view;
        _dungeonController = dungeonController;
    }

    public int LastTickNumber { get; private set; }
    public int CurrentDepth => _model.Depth;
    public int CurrentLevel => _model.Level;

    public event Action<int>? OnTickUpdated;

    public void ApplyOwnPlayerDelta(Network.Messages.OwnPlayerDelta delta, int tickNumber)
    {
        _model.Apply(delta);
        _dungeonController.UpdatePlayerPosition(new Position(delta.Position.X, delta.Position.Y));
        // Subscribers receive the tick of the delta just applied.
        LastTickNumber = tickNumber;
        OnTickUpdated?.Invoke(LastTickNumber);
        // The HUD is drawn last, so it reads the model after the new values are in place.
        _view.RenderHUD(_model);
    }

    public void SetPartyCode(string code) => _model.SetPartyCode(code);

    public void ApplyFullSnapshot(Network.Messages.OwnPlayerDelta playerState)
    {
        _model.Apply(playerState);
        _dungeonController.UpdatePlayerPosition(new Position(playerState.Position.X, playerState.Position.Y));
    }
}
