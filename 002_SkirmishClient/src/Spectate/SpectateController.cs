/*
 * Drives spectating after a player dies. It keeps the living party members in SpectateModel,
 * cycles or replaces the watched target, tells the server the new target and redraws the banner
 * through ISpectateView. BeginSpectate must run first, because it stores the death stats that
 * RenderBanner and AddDiedPlayerStats need. When no living target is left, it raises
 * OnAllPartyDead instead of choosing one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Skirmish.Client.Network;
using Skirmish.Client.Session;

namespace Skirmish.Client.Spectate;

public class SpectateController
{
    private readonly SpectateModel _model;
    private readonly ISpectateView _view;
    private readonly INetworkClient _networkClient;

    public event Action? OnAllPartyDead;

    public SpectateController(SpectateModel model, ISpectateView view, INetworkClient networkClient)
    {
        _model = model;
        _view = view;
        _networkClient = networkClient;
    }

    /// <summary>Clears all console content.</summary>
    public void ClearView()
    {
        _view.Clear();
    }

    /// <summary>Re-renders the spectate banner with the current target info.
    /// Called after the summary screen clears the screen.</summary>
    public void RefreshBanner()
    {
        RenderBanner();
    }

    public DeathModel? GetDeathStats()
        => _model.DeathStats;

    public void BeginSpectate(DeathModel deathModel, List<AlivePartyMember> aliveMembers)
    {
        _model.DeathStats = deathModel;
        // This is a copy, so removals in OnTargetDied do not touch the caller's list.
        _model.AvailableTargets = new List<AlivePartyMember>(aliveMembers);
        _model.CurrentTargetIndex = 0;

        // The death model only includes the dying player's own stats.
        // Add them to the party stats so the party summary is complete.
        if (deathModel.Stats != null)
        {
            _model.DeathStats.PartyStats.Add(deathModel.Stats);
        }

        // With nobody alive, the event fires after the death stats are stored, and no target is
        // set or sent.
        if (_model.AvailableTargets.Count == 0)
        {
            OnAllPartyDead?.Invoke();
            return;
        }

        SetCurrentTarget(0);
        // Fire-and-forget: the banner is drawn without waiting for the server.
        _ = NotifyServerAsync(_model.CurrentTargetPlayerId);
        RenderBanner();
    }

    public void AddDiedPlayerStats(PlayerStatsEntry stats)
    {
        // Stats that arrive before BeginSpectate are dropped.
        if (_model.DeathStats == null)
        {
            return;
        }

        _model.DeathStats.PartyStats.Add(stats);
    }

    public void SelectNext()
    {
        if (_model.AvailableTargets.Count == 0)
        {
            return;
        }

        // Wraps forward; for example, index 2 of 3 goes to 0.
        int nextIdx = (_model.CurrentTargetIndex + 1) % _model.AvailableTargets.Count;
        SetCurrentTarget(nextIdx);
        _ = NotifyServerAsync(_model.CurrentTargetPlayerId);
        RenderBanner();
    }

    public void SelectPrev()
    {
        if (_model.AvailableTargets.Count == 0)
        {
            return;
        }

        // Adding the count keeps the C# remainder non-negative; for example, index 0 of 3 gives
        // (0-1+3)%3 = 2.
        int prevIdx = (_model.CurrentTargetIndex - 1 + _model.AvailableTargets.Count) % _model.AvailableTargets.Count;
        SetCurrentTarget(prevIdx);
        _ = NotifyServerAsync(_model.CurrentTargetPlayerId);
        RenderBanner();
    }

    public void OnTargetDied(string nextTargetPlayerId, int remainingCount)
    {
        // Removes the target being watched, matched by player id.
        _model.AvailableTargets.RemoveAll(
            m => m.PlayerId == _model.CurrentTargetPlayerId);

        if (remainingCount == 0 || _model.AvailableTargets.Count == 0)
        {
            _view.Clear();
            OnAllPartyDead?.Invoke();
            return;
        }

        // Follows the server's suggested next target, or the first remaining one if that id is not
        // in the list.
        int nextIdx = _model.AvailableTargets.FindIndex(
            m => m.PlayerId == nextTargetPlayerId);
        if (nextIdx < 0)
        {
            nextIdx = 0;
        }

        SetCurrentTarget(nextIdx);
        _ = NotifyServerAsync(_model.CurrentTargetPlayerId);
        RenderBanner();
    }

    private void SetCurrentTarget(int index)
    {
        _model.CurrentTargetIndex = index;
        // The index must be in range; every caller checks that the list is non-empty first.
        _model.CurrentTargetPlayerId = _model.AvailableTargets[index].PlayerId;
        _model.CurrentTargetDisplayName = _model.AvailableTargets[index].DisplayName;
    }

    private void RenderBanner()
    {
        if (_model.DeathStats == null)
        {
            return;
        }

        // The position passed is one-based, so index 1 is shown as 2 of Count.
        _view.RenderSpectateBanner(
            _model.DeathStats,
            _model.CurrentTargetDisplayName,
            _model.CurrentTargetIndex + 1,
            _model.AvailableTargets.Count);
    }

    private async Task NotifyServerAsync(string targetPlayerId)
    {
        try
        {
            await _networkClient.SetSpectateTargetAsync(targetPlayerId);
        }
        catch
        {
            // Continue — the UI is already updated.
        }
    }
}
