/*
 * Real-time game connection opened by ConnectAsync with a hub URL and token. Snapshots, per-tick
 * deltas, game events, cheat data and messages arrive as events. Inputs, cheat requests and
 * spectate choices go out through async calls.
 */
using Skirmish.Client.Cheats;
using Skirmish.Client.Network.Messages;
using Skirmish.Shared.Events;

namespace Skirmish.Client.Network;

public interface INetworkClient
{
    /// <summary>
    /// Each event is declared nullable, so an event may have no subscribers when it is raised.
    /// </summary>
    event Action<TickDelta>? OnTickDelta;
    event Action<FullSnapshot>? OnFullSnapshot;
    event Action<DeathEventPayload>? OnDeathEvent;
    event Action<PermadeathEventPayload>? OnPermadeathEvent;
    event Action<LevelUpEventPayload>? OnLevelUpEvent;
    event Action<SessionEndedEventPayload>? OnSessionEndedEvent;
    event Action<SessionClosingEventPayload>? OnSessionClosingEvent;
    event Action<ArtifactDroppedEventPayload>? OnArtifactDroppedEvent;
    event Action<SpectateTargetDiedEventPayload>? OnSpectateTargetDiedEvent;
    event Action<DisconnectGraceEventPayload>? OnDisconnectGraceEvent;
    event Action<List<CheatDefinition>>? OnCheatList;
    event Action<CheatResult>? OnCheatResult;
    event Action<List<GameMessage>>? OnGameMessages;

    /// <summary>
    /// Connection lifecycle signals that carry no payload.
    /// </summary>
    event Action? OnReconnecting;
    event Action? OnReconnected;
    event Action? OnDisconnected;

    Task ConnectAsync(string hubUrl, string token);
    Task DisconnectAsync();
    Task SendInputAsync(InputMessage input);
    Task SendCheatAsync(string cheatId);
    Task SetSpectateTargetAsync(string targetPlayerId);
}
