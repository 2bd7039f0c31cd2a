/*
 * Implements INetworkClient for tests that only need to see what the client sends. Every event
 * accessor is empty, so handlers are dropped and no event ever fires. Connect, disconnect, cheat
 * and spectate calls finish at once and do nothing. SendInputAsync appends each input to Inputs in
 * call order, and InputTests reads them back by index.
 */
using Skirmish.Client.Cheats;
using Skirmish.Client.Network;
using Skirmish.Client.Network.Messages;
using Skirmish.Shared.Events;

namespace Skirmish.Tests;

/// <summary>A network client that only keeps the inputs it is asked to send.</summary>
internal sealed class RecordingNetwork : INetworkClient
{
    /// <summary>
    /// The list has no lock, so it holds inputs in the order they were sent from one caller.
    /// </summary>
    public List<InputMessage> Inputs { get; } = new();

    /// <summary>
    /// The empty add and remove drop every handler, so the client never receives deltas, snapshots
    /// or events from this network.
    /// </summary>
    public event Action<TickDelta>? OnTickDelta { add { } remove { } }
    public event Action<FullSnapshot>? OnFullSnapshot { add { } remove { } }
    public event Action<DeathEventPayload>? OnDeathEvent { add { } remove { } }
    public event Action<PermadeathEventPayload>? OnPermadeathEvent { add { } remove { } }
    public event Action<LevelUpEventPayload>? OnLevelUpEvent { add { } remove { } }
    public event Action<SessionEndedEventPayload>? OnSessionEndedEvent { add { } remove { } }
    public event Action<SessionClosingEventPayload>? OnSessionClosingEvent { add { } remove { } }
    public event Action<ArtifactDroppedEventPayload>? OnArtifactDroppedEvent { add { } remove { } }
    public event Action<SpectateTargetDiedEventPayload>? OnSpectateTargetDiedEvent { add { } remove { } }
    public event Action<DisconnectGraceEventPayload>? OnDisconnectGraceEvent { add { } remove { } }
    public event Action<List<CheatDefinition>>? OnCheatList { add { } remove { } }
    public event Action<CheatResult>? OnCheatResult { add { } remove { } }
    public event Action<List<GameMessage>>? OnGameMessages { add { } remove { } }
    public event Action? OnReconnecting { add { } remove { } }
    public event Action? OnReconnected { add { } remove { } }
    public event Action? OnDisconnected { add { } remove { } }

    public Task ConnectAsync(string hubUrl, string token) => Task.CompletedTask;
    public Task DisconnectAsync() => Task.CompletedTask;
    public Task SendCheatAsync(string cheatId) => Task.CompletedTask;
    public Task SetSpectateTargetAsync(string targetPlayerId) => Task.CompletedTask;

    public Task SendInputAsync(InputMessage input)
    {
        // The input is stored before the completed task is returned, so it is visible as soon as
        // the call returns.
        Inputs.Add(input);
        return Task.CompletedTask;
    }
}
